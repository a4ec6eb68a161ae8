// Stands in for Unity; not the engine.
using System.Globalization;

namespace UnityEngine
{
    public static class ColorUtility
    {
        private static string Hex(float f) => ((int)System.Math.Round(Mathf.Clamp01(f) * 255f)).ToString("X2");

        public static string ToHtmlStringRGB(Color color) => Hex(color.r) + Hex(color.g) + Hex(color.b);

        public static string ToHtmlStringRGBA(Color color) => Hex(color.r) + Hex(color.g) + Hex(color.b) + Hex(color.a);

        // Takes #RGB, #RGBA, #RRGGBB, #RRGGBBAA and a few colour names.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString))
            {
                return false;
            }
            if (htmlString[0] != '#')
            {
                // Only these names are known, each mapped to the Color constant of that name;
                // Unity's parser accepts more names and gives some, such as green, their HTML
                // colour value instead.
                switch (htmlString.ToLowerInvariant())
                {
                    case "red": color = Color.red; return true;
                    case "green": color = Color.green; return true;
                    case "blue": color = Color.blue; return true;
                    case "white": color = Color.white; return true;
                    case "black": color = Color.black; return true;
                    case "yellow": color = Color.yellow; return true;
                    case "cyan": color = Color.cyan; return true;
                    case "magenta": color = Color.magenta; return true;
                    case "gray":
                    case "grey": color = Color.gray; return true;
                    case "clear": color = Color.clear; return true;
                    default: return false;
                }
            }
            string h = htmlString.Substring(1);
            if (h.Length == 3 || h.Length == 4)
            {
                string wide = "";
                foreach (char ch in h)
                {
                    wide += new string(ch, 2);
                }
                h = wide;
            }
            if (h.Length != 6 && h.Length != 8)
            {
                return false;
            }
            if (!uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
            {
                return false;
            }
            if (h.Length == 6)
            {
                v = (v << 8) | 0xFF;
            }
            color = new Color((v >> 24) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }
}
