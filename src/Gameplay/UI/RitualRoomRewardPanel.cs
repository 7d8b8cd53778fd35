/*
 * Shows a reward or wrath panel tinted with a god's color, with that god's icon taken from the HUD
 * and the reward's description text. A null reward hides the panel.
 */
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.UI
{
    public class RitualRoomRewardPanel : MonoBehaviour
    {
        [SerializeField]
        private Image _panel;
        
        [SerializeField]
        private Image _godIcon;

        [SerializeField]
        private TMP_Text _rewardText;

        [SerializeField]
        private GodColorSet _godColorSet;

        /// <summary>
        /// The ritual display uses this for both a ritual's reward and its wrath, passing the
        /// reward god or the wrath god respectively.
        /// </summary>
        public void Show(Gods god, RitualRewardConfiguration reward)
        {
            if (reward == null)
            {
                Hide();
                return;
            }
            
            // Activated before filling in, so a panel hidden by an earlier null reward reappears.
            gameObject.SetActive(true);
            
            Color godColor = _godColorSet.GodColorSetScriptableObject.GodColors[god];
            // No god gets no icon; every other god's sprite is taken from the HUD.
            if (god == Gods.None)
            {
                _godIcon.gameObject.SetActive(false);
            }
            else
            {
                _godIcon.sprite = GameHUD.Instance.GodSprites[god];
                _godIcon.gameObject.SetActive(true);
            }

            _panel.color = godColor;
            _rewardText.text = reward.RewardDescription;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
