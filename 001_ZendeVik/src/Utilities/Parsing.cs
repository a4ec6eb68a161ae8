/*
 * Converts any value to a requested type from its text form. It tries Convert.ChangeType first.
 * Only when that throws does it fall back to comma-separated parsing for Vector3, Vector2, Color
 * and Quaternion.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace ZendeVik.Utilities
{
    public static class Parsing
    {
        public static T Parse<T>(this object toParse)
        {
            // A null receiver throws here, because ToString is called on it. Text equal to "null"
            // in any letter case yields default(T) below.
            string input = toParse.ToString();

            if (GameHelper.IsNullOrEmpty(input) || input.ToLowerInvariant() == "null")
                return default(T);

            Type type = typeof(T);
            try
            {
                // Convert.ChangeType reads numbers with the current culture, while the fallbacks
                // below use the invariant culture.
                return (T)Convert.ChangeType(input, type);
            }
            catch
            {
                if (type == typeof(Vector3))
                {
                    // Spaces are stripped before splitting, so "1, 2.5, 3" gives x=1, y=2.5, z=3.
                    // Extra parts are ignored, and fewer than three throw.
                    var args = input.Replace(" ", "").Split(',');

                    float x = float.Parse(args[0], CultureInfo.InvariantCulture);
                    float y = float.Parse(args[1], CultureInfo.InvariantCulture);
                    float z = float.Parse(args[2], CultureInfo.InvariantCulture);

                    return (T)(object)new Vector3(x, y, z);
                }
                else
                if (type == typeof(Vector2))
                {
                    var args = input.Replace(" ", "").Split(',');

                    float x = float.Parse(args[0], CultureInfo.InvariantCulture);
                    float y = float.Parse(args[1], CultureInfo.InvariantCulture);

                    return (T)(object)new Vector2(x, y);
                }
                else
                if (type == typeof(Color))
                {
                    var args = input.Replace(" ", "").Split(',');

                    float r = float.Parse(args[0], CultureInfo.InvariantCulture);
                    float g = float.Parse(args[1], CultureInfo.InvariantCulture);
                    float b = float.Parse(args[2], CultureInfo.InvariantCulture);
                    // Alpha is read only when exactly four parts are given; otherwise it is 1, so
                    // "1,0,0" is opaque red.
                    float a = (args.Length == 4) ? float.Parse(args[3], CultureInfo.InvariantCulture) : 1;

                    return (T)(object)new Color(r, g, b, a);
                }
                else
                if (type == typeof(Quaternion))
                {
                    var args = input.Replace(" ", "").Split(',');

                    float x = float.Parse(args[0], CultureInfo.InvariantCulture);
                    float y = float.Parse(args[1], CultureInfo.InvariantCulture);
                    float z = float.Parse(args[2], CultureInfo.InvariantCulture);

                    // The three values are Euler angles in degrees, not quaternion components.
                    return (T)(object)Quaternion.Euler(x, y, z);
                }
                else
                    return (T)(object)input;
            }
        }
    }
}
