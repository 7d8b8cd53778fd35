using Fusion;
using Bralezo.Scripts.CharacterController;
using Bralezo.Scripts.Gameplay;
using Bralezo.Scripts.Gameplay.GameEvents.Events;
using Bralezo.Scripts.Gameplay.Health;
using Bralezo.Scripts.Gameplay.Rituals.GodEvents;
using Bralezo.Scripts.Systems;
using Bralezo.Scripts.Systems.Lobby;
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
            bool forceSpawn = LocalGameSettings.NetworkSettings.ForceRelay.Value;
            if (forceSpawn)
                CustomerSpawner.Instance.ForceSpawnCustomerFromAnywhereRegardlessOfConditions(resourceId, avatarId,
                    spawnAggressive);
            else
                CustomerSpawner.Instance.SpawnCustomer();
        }
        
        [Rpc(RpcSources.All, RpcTargets.All, TickAligned = false)]
        public void RPC_TeleportPlayer(PlayerRef playerRef, Vector3 destination, Quaternion rotation)
        {
            if (GameManager.LocalPlayer.PlayerId != playerRef)
                return;

            Debug.Log($"Teleporting {playerRef} to {destination}");
            var player = GameManager.LocalPlayer.ActorController as PlayerActor;
            player.SetPosition(destination);
            player.SetRotation(rotation);
        }

        [Rpc(RpcSources.All, RpcTargets.All, TickAligned = false)]
        public void RPC_SendNetworkedEvent(ushort eventTypeHashCode)
        {
            if (!GLUtils.HashcodeTable.TryGetValue(eventTypeHashCode, out System.Type networkEvent)) return;
            NetworkEvent e = System.Activator.CreateInstance(networkEvent) as NetworkEvent;
            e.SkipRPC = true;
            e.Send();
        }

        [Rpc(RpcSources.All, RpcTargets.All, TickAligned = false)]
        public void RPC_LaunchGodEvent(Gods god, ushort catalogueId)
        {
            if (GameManager.Rituals.GetGodEventCollection(god) is var events)
            {
                if (events.TryGetValue(catalogueId, out RuntimeGodEvent evt))
                    evt.EnableSingleEvent();
            }
        }

        [Rpc(RpcSources.All, RpcTargets.All, TickAligned = false)]
        public void RPC_TransitionGodEvent(Gods god, RuntimeGodEventState state)
        {
            foreach (ushort id in GodspearP.BasicUtilities.Utils.GetUShortCollection())
            {
                GameManager.Rituals.TransitionStateAllCollections(god, state);
            }
        }
    }
}
