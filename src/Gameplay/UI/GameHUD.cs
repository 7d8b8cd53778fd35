/*
 * Holds HUD-wide data (god colour palettes, god sprites, the local player) and relays refresh
 * requests to whatever UI has attached to the Refresh and RefreshIngredientHudAction delegates.
 * Refresh requests are ignored until GameManager reports the game ready to start, and at that
 * moment one refresh runs immediately. Colour and sprite lookups are keyed on the god currently
 * held by GameManager.God.
 */
using System;
using Bralezo.Scripts.Environment;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Characters;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Utils;
using GodspearP.BasicUtilities;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.UI
{
    /// <summary>
    /// This execution order is far earlier than GameManager's -1000.
    /// </summary>
    [DefaultExecutionOrder(-20000000)]
    public class GameHUD : SingletonMonoBehaviour<GameHUD>
    {
        public PlayerCharacter LocalPlayer { get; set; }
        public bool HasLocalPlayer => this.LocalPlayer != null;

        public GodColorSetScriptableObject UiColorsLight;
        public GodColorSetScriptableObject UiColorsDark;
        public EnumDictionary<Gods, Sprite> GodSprites;
        Gods _currentGod => GameManager.God.CurrentGod.Value;
        public Action<RitualConfiguration> RefreshIngredientHudAction;

        public Action Refresh;

        void Start()
        {
            GameManager.OnGameReadyToStart.Subscribe(EnableRefresh, true);
        }

        private void EnableRefresh()
        {
            // The flag is set before RefreshUI so that this first refresh is not dropped.
            this._spawnedDone = true;
            this.RefreshUI();
        }

        private bool _spawnedDone = false;

        public void RefreshUI()
        {
            // Requests made before readiness are dropped, not queued.
            if (_spawnedDone)
                this.Refresh?.Invoke();
        }
        public void RefreshIngredientHud()
        {
            // Passes the configuration of the active runtime ritual read from GameManager.Ritual.
            this.RefreshIngredientHudAction?.Invoke(GameManager.Ritual.ActiveRuntimeRitual.Value.Ritual);
        }

        /// <summary>
        /// All three getters read _currentGod, the god currently selected.
        /// </summary>
        public Sprite GetGodSprite()
        {
            return this.GodSprites[this._currentGod];
        }
        public Color GetLightGodColor()
        {
            return this.UiColorsLight.GodColors[this._currentGod];
        }

        public Color GetDarkGodColor()
        {
            return this.UiColorsDark.GodColors[this._currentGod];
        }

    }
}
