using QFSW.QC;

namespace Bralezo.Scripts.Gameplay.DebugConsole
{
    public partial class DebugConsoleGrillCommands : DebugConsoleCommandSender<DebugConsoleGrillCommands>
    {
        /// <summary>
        /// All three grill commands take no arguments and forward to an RPC on the singleton
        /// instance. They do nothing if no instance exists.
        /// </summary>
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
    }
}
