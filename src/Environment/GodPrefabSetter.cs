/*
 * Keeps at most one instance of the current god's prefab as a child of this object. When a
 * GameManager exists, it subscribes to the current-god value in Awake and unsubscribes in
 * OnDestroy. Each change destroys the old instance, spawns the new god's prefab if one is mapped,
 * and raises PrefabChanged.
 */
using System;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Environment
{
    public class GodPrefabSetter : MonoBehaviour
    {
        [SerializeField] protected GodPrefabSet _godPrefabSet = new GodPrefabSet();

        public GameObject CurrentPrefab { get; private set; }

        public event Action<GameObject> PrefabChanged;

        private void Awake()
        {
            if (SingletonMonoBehaviour<GameManager>.Instance != null)
            {
                GameManager.God.CurrentGod.Subscribe(OnRitualSelected, true);
            }
        }

        private void OnRitualSelected(Gods god)
        {
            UpdatePrefab(god);
        }

        private void OnDestroy()
        {
            if (SingletonMonoBehaviour<GameManager>.Instance != null)
            {
                GameManager.God.CurrentGod.Unsubscribe(OnRitualSelected);
            }
        }

        public void UpdatePrefab(Gods god)
        {
            // Destroy takes effect at the end of the frame, so the old instance exists alongside
            // the new one until then.
            if (CurrentPrefab != null)
                Destroy(CurrentPrefab);

            if (_godPrefabSet.GetPrefab(god) != null)
                CurrentPrefab = Instantiate(_godPrefabSet.GetPrefab(god), transform);

            PrefabChanged?.Invoke(CurrentPrefab);
        }
    }
}
