// Stand-in for Steamworks.NET (plain: Steam is never initialised here, so callers' own checks keep them
// from calling it; where the API is called anyway it answers neutrally (false, empty strings, a zero id),
// and no callback or call result ever fires).
using System;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID)
        {
            m_SteamID = ulSteamID;
        }

        public override string ToString() => m_SteamID.ToString();
    }

    public struct SteamAPICall_t
    {
    }

    public enum EResult
    {
        k_EResultOK = 1
    }

    public enum ELobbyType
    {
        k_ELobbyTypePrivate = 0
    }

    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1
    }

    public struct LobbyCreated_t
    {
        public EResult m_eResult;
        public ulong m_ulSteamIDLobby;
    }

    public struct LobbyEnter_t
    {
        public ulong m_ulSteamIDLobby;
        public uint m_EChatRoomEnterResponse;
    }

    public struct GameLobbyJoinRequested_t
    {
        public CSteamID m_steamIDLobby;
        public CSteamID m_steamIDFriend;
    }

    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        private Callback()
        {
        }

        /// <summary>
        /// The delegate is dropped, so nothing is registered, whereas Steamworks.NET's Create
        /// registers it to be run by SteamAPI.RunCallbacks.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>();

        public void Dispose()
        {
        }
    }

    public sealed class CallResult<T> : IDisposable
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private CallResult()
        {
        }

        public static CallResult<T> Create(APIDispatchDelegate func = null) => new CallResult<T>();

        /// <summary>
        /// Both the call handle and the delegate are ignored, where Steamworks.NET would run the
        /// delegate once that call completes.
        /// </summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
        }

        public void Dispose()
        {
        }
    }

    public static class SteamApps
    {
        public static int GetLaunchCommandLine(out string pszCommandLine, int cubCommandLine)
        {
            pszCommandLine = string.Empty;
            return 0;
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName() => string.Empty;

        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => default;
    }

    public static class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) => default;

        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) => default;

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) => false;

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) => string.Empty;
    }
}
