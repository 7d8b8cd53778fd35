/*
 * Plays chant audio on each peer while the chant ability is active, updating its pitch every frame
 * from the networked look direction. The chant type is a networked index that the state authority
 * copies from the emote's current index, or sets to -1 when the emote ends. A non-authority peer
 * that already sees the chant as active starts it on spawn.
 */
using System.Collections;
using Fusion;
using Bralezo.Scripts.CharacterController.Abilities.Chant;
using Bralezo.Scripts.Gameplay.UCC.Abilities;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Abilities
{
	[System.Obsolete("UCC class, uses shared mode as well")]
	public partial class PlayerNetworkChant : CharacterNetworkAbility<UCC.Abilities.Chant>
	{
		[SerializeField] [Range(0,1)]
		private float _localPlayerChantVolume = 1;
		[SerializeField] [Range(0,1)]
		private float _remotePlayerChantVolume = 1;

		[SerializeField] private CharacterChantAudioManager _chantingAudioPlayer;
		[SerializeField] private NetworkLookSource          _networkLookSource;
		[SerializeField] private CharacterNetworkEmote      _emoteAbility;

		private Coroutine _chantUpdateRoutine;

		[Networked] private int ChantTypeIndex { get; set; }

		protected override AbilityID ID => AbilityID.Chant;

		public override void Spawned()
		{
			base.Spawned();
			if (Object.HasStateAuthority)
			{
				// Only the authority follows the emote, since it alone writes the networked chant
				// index.
				_emoteAbility.OnAbilityActivatedEvent.AddListener(OnEmoteActivated);
				_emoteAbility.OnAbilityDeactivatedEvent.AddListener(OnEmoteDeactivated);
			}
			else
			{
				// Starts audio on a non-authority peer whose shared list already shows the chant
				// active.
				if (IsActive)
					StartChanting();
			}
				
		}
		
		public override void Despawned(NetworkRunner runner, bool hasStateAuthority)
		{
			base.Despawned(runner, hasStateAuthority);
			// Uses the flag passed in, so the same peers that subscribed in Spawned unsubscribe.
			if (hasStateAuthority)
			{
				_emoteAbility.OnAbilityActivatedEvent.RemoveListener(OnEmoteActivated);
				_emoteAbility.OnAbilityDeactivatedEvent.RemoveListener(OnEmoteDeactivated);
			}
		}

		protected override void OnAbilityActivated()
		{
			StartChanting();
		}
		
		private void OnEmoteActivated()
		{
			ChantTypeIndex = _emoteAbility.CurrentEmoteIndex;
		}

		protected override void OnAbilityDeactivated()
		{
			StopChanting();
		}
		
		private void OnEmoteDeactivated()
		{
			ChantTypeIndex = -1;
		}

		private void StartChanting()
		{
			// Plays the chant index replicated at this moment.
			_chantingAudioPlayer.Play(ChantTypeIndex);
			StartChantUpdate();
		}

		private void StopChanting()
		{
			_chantingAudioPlayer.Stop();
			StopChantUpdate();
		}

		private void StartChantUpdate()
		{
			// Stopping first keeps at most one pitch coroutine running.
			StopChantUpdate();
			_chantUpdateRoutine = StartCoroutine(DoChantUpdate());
		}

		private IEnumerator DoChantUpdate()
		{
			// Runs until StopChantUpdate, reading the current look direction and chant index every
			// frame.
			while (true)
			{
				_chantingAudioPlayer.UpdatePitch(_networkLookSource.LookDirection, ChantTypeIndex);
				yield return null;
			}
		}

		private void StopChantUpdate()
		{
			if (_chantUpdateRoutine is null)
				return;
			StopCoroutine(_chantUpdateRoutine);
			_chantUpdateRoutine = null;
		}
	}
}
