/*
 * Runs the game's session lifecycle around a single Fusion NetworkRunner: it starts single-player,
 * hosted or joined sessions, reloads the game scene, leaves sessions and returns to the menu, with
 * each step wrapped in a screen transition and the loading screen. The runner is found or created
 * lazily through RunnerInstance, and its shutdown event is routed to Runner_ShutDown, which sends
 * the player back to the menu with a "Disconnected" popup. Leaving on purpose removes that
 * listener before shutting down, so only an unplanned shutdown shows the popup. Static wrappers
 * forward to the singleton instance, and NewGameJoined and GameLeft tell other code when a session
 * was entered or left.
 */
using System;
using System.Threading.Tasks;
using Fusion;
using Fusion.Photon.Realtime;
using Bralezo.Scripts.Menus.Popups;
using Bralezo.Scripts.Menus.Popups.Implementations;
using Bralezo.Scripts.SceneManagement;
using Bralezo.Scripts.SceneManagement.LoadingScreen;
using Bralezo.Scripts.SteamIntegration;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Extensions;
using GodspearP.BasicUtilities;
using GodspearP.SceneTransitions;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Bralezo.Scripts
{
    public class BralezoLifeCycleManager : Singleton<BralezoLifeCycleManager>
    {
        /// <summary>
        /// Used only as the size of the Steam lobby; the session itself is started with
        /// Gameplay.GameManager.MaxPlayerCount.
        /// </summary>
        private const int MaxPlayerCount = 8;
        /// <summary>
        /// There are 32 characters, with I, O, 0 and 1 left out, so a 6-character code has 32^6 =
        /// 1,073,741,824 possible values.
        /// </summary>
        private const string RoomCodeCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
        
        /// <summary>
        /// Stays null until first needed, and is swapped for a live runner whenever the cached one
        /// has shut down.
        /// </summary>
        private NetworkRunner gs_runner; //global shared
        private LoadingScreenPanel _loadingScreenInstance;
        private NetworkEvents _runnerEvents;
        
        /// <summary>
        /// Stops a second reload from starting while an earlier one is still awaiting its scene
        /// load.
        /// </summary>
        private bool _isReloading;
        
        /// <summary>
        /// StartGameInstance resets this to false at the start of every game.
        /// </summary>
        public static bool SceneWasReloaded { get; set; }
        
        private NetworkRunner RunnerInstance
        {
            get
            {
                if (gs_runner == null)
                {
                    SpawnOrFindRunner();
                }
                else if (gs_runner.IsShutdown)
                {
                    // The shut-down runner is let go before a new one is found; its object is only
                    // destroyed at the end of the frame, and the search skips shut-down runners.
                    Destroy(gs_runner.gameObject);
                    gs_runner = null;
                    SpawnOrFindRunner();
                }

                return gs_runner;
            }
        }

        /// <summary>
        /// Returns the component already on this object when there is one, so every StartGame call
        /// gets the same scene manager instead of a new component each time.
        /// </summary>
        private NetworkSceneManagerDefault NetworkSceneManager
        {
            get
            {
                if (gameObject.TryGetComponent(out NetworkSceneManagerDefault existing))
                {
                    return existing;
                }
                
                return gameObject.AddComponent<NetworkSceneManagerDefault>();
            }
        }

        public static event Action NewGameJoined;
        public static event Action GameLeft;
        
        public static NetworkRunner Runner => Instance.RunnerInstance;
        
        /// <summary>
        /// When play mode is off it does nothing, which can leave gs_runner null.
        /// </summary>
        private void SpawnOrFindRunner()
        {
            if (!Application.isPlaying)
            {
                return;
            }
            
            // Runners that have shut down are destroyed, and the last live runner found is kept; a
            // prefab copy is made only when none is live.
            foreach (NetworkRunner runnerInstance in FindObjectsByType<NetworkRunner>(FindObjectsInactive.Include))
            {
                if (runnerInstance.IsShutdown)
                {
                    Destroy(runnerInstance.gameObject);
                    continue;
                }
                gs_runner = runnerInstance;
            }
            
            if (gs_runner == null)
            {
                gs_runner = Instantiate(BralezoLifeCycleData.NetworkRunner);
            }
            
            // Runner_ShutDown is subscribed only when the runner carries a NetworkEvents
            // component; without one, a shutdown never leads back to the menu.
            if (gs_runner.TryGetComponent(out NetworkEvents runnerEvents))
            {
                _runnerEvents = runnerEvents;
                _runnerEvents.OnShutdown.AddListener(Runner_ShutDown);
            }
        }

        #region BootStrapper

        public static void InitializeBootstrapped()
        {
            Instance.SpawnOrFindRunner();
        }

        /// <summary>
        /// The loading screen is parented to this object, so it is destroyed along with the
        /// manager.
        /// </summary>
        protected override void SingletonAwake()
        {
            Instantiate(BralezoLifeCycleData.TransitionCanvasPrefab);
            Singleton<PopupManager>.Spawn();
            _loadingScreenInstance = Instantiate(BralezoLifeCycleData.LoadingScreenPrefab, transform);
        }

        #endregion

        /// <summary>
        /// Unsubscribing here keeps the runner's shutdown event from calling into a manager that
        /// has been destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (_runnerEvents != null)
            {
                _runnerEvents.OnShutdown.RemoveListener(Runner_ShutDown);
            }
        }
        
        public static void LoadScene(SceneName sceneName)
        {
            Instance.LoadSceneInstance(sceneName);
        }

        /// <summary>
        /// The loading screen opens only after the "Pentagram" cover is in, and the scene is loaded
        /// by build index taken from SceneIndeces.
        /// </summary>
        private void LoadSceneInstance(SceneName sceneName)
        {
            TransitionManager.TransitionIn("Pentagram", async () =>
            {
                OpenLoadingScreen();
                
                await SceneManager.LoadSceneAsync(BralezoLifeCycleData.SceneIndeces[sceneName]);
                
                CloseLoadingScreen();
                TransitionManager.TransitionOut("Fade", (Action)null, true);
            }, false);
        }

        public static void StartSinglePlayerGame(Action onFail = null)
        {
            Instance.StartGameInstance("code", "region", GameMode.Single, onFail);
        }

        public static void HostGame(Action onFail)
        {
            Instance.StartGameInstance("code", "region", GameMode.Host, onFail);
        }

        public static void JoinGame(string code, string region, Action onFail = null)
        {
            Instance.StartGameInstance(code, region, GameMode.Client, onFail);
        }
        
        private async void StartGameInstance(string code, string region, GameMode mode, Action onFail)
        {
            SceneWasReloaded = false;
            var scene = GetGameSceneRef();
            
            // An empty code would give no session name, so "___" is used in its place.
            if (code.IsNullOrEmpty())
            {
                code = "___";
            }
            
            TransitionManager.TransitionIn("Pentagram", async () =>
            {
                OpenLoadingScreen();
                
                StartGameResult result = null;
                do
                {
                    // Hosts draw a new random code on each pass and clear the region, so no fixed
                    // region is set and a taken code (GameIdAlreadyExists) simply retries with a
                    // fresh one.
                    if (mode == GameMode.Host)
                    {
                        code = GenerateRandomRoomCode();
                        region = null;
                    }
                    
                    // Any other shutdown reason, successful or not, ends the loop.
                    result = await RunnerInstance.StartGame(new StartGameArgs()
                    {
                        GameMode = mode,
                        SessionName = code,
                        Scene = scene,
                        SceneManager = NetworkSceneManager,
                        PlayerCount = Gameplay.GameManager.MaxPlayerCount,
                        CustomPhotonAppSettings = BuildCustomAppSetting(region)
                    });
                } while (result.ShutdownReason == ShutdownReason.GameIdAlreadyExists);

                // Check join result.
                if (!result.Ok)
                {
                    // onFail runs first, then the Steam lobby is left for failed client joins, and
                    // after that the popup and transition out follow.
                    onFail?.Invoke();
                    
                    if (mode == GameMode.Client && BuildSettings.Current.UseSteamIntegration)
                    {
                        Debug.LogError($"Could not join invited game: {result.ShutdownReason}");
                        SelfCreatingSingleton<SteamMultiplayerService>.Instance.LeaveLobby();
                    }

                    // The popup text is the mapped shutdown reason, followed by the build label
                    // and version that this build can connect to.
                    PopupManager.OpenPopup(PopupType.TextMessage, new TextPopupOpenData("Could not connect", BralezoLifeCycleData.DisconnectReasons[result.ShutdownReason] + 
                        $"\n<sub>Can only connect to: {BuildSettings.Current.BuildLabel} {VersionNumberScriptableObject.VersionWithoutBundle}"));
                    CloseLoadingScreen();
                    TransitionManager.TransitionOut("Pentagram", (Action)null, true);
                    return;
                }

                // The Steam lobby is created only after StartGame succeeds, so it takes the real
                // session name and region.
                if (mode == GameMode.Host && BuildSettings.Current.UseSteamIntegration)
                {
                    CreateSteamLobby(RunnerInstance);
                }
                
                // NewGameJoined waits until the local player's object exists, so its listeners can
                // look it up.
                await WaitForLocalPlayerSpawnAsync();
                NewGameJoined?.Invoke();

                CloseLoadingScreen();
                TransitionManager.TransitionOut("Pentagram", (TransitionParameters)null, (Action)null, true);
                
                PopupManager.OpenPopup(PopupType.GameIntro);
            }, false);
        }

        private void CreateSteamLobby(NetworkRunner runner)
        {
            SelfCreatingSingleton<SteamMultiplayerService>.Instance.CreateLobby(runner.SessionInfo.Name, runner.SessionInfo.Region, MaxPlayerCount);
        }

        public static void LeaveGame()
        {
            Instance.LeaveGameInstance();
        }

        private void Runner_ShutDown(NetworkRunner runner, ShutdownReason reason)
        {
            // When already in the menu, ReturnToMenu returns early and this popup is not shown.
            ReturnToMenu(() =>
            {
                PopupManager.OpenPopup(PopupType.TextMessage,
                    new TextPopupOpenData("Disconnected",
                        BralezoLifeCycleData.DisconnectReasons[reason]));

            });
        }

        private void ReturnToMenu(Action onComplete)
        {
            // Returns at once, without calling onComplete, when the active scene is already the
            // menu.
            if (SceneManager.GetActiveScene().buildIndex == BralezoLifeCycleData.SceneIndeces[SceneName.Menu])
            {
                return;
            }
            
            TransitionManager.TransitionIn("Fade", async () =>
            {
                OpenLoadingScreen();
                
                await SceneManager.LoadSceneAsync(BralezoLifeCycleData.SceneIndeces[SceneName.Menu]);
                
                CloseLoadingScreen();
                TransitionManager.TransitionOut("Pentagram",
                    onComplete, true);
            }, false);
        }

        private void LeaveGameInstance()
        {
            TransitionManager.TransitionIn("Fade", async () =>
            {
                // The listener is removed before Shutdown so this deliberate leave does not also
                // trigger Runner_ShutDown's menu return and "Disconnected" popup.
                if (_runnerEvents != null)
                {
                    _runnerEvents.OnShutdown.RemoveListener(Runner_ShutDown);
                }
                OpenLoadingScreen();
                // The runner is shut down before the menu scene loads, and the lobby is left and
                // GameLeft raised only after the transition out has started.
                await RunnerInstance.Shutdown();
                await SceneManager.LoadSceneAsync(BralezoLifeCycleData.SceneIndeces[SceneName.Menu]);
                CloseLoadingScreen();
                
                TransitionManager.TransitionOut("Pentagram", (Action)null, true);

                SelfCreatingSingleton<SteamMultiplayerService>.Instance.LeaveLobby();
                GameLeft?.Invoke();
            }, false);
        }

        public static void OpenLoadingScreen()
        {
            Instance._loadingScreenInstance.Open();
        }
        
        public static void CloseLoadingScreen()
        {
            Instance._loadingScreenInstance.Close();
        }
        

        //simple, not guaranteed unique
        private string GenerateRandomRoomCode(int length = 6)
        {
            char[] code = new char[length];

            for (int i = 0; i < length; i++)
            {
                // Random.Range with ints excludes the upper bound, so the index is always 0 to 31.
                code[i] = RoomCodeCharacters[UnityEngine.Random.Range(0, RoomCodeCharacters.Length)];
            }

            return new string(code);
        }

        private async Task WaitForLocalPlayerSpawnAsync()
        {
            // Checks again after each Task.Yield until the runner has a player object for
            // LocalPlayer; it has no timeout.
            while (RunnerInstance == null || !RunnerInstance.TryGetPlayerObject(RunnerInstance.LocalPlayer, out _))
            {
                await Task.Yield();
            }
        }
        
        public static void ReloadGame(Action onComplete)
        {
            Instance.ReloadGameInstance(onComplete);
        }

        private async void ReloadGameInstance(Action onComplete)
        {
            // Calls made while a reload is running are dropped, and their onComplete is never
            // invoked.
            if (_isReloading)
            {
                return;
            }

            var runner = RunnerInstance;
            // Only the scene authority may load scenes for the session, so other peers return
            // without reloading.
            if (!runner.IsSceneAuthority)
            {
                Debug.LogWarning("ReloadGameInstance called but this runner is not scene authority, ignoring");
                return;
            }

            var currentScene = GetGameSceneRef();

            _isReloading = true;

            // The finally block clears _isReloading on success and on failure, before onComplete
            // runs.
            try
            {
                await runner.LoadScene(currentScene, LoadSceneMode.Single);
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
                // A failed load is logged and onComplete is skipped.
                return;
            }
            finally
            {
                _isReloading = false;
            }

            onComplete?.Invoke();
        }
        
        private SceneRef GetGameSceneRef()
        {
            return SceneRef.FromIndex(BralezoLifeCycleData.SceneIndeces[SceneName.Game]);
        }

        private FusionAppSettings BuildCustomAppSetting(string region)
        {
            // The region is set on the settings returned by GetCopy rather than on the global
            // AppSettings object.
            FusionAppSettings appSettings = PhotonAppSettings.Global.AppSettings.GetCopy();

            if (!string.IsNullOrEmpty(region))
            {
                // Region codes are lowered, so "EU" becomes "eu"; a null or empty region leaves
                // FixedRegion as copied.
                appSettings.FixedRegion = region.ToLower();
            }

            return appSettings;
        }
    }
}
