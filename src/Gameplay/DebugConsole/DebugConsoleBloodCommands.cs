/*
 * Console command that asks the state authority, through a Fusion RPC, to spawn blood from the
 * local player's child blood spawner at a fixed amount of 1.
 */
using Fusion;
using Bralezo.Scripts.Gameplay.Health.Blood;
using QFSW.QC;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public class DebugConsoleBloodCommands : DebugConsoleCommandSender<DebugConsoleBloodCommands>
    {
        [Command("spawn-blood", "Spawns blood below player.", MonoTargetType.All)]
        public static void SpawnBlood()
        {
            if (!CanSendCommands)
            {
                return;
            }

            var localPlayer = GameManager.LocalPlayer;
            var bloodSpawner = localPlayer?.GetComponentInChildren<ActorLifeStatusBloodspawner>();
            
            // Instance is the singleton slot kept by the sender base class, so when no sender
            // object exists the command does nothing.
            Instance?.RPC_SpawnBlood(bloodSpawner);
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_SpawnBlood(ActorLifeStatusBloodspawner spawner)
        {
            spawner.SpawnBlood(1f);
        }
    }
}
