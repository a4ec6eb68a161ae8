using UnityEngine;

namespace ZendeVik.Utilities
{
    /// <summary>
    /// Number helpers the utilities share; inside ZendeVik.Utilities this class is what Math names.
    /// </summary>
    public static class Math
    {
        /// <summary>
        /// Steps current toward target by at most maxDelta and lands exactly on it.
        /// </summary>
        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (System.Math.Abs(target - current) <= maxDelta) return target;
            return current + System.Math.Sign(target - current) * maxDelta;
        }

        /// <summary>
        /// How much of total the value is, from 0 to 100.
        /// </summary>
        public static float Percentage(float value, float total) => value / total * 100f;

        public static double Log(double value) => System.Math.Log(value);
        public static double Pow(double value, double power) => System.Math.Pow(value, power);

        /// <summary>
        /// The vector pointing the other way.
        /// </summary>
        public static Vector3 Invert(this Vector3 vector) => -vector;
    }
}
