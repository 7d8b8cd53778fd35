/*
 * Lists the three Gods values treated as possible and returns one of them through the
 * GetRandomItem extension.
 */
using Bralezo.Scripts.Utils.Extensions;

namespace Bralezo.Scripts.Utils
{
    public static class GodUtils
    {
        public static readonly Gods[] PossibleGods = new[]
        {
            Gods.AllSeeingRibEye, Gods.GoldenFreye, Gods.GourdOnRamsEye
        };

        public static Gods GetRandomGod()
        {
            return PossibleGods.GetRandomItem();
        }
    }
}
