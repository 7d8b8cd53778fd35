/*
 * Links Steam lobbies to Photon sessions so friends can join through Steam. The host calls
 * CreateLobby, which keeps the session, region and version as pending values. When Steam reports
 * that the lobby exists, those values are written as lobby metadata. A guest reaches a lobby
 * through an in-game join request or a +connect_lobby launch argument. JoinLobby records the
 * pending lobby id, and on entry the metadata is read back and raised through JoinGameRequested.
 * Every Steam call needs Start to have registered the callbacks first, and failures are logged and
 * raised through Error.
 */
using System;
using Bralezo.Scripts.Utils;
using Steamworks;
using UnityEngine;

namespace Bralezo.Scripts.SteamIntegration
{
    public class SteamMultiplayerService : SelfCreatingSingleton<SteamMultiplayerService>
    {
        /// <summary>
        /// Carries what a guest needs to reach the host's game, as read from the entered lobby's
        /// metadata; GameVersion is passed through without any check.
        /// </summary>
        public readonly struct JoinInfo
        {
            public readonly CSteamID LobbyId;
            public readonly string PhotonSession;
            public readonly string PhotonRegion;
            public readonly string GameVersion;

            public JoinInfo(
                CSteamID lobbyId,
                string photonSession,
                string photonRegion,
                string gameVersion)
            {
                LobbyId = lobbyId;
                PhotonSession = photonSession;
                PhotonRegion = photonRegion;
                GameVersion = gameVersion;
            }
        }

        /// <summary>
        /// The host writes the lobby metadata under these keys and the guest reads it back with the
        /// same strings, so both sides must use identical values.
        /// </summary>
        private const string PhotonSessionKey = "photon_session";
        private const string PhotonRegionKey = "photon_region";
        private const string GameVersionKey = "game_version";

        private CallResult<LobbyCreated_t> _lobbyCreatedResult;

        private Callback<LobbyEnter_t> _lobbyEnterCallback;
        private Callback<GameLobbyJoinRequested_t> _joinRequestedCallback;

        /// <summary>
        /// Id of the lobby this client asked to join, or 0 when no join is pending; OnLobbyEntered
        /// compares against it to tell a requested join apart from entering a lobby this client
        /// created.
        /// </summary>
        private ulong _pendingJoinLobbyId;
        /// <summary>
        /// Host values held between CreateLobby and OnLobbyCreated, because Steam reports lobby
        /// creation asynchronously.
        /// </summary>
        private string _pendingPhotonSession;
        private string _pendingPhotonRegion;
        private string _pendingGameVersion;

        /// <summary>
        /// Set only after all three callbacks are registered; it stays false when Steam isn't
        /// initialized, and then every public call is refused.
        /// </summary>
        private bool _initialized;

        public CSteamID CurrentLobby { get; private set; }
        /// <summary>
        /// A Steam id of 0 means no lobby, which is why LeaveLobby resets CurrentLobby to default.
        /// </summary>
        public bool HasLobby => CurrentLobby.m_SteamID != 0;

        public event Action<CSteamID> LobbyCreated;
        public event Action<JoinInfo> JoinGameRequested;
        public event Action<string> Error;

        protected override void SingletonAwake()
        {
        }

        /// <summary>
        /// Callbacks must be registered before TryHandleLaunchInvite, because it calls JoinLobby,
        /// which needs _initialized and the lobby-enter callback in place.
        /// </summary>
        private void Start()
        {
            if (!SteamManager.Initialized)
            {
                Debug.LogWarning("SteamMultiplayerService could not initialize because Steam isn't initialized.");
                return;
            }

            _lobbyCreatedResult = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);

            _lobbyEnterCallback = Callback<LobbyEnter_t>.Create(OnLobbyEntered);

            _joinRequestedCallback = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);

            _initialized = true;

            TryHandleLaunchInvite();
        }

        /// <summary>
        /// The null-conditional calls cover the case where Start returned early and never created
        /// the callbacks.
        /// </summary>
        private void OnDestroy()
        {
            _lobbyCreatedResult?.Dispose();
            _lobbyEnterCallback?.Dispose();
            _joinRequestedCallback?.Dispose();
        }

        /// <summary>
        /// Starts an asynchronous private lobby creation whose result arrives in OnLobbyCreated.
        /// maxPlayers is clamped to 1..8, so 0 becomes 1 and 16 becomes 8, and a null gameVersion
        /// falls back to Application.version.
        /// </summary>
        public void CreateLobby(
            string photonSession,
            string photonRegion,
            int maxPlayers,
            string gameVersion = null)
        {
            if (!CheckInitialized())
            {
                return;
            }

            if (string.IsNullOrEmpty(photonSession))
            {
                Fail("Cannot create Steam lobby without a Photon session.");
                return;
            }

            if (string.IsNullOrEmpty(photonRegion))
            {
                Fail("Cannot create Steam lobby without a Photon region.");
                return;
            }

            // Leaving first clears CurrentLobby, so the new lobby replaces the old one.
            LeaveLobby();

            _pendingPhotonSession = photonSession;
            _pendingPhotonRegion = photonRegion;
            _pendingGameVersion = gameVersion ?? Application.version;

            SteamAPICall_t call = SteamMatchmaking.CreateLobby(
                ELobbyType.k_ELobbyTypePrivate,
                Mathf.Clamp(maxPlayers, 1, 8));

            _lobbyCreatedResult.Set(call);
        }

        /// <summary>
        /// On success it records the lobby and publishes the pending Photon details as metadata, so
        /// guests can read them when they enter.
        /// </summary>
        private void OnLobbyCreated(LobbyCreated_t result, bool ioFailure)
        {
            if (ioFailure)
            {
                Fail("Steam lobby creation failed because of an IO failure.");
                return;
            }

            if (result.m_eResult != EResult.k_EResultOK)
            {
                Fail($"Steam lobby creation failed: {result.m_eResult}");
                return;
            }

            CurrentLobby = new CSteamID(result.m_ulSteamIDLobby);

            SetLobbyData(PhotonSessionKey, _pendingPhotonSession);
            SetLobbyData(PhotonRegionKey, _pendingPhotonRegion);
            SetLobbyData(GameVersionKey, _pendingGameVersion);

            Debug.Log(
                $"Created Steam lobby {CurrentLobby}. " +
                $"Photon session={_pendingPhotonSession}, region={_pendingPhotonRegion}"
            );

            LobbyCreated?.Invoke(CurrentLobby);
        }

        /// <summary>
        /// A null value is written as an empty string. A failed write is only logged, so the lobby
        /// still counts as created.
        /// </summary>
        private void SetLobbyData(string key, string value)
        {
            if (!SteamMatchmaking.SetLobbyData(CurrentLobby, key, value ?? string.Empty))
            {
                Debug.LogWarning($"Failed to set Steam lobby data: {key}");
            }
        }

        /// <summary>
        /// Needs a lobby, either one this client created or one it joined.
        /// </summary>
        public void OpenInviteOverlay()
        {
            if (!CheckInitialized())
            {
                return;
            }

            if (!HasLobby)
            {
                Fail("Cannot invite friends because there is no Steam lobby.");
                return;
            }

            SteamFriends.ActivateGameOverlayInviteDialog(CurrentLobby);
        }

        /// <summary>
        /// Steam raises this when the player accepts an invite or joins a friend while the game is
        /// running.
        /// </summary>
        private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t data)
        {
            Debug.Log(
                $"Steam lobby join requested. " +
                $"Lobby={data.m_steamIDLobby}, " +
                $"Friend={data.m_steamIDFriend}"
            );

            JoinLobby(data.m_steamIDLobby);
        }

        /// <summary>
        /// Stores the target id before the asynchronous join so OnLobbyEntered can recognise it; a
        /// zero id is rejected.
        /// </summary>
        private void JoinLobby(CSteamID lobbyId)
        {
            if (!CheckInitialized())
            {
                return;
            }

            if (lobbyId.m_SteamID == 0)
            {
                Fail("Cannot join an invalid Steam lobby.");
                return;
            }

            _pendingJoinLobbyId = lobbyId.m_SteamID;

            Debug.Log($"Joining Steam lobby {lobbyId}...");
            SteamMatchmaking.JoinLobby(lobbyId);
        }

        /// <summary>
        /// Runs for every lobby entry, including the entry Steam reports to the creator of a new
        /// lobby.
        /// </summary>
        private void OnLobbyEntered(LobbyEnter_t data)
        {
            CSteamID lobby = new CSteamID(data.m_ulSteamIDLobby);
            EChatRoomEnterResponse response = (EChatRoomEnterResponse)data.m_EChatRoomEnterResponse;

            if (response != EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
            {
                // The pending id is cleared only if it matches this lobby, so a failure for some
                // other lobby doesn't cancel a join that is still pending.
                if (_pendingJoinLobbyId == lobby.m_SteamID)
                {
                    _pendingJoinLobbyId = 0;
                }

                Fail($"Failed to enter Steam lobby {lobby}: {response}");
                return;
            }

            // If this was our own newly-created lobby, just cache it.
            if (_pendingJoinLobbyId != lobby.m_SteamID)
            {
                CurrentLobby = lobby;
                return;
            }

            _pendingJoinLobbyId = 0;

            // A different lobby still held, such as one this client hosted, is left before
            // switching to the joined lobby.
            if (CurrentLobby.m_SteamID != 0 && CurrentLobby.m_SteamID != lobby.m_SteamID)
            {
                SteamMatchmaking.LeaveLobby(CurrentLobby);
            }

            CurrentLobby = lobby;

            string photonSession = SteamMatchmaking.GetLobbyData(lobby, PhotonSessionKey);
            string photonRegion = SteamMatchmaking.GetLobbyData(lobby, PhotonRegionKey);
            string gameVersion = SteamMatchmaking.GetLobbyData(lobby, GameVersionKey);

            // Without a session and region the guest can't reach the game, so it leaves instead of
            // staying in a lobby it can't use.
            if (string.IsNullOrEmpty(photonSession))
            {
                Fail($"Steam lobby {lobby} has no Photon session metadata.");
                LeaveLobby();
                return;
            }

            if (string.IsNullOrEmpty(photonRegion))
            {
                Fail($"Steam lobby {lobby} has no Photon region metadata.");
                LeaveLobby();
                return;
            }

            Debug.Log(
                $"Entered Steam lobby {lobby}. " +
                $"Photon session={photonSession}, region={photonRegion}"
            );

            JoinGameRequested?.Invoke(new JoinInfo(
                lobby,
                photonSession,
                photonRegion,
                gameVersion));
        }

        /// <summary>
        /// Steam's launch command line is tried first, then the process arguments, and the first
        /// valid lobby id found is joined.
        /// </summary>
        private void TryHandleLaunchInvite()
        {
            SteamApps.GetLaunchCommandLine(out string commandLine, 4096);
            if (TryParseConnectLobby(commandLine, out ulong launchLobbyId))
            {
                JoinLobby(new CSteamID(launchLobbyId));
                return;
            }

            // Fallback in case Steam passes +connect_lobby as separate args.
            string[] args = System.Environment.GetCommandLineArgs();

            // The loop stops one short of the end because the id is the argument after the flag. A
            // flag followed by a non-numeric argument is skipped, and the search continues.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (!string.Equals(args[i], "+connect_lobby", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (ulong.TryParse(args[i + 1], out launchLobbyId))
                {
                    JoinLobby(new CSteamID(launchLobbyId));
                    return;
                }
            }
        }

        /// <summary>
        /// Splits on whitespace (the null separator) and parses the token after the first
        /// +connect_lobby, so "+connect_lobby 1234" yields 1234 and true. Unlike the fallback loop,
        /// a bad token after the first flag ends the search with false.
        /// </summary>
        private static bool TryParseConnectLobby(string commandLine, out ulong lobbyId)
        {
            lobbyId = 0;

            if (string.IsNullOrWhiteSpace(commandLine))
            {
                return false;
            }

            string[] parts = commandLine.Split(
                (char[])null,
                StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < parts.Length - 1; i++)
            {
                if (!string.Equals(parts[i], "+connect_lobby", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                return ulong.TryParse(parts[i + 1], out lobbyId);
            }

            return false;
        }

        /// <summary>
        /// Does nothing when not initialized or without a lobby, so CreateLobby and
        /// OnApplicationQuit can call it in any state.
        /// </summary>
        public void LeaveLobby()
        {
            if (!_initialized || !HasLobby)
            {
                return;
            }

            Debug.Log($"Leaving Steam lobby {CurrentLobby}");
            SteamMatchmaking.LeaveLobby(CurrentLobby);
            CurrentLobby = default;
        }

        /// <summary>
        /// Reports a refusal through Fail, so subscribers to Error learn why a call did nothing.
        /// </summary>
        private bool CheckInitialized()
        {
            if (_initialized)
            {
                return true;
            }

            Fail("Steam multiplayer isn't initialized.");
            return false;
        }

        private void Fail(string message)
        {
            Debug.LogError(message);
            Error?.Invoke(message);
        }

        private void OnApplicationQuit()
        {
            LeaveLobby();
        }

        // ReSharper disable once UnusedMember.Local
        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void InitOnPlayMode()
        {
            // The attribute runs this at subsystem registration, before any scene loads on each
            // play start, so the reset happens before Start runs again.
            ResetSingleton();
        }
    }
}
