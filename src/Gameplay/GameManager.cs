/*
 * Acts as the scene singleton that owns the game's shared services and hands them out through
 * static properties, most of which read Instance with null-conditional access and return null when
 * no instance exists. Scene objects arrive through serialized fields. The item, ingredient-source
 * and NPC registries are created with the object. The player registry and the settings pair are
 * built lazily on first access. The _gameBusy activator drives the lifecycle: its Active side is
 * published as OnGameReadyToStart, other components hook both sides through EnableIfGameBusy, and
 * its Inactive side triggers CleanupGameManager.
 */
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.CharacterController.Abilities.Chant;
using Bralezo.Scripts.GameSettings;
using Bralezo.Scripts.Gameplay.Analytics;
using Bralezo.Scripts.Gameplay.Characters.Brain.Suspicion;
using Bralezo.Scripts.Gameplay.Characters.Traits;
using Bralezo.Scripts.Gameplay.GameValues;
using Bralezo.Scripts.Gameplay.GrillDomain;
using Bralezo.Scripts.Gameplay.Inventory;
using Bralezo.Scripts.Gameplay.Network.Characters.Player;
using Bralezo.Scripts.Gameplay.Punishment;
using Bralezo.Scripts.Gameplay.RegisteredObjects;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Input;
using Bralezo.Scripts.SceneManagement;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.ValueReferences;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bralezo.Scripts.Gameplay
{
    /// <summary>
    /// The negative execution order makes Unity run this component's Awake and OnEnable ahead of
    /// scripts left at the default order 0, so the _gameBusy subscription is in place before they
    /// look it up.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class GameManager : SingletonMonoBehaviour<GameManager>
    {
        /// <summary>
        /// Upper bound on players exposed to other code; nothing in this class enforces it.
        /// </summary>
        public const int MaxPlayerCount = 4;

        /// <summary>
        /// The only activator behind the static GameBusy, IsGameBusy and OnGameReadyToStart
        /// members, tracking whether a game session is running.
        /// </summary>
        private readonly ActivatorEvent<GameManager> _gameBusy = new();
        [SerializeField] private InputManager _inputManager;

        private readonly ItemRegistry _itemRegistry = new();
        private readonly IngredientSourceRegistry _ingredientSourceRegistry = new();
        private readonly NpcActorRegistry _npcActors = new();
        [SerializeField] private ResourceBank _resourceBank;
        [SerializeField] private NetworkedRitual _ritual;
        [SerializeField] private NetworkedGod _god;
        [SerializeField] private Restaurant _restaurant;
        [SerializeField] private GameStateManager _gameStateManager;
        [SerializeField] private PlayerNamesManager _playerNamesManager;
        [SerializeField] private LocalGameSettingsValues _localGameSettings;
        [SerializeField] private Grill _grill;

        /// <summary>
        /// The ScriptableObject file that contains all configurable parameters during development
        /// </summary>
        [SerializeField] private SharedGameValues _sharedGameValues;

        [SerializeField] private RegisteredObjectManager _registeredObjects;
        [SerializeField] private NetworkedEventPublisher _networkedEventPublisher;
        [SerializeField] private RewardManager _rewardManager;

        /// <summary>
        /// FormerlySerializedAs lets scenes saved under the old field name keep their assigned
        /// reference.
        /// </summary>
        [FormerlySerializedAs("_punishmentManager")] [SerializeField] private PoliceManager policeManager;

        [SerializeField] private SuspiciousObjectTracker _suspiciousObjectTracker;
        [SerializeField] private BralezoReloadManager _reloader;

        [SerializeField] private GlobalChantAudioManager _chantAudioManager;

        [SerializeField] private NpcTraitCoordinator _traitCoordinator;

        public ResourceBank ResourceBank => _resourceBank;

        public InputManager InputManager => _inputManager;

        public GameStateManager GameStateManager => _gameStateManager;

        /// <summary>
        /// Left null until the Players getter first runs; a field initializer could not pass the
        /// instance field _playerNamesManager.
        /// </summary>
        private PlayerRegistry _players;

        private void OnEnable()
        {
            // Runs CleanupGameManager each time the busy state turns inactive, that is, when a
            // game ends.
            _gameBusy.Inactive.Subscribe(CleanupGameManager, false);
        }

        /// <summary>
        /// When the game ends, we clean up the GM's scene, so that the GM is fresh when the game has finished loading.
        /// </summary>
        private void CleanupGameManager()
        {
            Debug.LogWarning("GameManager being disabled - disabling gameplay objects in its scene");

            // Only objects in the manager's own scene are deactivated, and the manager itself is
            // spared; objects in other loaded scenes are left alone.
            var scene = this.gameObject.scene;
            foreach (var go in FindObjectsByType<GameObject>())
            {
                if (go != this.gameObject)
                {
                    // Unity's overloaded equality reports destroyed objects as null, so those
                    // entries are skipped.
                    if (go == null) continue;
                    if (go.scene != scene) continue;
                    go.SetActive(false);
                }
            }
        }

        public static IntValue DifficultyPlayerCount => Settings.SharedGameValues.DifficultyPlayerCount;
        public static ActiveRunData ActiveRunData => LocalGameSettings.ActiveRunData;
        /// <summary>
        /// Returns false rather than null when there is no GameManager, so callers can branch on it
        /// directly.
        /// </summary>
        public static bool IsGameBusy => GameBusy?.IsActivated ?? false;
        /// <summary>
        /// Readiness to start is the same event as the busy state becoming active.
        /// </summary>
        public static ActivatorEvent<GameManager>.ActivatorEventReference OnGameReadyToStart => GameBusy.Active;
        public static ActivatorEvent<GameManager> GameBusy => Instance?._gameBusy;
        public static Fusion.NetworkRunner Runner => Players?.Runner;
        public static ItemRegistry Items => Instance?._itemRegistry;
        public static IngredientSourceRegistry IngredientSources => Instance?._ingredientSourceRegistry;
        public static InputManager Input => Instance?._inputManager;
        public static PlayerActor LocalPlayer => Players?.LocalPlayer;
        public static Restaurant Restaurant => Instance?._restaurant;
        public static Grill Grill => Instance?._grill;
        public static NetworkedRitual Ritual => Instance?._ritual;
        public static NetworkedGod God => Instance?._god;
        public static NetworkedEventPublisher NetworkedEvents => Instance?._networkedEventPublisher;
        public static RewardManager Rewards => Instance?._rewardManager;

        public static PlayerRegistry Players
        {
            get
            {
                if (Instance == null) return null;
                // ??= builds the registry once and caches it on the instance, so every later call
                // gets the same object.
                return Instance._players ??= new PlayerRegistry(Instance._playerNamesManager);
            }
        }

        public static NpcActorRegistry NpcActors => Instance?._npcActors;
        public static PoliceManager PoliceManager => Instance?.policeManager;
        public static SuspiciousObjectTracker SuspiciousObjects => Instance?._suspiciousObjectTracker;
        public static BralezoReloadManager Reloader => Instance?._reloader;

        public static GameSettings Settings
        {
            get
            {
                if (Instance == null) return null;
                // Combines the local runtime settings and the shared ScriptableObject values into
                // one object on first access, then keeps that object for the life of the instance.
                return Instance._settings ??= new GameSettings(LocalGameSettings.RuntimeSettings,
                    Instance._sharedGameValues);
            }
        }

        public static RegisteredObjectManager RegisteredObjects => Instance?._registeredObjects;
        public static GlobalChantAudioManager ChantAudioManager => Instance?._chantAudioManager;
        public static NpcTraitCoordinator NpcTraitCoordinator => Instance?._traitCoordinator;
        private GameSettings _settings;

        public class GameSettings
        {
            public readonly LocalGameSettingsValues LocalSettings;
            public readonly SharedGameValues SharedGameValues;

            public GameSettings(LocalGameSettingsValues localSettings, SharedGameValues sharedGameValues)
            {
                LocalSettings = localSettings;
                SharedGameValues = sharedGameValues;
            }
        }

        /// <summary>
        /// Both overloads delegate to the ResourceBank, one by compact network id and one by unique
        /// string id, and need a live instance.
        /// </summary>
        public static T GetResource<T>(ushort networkResourceId) where T : IdentifiableScriptableObject
        {
            return Instance.ResourceBank.GetResource<T>(networkResourceId);
        }

        public static T GetResource<T>(string uniqueResourceId) where T : IdentifiableScriptableObject
        {
            return Instance.ResourceBank.GetResource<T>(uniqueResourceId);
        }

        public static void EnableIfGameBusy(MonoBehaviour behaviour)
        {
            // Enables the behaviour while a game is running and disables it otherwise; nothing
            // here removes these subscriptions.
            GameBusy.Active.Subscribe(() => behaviour.enabled = true, true);
            GameBusy.Inactive.Subscribe(() => behaviour.enabled = false, true);
        }
    }
}
