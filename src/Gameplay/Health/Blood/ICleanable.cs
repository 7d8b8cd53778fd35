/*
 * Detectable objects that can be cleaned: they report actual and displayed cleaned amounts and
 * whether cleaning is allowed, and they clean by a given amount.
 */
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;

namespace Bralezo.Scripts.Gameplay.Health.Blood {
    internal interface ICleanable : IDetectableObject
    {
        float AmountCleaned { get; }
        float DisplayedAmountCleaned { get; }
        
        bool CanBeCleaned { get; }

        void Clean(float amountToClean);
    }
}
