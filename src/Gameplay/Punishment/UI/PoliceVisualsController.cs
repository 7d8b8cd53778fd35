/*
 * Updates the police HUD from the police manager's state every frame. Each state shows its own
 * panel and hides the others. Incoming shows the arriving panel with level icons, a formatted
 * message and a bar that fills as the timer runs out. Searching and Hunting share the
 * investigating panel, whose bar empties with the timer and whose icons and details reflect the
 * active police count and whether the police are hunting. Leaving shows a bar driven by the
 * timer's normalized value. The escaped-customers display is hidden in None and Leaving and shown
 * in the other branches.
 */
using GodspearP.UIElements;
using Bralezo.Scripts.Theme;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay.Punishment.UI
{
    public class PoliceVisualsController : MonoBehaviour
    {
        [SerializeField] 
        private AppearableElement _policeArriving;
        [SerializeField] 
        private TMP_Text _policeArrivingText;
        /// <summary>
        /// The {0} placeholder is filled with the escalation level.
        /// </summary>
        [SerializeField]
        private string _policeArrivingMessage = "Popo incoming: level {0}!";
        [SerializeField]
        private PoliceIcons _policeArrivingIcons;
        
        [SerializeField] 
        private PoliceIcons _policeSearchingIcons;
        [SerializeField]
        private UiStateHandler _policeSearchingDetails;
        
        [SerializeField] 
        private UIBarController _arrivingDuration;
        [SerializeField] 
        private AppearableElement _policeInvestigating;
        [SerializeField] 
        private UIBarController _investigationDuration;
        [SerializeField] 
        private AppearableElement _policeLeaving;
        [SerializeField] 
        private UIBarController _leavingDuration;
        [FormerlySerializedAs("_levelProgressBar")]
        [SerializeField] 
        private PoliceCustomersEscaped _customersEscaped;

        private PoliceManager _police;

        //Sets up the popo visuals to be gated around gameplay runtime
        private void Awake()
        {
            GameManager.EnableIfGameBusy(this);
            // Cached once. Update uses it every frame without a null check, so the manager must
            // already be available in Awake.
            _police = GameManager.PoliceManager;
        }

        private void Update()
        {
            // A state not listed below leaves every panel as it was on the previous frame.
            switch (_police.CurrentPoliceState)
            {
                case PoliceManager.PoliceState.None:
                    _policeArriving.Disappear(true);
                    _policeInvestigating.Disappear(true);
                    _policeLeaving.Disappear(true);
                    _customersEscaped.Hide();
                    break;
                case PoliceManager.PoliceState.Incoming:
                    _policeInvestigating.Disappear(true);
                    _policeLeaving.Disappear(true);
                    _policeArriving.Appear();
                    _policeArrivingIcons.Show(_police.EscalationLevel);
                    _policeArrivingText.text = string.Format(_policeArrivingMessage, _police.EscalationLevel);
                    // Inverted so the bar fills as time passes. For example, 30% remaining gives a
                    // fill of 0.7.
                    _arrivingDuration.SetFill(1 - _police.PoliceTimer.NormalizedRemaining(_police.Runner));
                    _customersEscaped.Show(_police.CustomersBeforeNextLevel.CurrentValue, _police.CustomersBeforeNextLevel.MaxValue);
                    break;
                case PoliceManager.PoliceState.Searching:
                case PoliceManager.PoliceState.Hunting:
                    _policeArriving.Disappear(false);
                    _policeInvestigating.Appear();
                    _investigationDuration.SetFill(_police.PoliceTimer.NormalizedRemaining(_police.Runner));
                    // The flag is true only in Hunting, so the same icons and details can show the
                    // two states differently.
                    _policeSearchingIcons.Show(_police.ActivePoliceCount, _police.CurrentPoliceState == PoliceManager.PoliceState.Hunting);
                    _policeSearchingDetails.ApplyState(_police.CurrentPoliceState == PoliceManager.PoliceState.Hunting);
                    _customersEscaped.Show(_police.CustomersBeforeNextLevel.CurrentValue, _police.CustomersBeforeNextLevel.MaxValue);
                    break;
                case PoliceManager.PoliceState.Leaving:
                    _policeInvestigating.Disappear(false);
                    _policeLeaving.Appear();
                    // Uses Normalized rather than NormalizedRemaining, so this bar follows the
                    // timer's own normalized value instead of the time left.
                    _leavingDuration.SetFill(_police.PoliceTimer.Normalized(_police.Runner));
                    _customersEscaped.Hide();
                    break;
            }
        }
    }
}
