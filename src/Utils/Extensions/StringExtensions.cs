/*
 * Extension forms of string.IsNullOrEmpty; as extensions, they can be called on a null string.
 */
namespace Bralezo.Scripts.Utils.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string str) =>
            string.IsNullOrEmpty(str);

        public static bool IsNotNullOrEmpty(this string str) =>
            !string.IsNullOrEmpty(str);
    }
}
