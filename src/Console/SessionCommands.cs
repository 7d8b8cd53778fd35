/*
 * Declares an empty class with no members or commands.
 */
using Bralezo.Scripts.Gameplay;
using QFSW.QC;
using QFSW.QC.Actions;
using QFSW.QC.Suggestors;
using QFSW.QC.Suggestors.Tags;

namespace Bralezo.Scripts.Console
{
    public class SessionCommands
    {
    }
}
