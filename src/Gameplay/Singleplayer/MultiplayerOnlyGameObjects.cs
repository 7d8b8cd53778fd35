/*
 * Hides a list of scene objects while single-player mode is on and shows them when it is off,
 * following the shared SinglePlayerMode value while this component is enabled.
 */
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Singleplayer
{
    public class MultiplayerOnlyGameObjects : MonoBehaviour
    {
        [SerializeField] private GameObject[] _gameObjects;

        private void Awake()
        {
            GameManager.EnableIfGameBusy(this);
        }
        
        private void OnEnable()
        {
            GameManager.Settings.SharedGameValues.SinglePlayerMode.Subscribe(OnSingleplayerModeChanged, true);
        }
        
        private void OnDisable()
        {
            GameManager.Settings.SharedGameValues.SinglePlayerMode.Unsubscribe(OnSingleplayerModeChanged);
        }
        
        private void OnSingleplayerModeChanged(bool singleplayerMode)
        {
            foreach (var obj in _gameObjects)
            {
                if (obj != null)
                {
                    // Each listed object is active exactly when single-player mode is off, and
                    // null entries are skipped.
                    obj.SetActive(!singleplayerMode);
                }
            }
        }
    }
}
