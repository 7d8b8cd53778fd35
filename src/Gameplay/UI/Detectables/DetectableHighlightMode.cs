/*
 * Highlight levels for detectable objects, from none through danger to persistent.
 */
namespace Bralezo.Scripts.Gameplay.UI.Detectables
{
    public enum DetectableHighlightMode
    {
        NoHighlight,
        Neutral,
        Good,
        Warning,
        Danger,
        Bad,
        Persistent
    }
}
