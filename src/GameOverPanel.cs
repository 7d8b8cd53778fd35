/*
 * Opens this panel when the game state changes to GameOver. After a configurable delay, it
 * disables character controls and unlocks the cursor so the player can use the panel. Opening
 * schedules that delayed call as a LeanTween call and keeps its id. Closing cancels the pending
 * call, re-enables character controls and locks the cursor again, so a quick close never leaves
 * the cursor unlocked.
 */
using System;
using GodspearP.GTween;
using GodspearP.UIElements;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Utils;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

namespace Bralezo.Scripts
{
    public class GameOverPanel : BaseUIPanel
    {
        [SerializeField]
        private float _unlockCursorAfterOpenDelay;

        private int _unlockCursorTween;

        protected override void Awake()
        {
            base.Awake();
            GameManager.Instance.GameStateManager.CurrentGameState.Subscribe(GameManager_GameStateChanged, false);
        }

        private void GameManager_GameStateChanged(GameStateManager.GameState state)
        {
            if(state != GameStateManager.GameState.GameOver) { return; }
            Open();
        }

        protected override void WasOpened(bool isSilent)
        {
            base.WasOpened(isSilent);
            // Cancel any earlier pending unlock so reopening restarts the delay instead of queuing
            // a second call.
            LeanTween.cancel(_unlockCursorTween);
            _unlockCursorTween = LeanTween.delayedCall(_unlockCursorAfterOpenDelay, () =>
            {
                // allow the cursor to be unlocked, so the player can click the Retry button.
                GameManager.Input.DisableCharacterControls(gameObject);
                GameManager.Input.UnlockCursor(gameObject);
            }).id;
        }

        protected override void WasClosed(bool isSilent)
        {
            base.WasClosed(isSilent);
            LeanTween.cancel(_unlockCursorTween);
            GameManager.Input.EnableCharacterControls(gameObject);
            GameManager.Input.LockCursor(gameObject);
        }
    }
}
