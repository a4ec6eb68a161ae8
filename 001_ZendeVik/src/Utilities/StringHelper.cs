/*
 * Thin string extensions over System.IO.Path, plus ExtractName, which cuts a name at its first
 * parenthesis.
 */
using System.IO;

namespace ZendeVik.Utilities
{
    public static class StringHelper
    {
        public static bool HasExtension(this string input) => Path.HasExtension(input);

        public static string TrimExtension(this string input) => Path.ChangeExtension(input, null);
        public static string GetExtension(this string input) => Path.GetExtension(input);

        public static string GetFileFromPath(this string input) => Path.GetFileName(input);

        public static string ExtractName(this string input)
        {
            int startIndex = input.IndexOf('(');
            // "Enemy(Clone)" gives "Enemy". A '(' at index 0, or no '(' at all, leaves the input
            // whole, and a space before the '(' is kept.
            return startIndex > 0 ? input.Substring(0, startIndex) : input;
        }
    }
}
