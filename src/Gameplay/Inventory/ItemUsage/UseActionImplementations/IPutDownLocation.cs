using Bralezo.Scripts.CharacterController.Detectables;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations
{
    /// <summary>
    /// CanPutDown runs first, then Preview, then PutDown when the item is placed.
    /// </summary>
    public interface IPutDownLocation : IDetectableObject
    {
        /// <summary> Called before PreviewPutDown to determine if the PutDown idea is allowed at all </summary>
        bool CanPutDown(Item item, PutDownItemAction putDownItemAction);

        /// <summary> Called when the preview is spawned. Can use any information for preview target. </summary>
        void Preview(Item item, Transform previewModel);

        /// <summary> Called when the item is set down </summary>
        void PutDown(Item item);
    }
}
