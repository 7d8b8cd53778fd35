/*
 * Names another object for DetectableHighlightManager to highlight in place of the one carrying
 * this component.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI.Detectables
{
    public class DetectableTargetHighlightHolder : MonoBehaviour
    {
        [SerializeField] private GameObject _highlightTarget;
        public GameObject HighlightTarget => _highlightTarget;
    }
}
