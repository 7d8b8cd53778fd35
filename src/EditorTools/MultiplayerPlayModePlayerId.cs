/*
 * Produces a player name and a numeric index for play mode; the name is the constant main.
 */
#nullable enable
using System;
using Bralezo.Scripts.Gameplay;
using UnityEngine;

namespace Bralezo.Scripts.EditorTools
{
    public static class MultiplayerPlayModePlayerId
    {
        public static string GetPlayerName()
        {
            return "main";
        }

        public static int GetPlayerIndex()
        {
            string name = GetPlayerName();
            // A name made of Player followed by digits yields those digits, so Player3 gives 3;
            // main has no such prefix and falls through to 1.
            if (name.StartsWith("Player", StringComparison.OrdinalIgnoreCase))
            {
                if (int.TryParse(name.Substring(6), out int index))
                {
                    return index;
                }
            }

            return 1;
        }
    }
}
