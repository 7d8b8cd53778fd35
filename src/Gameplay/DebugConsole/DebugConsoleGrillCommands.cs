/*
 * Three console commands toggle, empty or fill the grill's fuel. Each static command checks
 * CanSendCommands and then calls an RPC on the singleton Instance, which does nothing when no
 * instance exists.
 */
using Fusion;
using QFSW.QC;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public partial class DebugConsoleGrillCommands : DebugConsoleCommandSender<DebugConsoleGrillCommands>
    {
        [Command("grilltoggle"), DisableInRelease]
        private static void ToggleGrillBurning()
        {
            if (!CanSendCommands) return;
            Instance?.RPC_ToggleGrillBurning();
        }

        [Command("grillempty"), DisableInRelease]
        private static void EmptyGrill()
        {
            if (!CanSendCommands) return;
            Instance?.RPC_EmptyGrill();
        }

        [Command("grillfill"), DisableInRelease]
        private static void FillGrill()
        {
            if (!CanSendCommands) return;
            Instance?.RPC_FillGrill();
        }

        /// <summary>
        /// The grill's fuel is networked state, so the state authority applies each command.
        /// </summary>
        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_ToggleGrillBurning()
        {
            // IsBurning is read on the state authority, so the toggle flips the authority's
            // current value, not whatever the caller last saw.
            GameManager.Grill.Fuel.SetBurning(!GameManager.Grill.Fuel.IsBurning);
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_EmptyGrill()
        {
            // Emptying writes zero directly, while filling leaves the amount to FillFuel.
            GameManager.Grill.Fuel.SetFuel(0f);
        }

        [Rpc(RpcSources.All, RpcTargets.StateAuthority)]
        private void RPC_FillGrill()
        {
            GameManager.Grill.Fuel.FillFuel();
        }
    }
}
