/*
 * Names the head blend shapes, including a smile and flattened ears.
 */
namespace Bralezo.Scripts.Gameplay.Characters.Model {
    public enum HeadBlendShape
    {
        Smile,
        EarsFlat,
        CDNRSTXZ,
        OUW,
        AEI
    }
}
