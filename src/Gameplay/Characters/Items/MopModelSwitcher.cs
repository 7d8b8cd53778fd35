/*
 * Swaps the mesh on every listed MeshFilter between a mop-in-use and a mop-idle model, based on
 * two integer parameters of an Animator found in the parents. Each Update looks the Animator up
 * again and sets IsUsingMop true only when Slot0ItemID is 24 and Slot0ItemSubstateIndex is 1. The
 * setter does nothing when the value has not changed.
 */
using Bralezo.Scripts.Utils.Extensions;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Items
{
    public class MopModelSwitcher : MonoBehaviour
    {
        private static readonly int Slot0ItemIDHash = Animator.StringToHash("Slot0ItemID");
        private static readonly int Slot0ItemSubstateIndexHash = Animator.StringToHash("Slot0ItemSubstateIndex");

        [SerializeField]
        private Mesh _mopUsing;

        [SerializeField]
        private Mesh _mopNotUsing;

        [SerializeField]
        private MeshFilter[] _meshFilters;

        private bool _isUsingMop;

        private Animator _animator;

        bool IsUsingMop
        {
            get => _isUsingMop;
            set
            {
                // Because _isUsingMop starts false, the first false result changes nothing, so the
                // meshes keep their scene assignment until a true value first arrives.
                if (value == _isUsingMop)
                {
                    return;
                }
                _isUsingMop = value;
                foreach (var meshFilter in _meshFilters)
                {
                    meshFilter.mesh = _isUsingMop ? _mopUsing : _mopNotUsing;
                }   
            }
        }

        private void Update()
        {
            // Without an Animator in the parents, the mesh stays as it was.
            if (!this.TryGetComponentInParent(out _animator, false))
            {
                return;
            }

            int itemId = _animator.GetInteger(Slot0ItemIDHash);
            int substateIndex = _animator.GetInteger(Slot0ItemSubstateIndexHash);
            IsUsingMop = itemId == 24 && substateIndex == 1;
        }
    }
}
