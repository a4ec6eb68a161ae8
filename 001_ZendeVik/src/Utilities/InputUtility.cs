/*
 * Reads the Horizontal and Vertical axes as an x/z movement vector and rotates it into a reference
 * transform's space, optionally flattening y.
 */
using UnityEngine;

namespace ZendeVik.Utilities
{
    public static class InputUtility
    {
        // Helpers
        public static Vector3 GetMovementInput()
        {
            return new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
        }

        public static Vector3 GetMovementInputNormalized()
        {
            return GetMovementInput().normalized;
        }
        public static Vector3 SetMovementDirection(this Transform directionReference, Vector3 movement, bool resetYValue = true)
        {
            Vector3 result = directionReference.TransformDirection(movement);
            // y is zeroed without renormalizing: with a 30° downward pitch, forward input becomes
            // length 0.866.
            if (resetYValue) result.y = 0;
            return result;
        }
    }
}
