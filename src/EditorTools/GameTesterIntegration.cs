using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.RestaurantDomain;
using Bralezo.Scripts.Gameplay.Rituals;
using Bralezo.Scripts.Gameplay.Rituals.GodEvents;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Utils;
using UnityEngine;

namespace Bralezo.Scripts.EditorTools
{
    public class GameTesterIntegration : NetworkBehaviour
    {
        public static void SpawnCustomer()
        {
            var integration = NetworkBehaviour.FindAnyObjectByType<GameTesterIntegration>();
            integration?.RPC_SpawnCustomer(ResourceBank.InvalidResourceId, 0, false);
        }

        public void SetActorLifeState(ActorController actor, LifeState state)
        {
            if (actor == null || actor.LifeStatus == null)
                return;

            actor.LifeStatus.RequestLifeStateChange(GameManager.LocalPlayer.Object, state, 1f, false);
        }

        [Rpc (RpcSources.All, RpcTargets.All, TickAligned = false)]
        public void RPC_SpawnCustomer(ushort resourceId, ushort avatarId, bool spawnAggressive)
        {
            // Only the state authority's spawner spawns; the forced spawn from a network setting has
            // no counterpart in the game, so every request takes the restaurant's party path.
            FindAnyObjectByType<CustomerSpawner>()?.SpawnRandomParty();
        }
        
        [Rpc(RpcSources.All, RpcTargets.All, TickAligned = false)]
        public void RPC_TeleportPlayer(PlayerRef playerRef, Vector3 destination, Quaternion rotation)
        {
            if (GameManager.LocalPlayer.Object.InputAuthority != playerRef)
                return;

            Debug.Log($"Teleporting {playerRef} to {destination}");
            var player = GameManager.LocalPlayer;
            player.SetPosition(destination);
            player.SetRotation(rotation);
        }

        [Rpc(RpcSources.All, RpcTargets.All, TickAligned = false)]
        public void RPC_SendNetworkedEvent(ushort eventId)
        {
            // Every peer gets this, but only the state authority's publisher sends the event on.
            var config = GameManager.GetResource<NetworkedEventConfig>(eventId);
            if (config == null) return;
            GameManager.NetworkedEvents.PublishEvent(config);
        }

        [Rpc(RpcSources.All, RpcTargets.All, TickAligned = false)]
        public void RPC_LaunchGodEvent(Gods god, ushort catalogueId)
        {
            // Only the state authority's god event manager launches it.
            GameManager.God.GodEvents.TryLaunchGodEvent(god, GameManager.GetResource<GodEventConfiguration>(catalogueId));
        }

        [Rpc(RpcSources.All, RpcTargets.All, TickAligned = false)]
        public void RPC_TransitionGodEvent(Gods god, RuntimeGodEventState state)
        {
            foreach (ushort id in GodspearP.BasicUtilities.Utils.GetUShortCollection())
            {
                // A god has one running event, so the first transition is the whole of it; going
                // on would repeat it for every other ushort the collection holds.
                GameManager.God.GodEvents.TransitionGodEvent(god, state);
                break;
            }
        }
    }
}
