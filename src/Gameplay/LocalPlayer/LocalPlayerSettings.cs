/*
 * Holds the local player's id and display name in a self-creating singleton. On awake both come
 * from Steam when the integration is on and initialised. A custom name saved in PlayerPrefs then
 * overrides the Steam name, and SetPlayerName writes that saved name. The singleton is reset when
 * play mode starts.
 */
using Bralezo.Scripts.Utils;
using Steamworks;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.LocalPlayer
{
	public class LocalPlayerSettings : SelfCreatingSingleton<LocalPlayerSettings>
	{
		private ulong  _playerId;
		private string _playerName;
		public static ulong  PlayerId   => Instance._playerId;
		public static string PlayerName => Instance._playerName;
		
		protected override void SingletonAwake()
		{
			if (BuildSettings.Current.UseSteamIntegration && SteamManager.Initialized)
			{
				_playerName = SteamFriends.GetPersonaName();
				_playerId   = SteamUser.GetSteamID().m_SteamID;
			}
			
			if (BuildSettings.Current.AllowCustomPlayerNames)
			{
				// The Steam name, if any, is the fallback when no name is saved.
				_playerName = PlayerPrefs.GetString($"{BuildSettings.Current.PlayerPrefsPrefix}_PlayerName", _playerName);		
			}
		}
		
		public static void SetPlayerName(string playerName)
		{
			// When custom names are off, the call changes nothing.
			if (!BuildSettings.Current.AllowCustomPlayerNames)
				return;
			
			PlayerPrefs.SetString($"{BuildSettings.Current.PlayerPrefsPrefix}_PlayerName", playerName);
			Instance._playerName = playerName;
		}
		
		
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		static void InitOnPlayMode()
		{
			ResetSingleton();
		}
	}
}
