namespace Bralezo.Scripts.Gameplay.Inventory
{
    /// <summary>
    /// Values of the holder's EquippedItemStateIndex animator parameter, set through
    /// ItemAnimatorStateSetter.SetItemState. Idle is 0, the value ResetItemState sets.
    /// </summary>
    public static class ItemAnimatorState
    {
        public const int Idle = 0;
        public const int Hit = 1;
        public const int ItemUsed = 2;
        public const int Bayonet = 3;
    }
}
