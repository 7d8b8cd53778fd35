namespace Bralezo.Scripts.Gameplay.Rituals.GodEvents {
    /// <summary>
    /// A god event is either a curse or a challenge.
    /// </summary>
    public enum GodEventType
    {
        Curse,
        Challenge
    }
}
