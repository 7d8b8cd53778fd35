/*
 * Publishes the index of the playing emote as a networked property. The state authority sets it
 * from the ability's integer data when the emote starts and resets it to -1 when it ends.
 */
using Fusion;
using Bralezo.Scripts.Gameplay.UCC.Abilities;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Network.Characters.Abilities
{
	[System.Obsolete("UCC class, uses shared mode as well")]
	public partial class CharacterNetworkEmote : CharacterNetworkAbility<UCC.Abilities.Emote>
	{
		protected override AbilityID ID => AbilityID.Emote;

		[Networked] public int CurrentEmoteIndex { get; private set; }

		protected override void OnAbilityActivated()
		{
			if (HasStateAuthority)
				CurrentEmoteIndex = _ability.AbilityIntData;
		}

		protected override void OnAbilityDeactivated()
		{
			if (HasStateAuthority)
				CurrentEmoteIndex = -1;
		}
	}
}
