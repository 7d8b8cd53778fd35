/*
 * An activity with no members of its own, so all its behaviour comes from GenericNpcActivityState.
 */
using System;
using Bralezo.Scripts.CharacterController.Interactables;
using Bralezo.Scripts.CharacterController.Locomotion;
using Bralezo.Scripts.CharacterController.NPC;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Characters.Brain.Customer
{
    [Serializable]
    public class PlayArcadeGameState : GenericNpcActivityState
    {
    }
}
