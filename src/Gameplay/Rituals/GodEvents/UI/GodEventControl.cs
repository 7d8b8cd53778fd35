/*
 * Fills one HUD entry for a god event. The icon, outline color and background color are looked up
 * by god, and the timer bar appears only while the event's timer is running, filled to the
 * fraction that remains.
 */
using ChocDino.UIFX;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay.UI;
using Bralezo.Scripts.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents.UI
{
	public class GodEventControl : MonoBehaviour
	{
		[SerializeField] private GameObject _timerBar;
		[SerializeField] private Image _timerSlider;

		[SerializeField] private Image _godIconImage;
		[SerializeField] private OutlineFilter _godIconOutlineFilter;
		[SerializeField] private GodColorSet _colorSetIcon;

		[SerializeField] private Image _backgroundImage;
		[SerializeField] private GodColorSet _colorSetBackground;

		public void Show(RuntimeGodEvent godEvent)
		{
			gameObject.SetActive(true);
			_godIconImage.sprite = GameHUD.Instance.GodSprites[godEvent.God];
			_godIconOutlineFilter.Color = _colorSetIcon.GodColorSetScriptableObject.GodColors[godEvent.God];
			_backgroundImage.color = _colorSetBackground.GodColorSetScriptableObject.GodColors[godEvent.God];
			if (godEvent.Timer.IsRunning)
			{
				_timerBar.SetActive(true);
				// The fill is set once per Show call, so the bar moves only as often as Show is
				// called.
				_timerSlider.fillAmount = godEvent.Timer.NormalizedRemaining(godEvent.Runner);
			}
			else
			{
				_timerBar.SetActive(false);
			}
		}
	}
}
