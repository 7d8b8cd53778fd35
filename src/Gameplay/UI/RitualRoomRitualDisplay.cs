/*
 * Shows the current ritual for one god in the ritual room: its name, its progress through the base
 * class, its reward panel, and a wrath panel for the god whose wrath it incurs. While enabled it
 * subscribes to the ritual manager's god-to-ritual dictionary and redraws from it on each change.
 */
using System.Collections.Generic;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Gameplay.Rituals.Analytics;
using Bralezo.Scripts.Utils;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI
{
    public class RitualRoomRitualDisplay : RitualProgressUI
    {
        [SerializeField]
        private Gods _representingGod;
        
        [SerializeField]
        private TMP_Text _ritualNameTextComponent;
        
        [SerializeField]
        private RitualRoomRewardPanel _rewardPanel;
        
        [SerializeField]
        private RitualRoomRewardPanel _wrathPanel;

        private void OnEnable()
        {
            GameManager.Ritual.RitualGodPairs.Subscribe(UpdateRitualUIInfo, true);
        }

        private void OnDisable()
        {
            // Null-conditional so that disabling still works when no ritual manager is available.
            GameManager.Ritual?.RitualGodPairs.Unsubscribe(UpdateRitualUIInfo);
        }
    
        private void UpdateRitualUIInfo(Dictionary<Gods, RuntimeRitual> runtimeRituals)
        {
            // A null dictionary leaves every element as it was.
            if (runtimeRituals == null)
            {
                return;
            }
            
            // Only this display's god is read; entries for other gods are ignored.
            if (runtimeRituals.TryGetValue(_representingGod, out RuntimeRitual ritual))
            {
                if (ritual?.Ritual != null)
                {
                    GodProgress godProgress = GameManager.God.GetGodProgress(_representingGod);

                    _ritualNameTextComponent.text = ritual.Ritual.RitualName ?? "";
                    ShowRitualProgress(_representingGod, godProgress);
                    _rewardPanel.Show(_representingGod, ritual.Reward);
                    _wrathPanel.Show(ritual.IncursWrathFrom, ritual.Wrath);
                }
                else
                {
                    // An entry with no ritual shows the placeholder name and hides both panels.
                    // The progress text and counters keep their last state.
                    _ritualNameTextComponent.text = "No Ritual";
                    _rewardPanel.Hide();
                    _wrathPanel.Hide();
                }
            }
            else
            {
                // When the god is missing from the dictionary, the panels are hidden but the
                // previous ritual name stays.
                _rewardPanel.Hide();
                _wrathPanel.Hide();
            }
        }
    }
}
