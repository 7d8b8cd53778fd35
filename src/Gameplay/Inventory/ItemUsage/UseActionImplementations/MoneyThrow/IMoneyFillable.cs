/*
 * Describes detectable objects that can be filled with money, with a fill action name that
 * defaults to empty and a fill request that takes the look-at point.
 */
using Bralezo.Scripts.CharacterController.Detectables;
using Bralezo.Scripts.Utils;
using Bralezo.Scripts.Utils.Network;
using UnityEngine;

namespace Bralezo.Scripts.Gameplay.Inventory.ItemUsage.UseActionImplementations.MoneyThrow
{
    public interface IMoneyFillable : IDetectableObject, IUnityObject, ISpawnAware
    {
        string FillActionName => "";
        bool CanBeFilled { get; }
        void RequestFillWithMoney(Vector3 lookatPoint);
    }
}
