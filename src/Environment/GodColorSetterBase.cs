/*
 * Base for components that recolour things when the current god changes. While enabled, with
 * auto-binding on and a GameManager present, it subscribes to the current-god value and passes
 * each new god to the subclass's UpdateColor.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.Environment
{
    /// <summary>
    /// Order 100 runs this script's callbacks after scripts left at the default order of 0.
    /// </summary>
    [DefaultExecutionOrder(100)]
    public abstract class GodColorSetterBase : MonoBehaviour
    {
        [SerializeField] protected List<GodColorSet> _godColorSet = new List<GodColorSet>();
        [SerializeField] private bool _autoBindToEvent = true;

        public abstract void UpdateColor(Gods god);

        private void OnEnable()
        {
            if (!_autoBindToEvent)
                return;

            // Without a GameManager nothing is bound, and colours change only through direct
            // UpdateColor calls.
            if (SingletonMonoBehaviour<GameManager>.Instance == null)
                return;

            GameManager.God.CurrentGod.Subscribe(OnGodSelected, true);
        }

        private void OnDisable()
        {
            if (!_autoBindToEvent)
                return;

            // This repeats OnEnable's checks, so it only unsubscribes when OnEnable could have
            // subscribed.
            if (SingletonMonoBehaviour<GameManager>.Instance == null)
                return;

            GameManager.God.CurrentGod.Unsubscribe(OnGodSelected);
        }

        private void OnGodSelected(Gods god)
        {
            UpdateColor(god);
        }
    }
}
