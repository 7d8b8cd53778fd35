/*
 * Opens the panel once the completed ritual count equals the build's ritual limit. After a delay
 * on open it disables character controls and unlocks the cursor, and closing restores both.
 */
using UnityEngine;
using AnalyticsEvents = Bralezo.Scripts.Gameplay.Analytics.AnalyticsEvents;
using GodspearP.UIElements;
using GodspearP.GTween;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Analytics;
using Bralezo.Scripts.Gameplay.GameEvents;
using Bralezo.Scripts.Gameplay.Rituals.Analytics;

namespace Bralezo.Scripts.Menus.DemoFinishedScreen
{
	public class DemoFinishedPanel : BaseUIPanel
	{
		[SerializeField]
		private float _unlockCursorAfterOpenDelay;
		private int _unlockCursorTween;
		
		void OnEnable()
		{ 
			GameEvent.AddListener<GodProgressUpdatedEvent>(OnGodProgressUpdated);
		}
		void OnDisable()
		{
			GameEvent.RemoveListener<GodProgressUpdatedEvent>(OnGodProgressUpdated);
		}
		private void OnGodProgressUpdated(GodProgressUpdatedEvent evt)
		{
			// Checked on every god progress update. IsBusy is cleared before publishing, so the
			// ritual and run finished analytics go out once per busy run.
			if (GameManager.Ritual.CompletedRitualsCount == BuildSettings.Current.NumberOfRitualsToPlay)
			{
				Open();

				if (GameManager.ActiveRunData.IsBusy)
				{
					GameManager.ActiveRunData.IsBusy = false;
					
					AnalyticsEvents.RitualFinishedEvent.Publish(GameManager.Ritual.ActiveRuntimeRitual.Value, false);
					AnalyticsEvents.RunFinishedEvent.Publish(AnalyticsEvents.RunFinishedEvent.RunFinishedReason.Completed);
				}
			}
		}


		public void Open()
		{
			Open(false);
		}

		public void Close()
		{
			Close(false);
		}


		protected override void WasOpened(bool isSilent)
		{
			base.WasOpened(isSilent);
			
			// Cancelling the pending call first makes a reopen restart the delay instead of
			// stacking calls.
			LeanTween.cancel(_unlockCursorTween);
			_unlockCursorTween = LeanTween.delayedCall(_unlockCursorAfterOpenDelay, () =>
			{
				// disable player control and unlock cursor
				GameManager.Input.DisableCharacterControls(gameObject);
				GameManager.Input.UnlockCursor(gameObject);

			}).id;
		}

		protected override void WasClosed(bool isSilent)
		{
			base.WasClosed(isSilent);
			
			// Stops a still-pending unlock from firing after the panel has closed.
			LeanTween.cancel(_unlockCursorTween);
			
			GameManager.Input.EnableCharacterControls(gameObject);
			GameManager.Input.LockCursor(gameObject);;
		}
	}
}
