/*
 * Static helpers over Unity's legacy Input touch API that read fingers by index, raycast from a
 * finger into the scene, measure a two-finger pinch and check whether an exact number of fingers
 * are all in one phase. GetFinger is the shared guard: it turns an out-of-range index into a
 * default Touch, so the per-finger readers never throw.
 */
using System.Linq;
using UnityEngine;

namespace ZendeVik.Mobile
{
    public static class AndroidInput
    {
        public enum Swipe
        {
            Up,
            Down,
            Left,
            Right
        }

        public enum TouchType
        {
            Intentional,
            UnIntentional,
            Pen
        }

        public static int FingerCount => Input.touchCount;
        /// <summary>
        /// Casts Unity's touch type by its integer value onto this enum's declared order, so the
        /// members must stay in that order.
        /// </summary>
        public static TouchType FingerTouchType(int finger = 0) => (TouchType)GetFinger(finger).type;

        /// <summary>
        /// Valid indexes run from 0 to FingerCount - 1. Any other index yields a default Touch with
        /// zero position and pressure instead of an exception.
        /// </summary>
        public static Touch GetFinger(int finger = 0)
        {
            if (finger >= FingerCount || finger < 0)// if the provided finger is not one of the current fingers
                return default;

            return Input.GetTouch(finger);
        }

        /// <summary>
        /// Returns the hit from a ray cast through the finger's screen position. It returns null if
        /// the finger is absent or nothing lies within distance; the 1.3 default reaches only a
        /// short way in front of the camera.
        /// </summary>
        public static RaycastHit? RaycastFinger(this Camera cam, int finger = 0, float distance = 1.3f, int mask = Physics.AllLayers, QueryTriggerInteraction interaction = QueryTriggerInteraction.UseGlobal)
        {
            if (finger >= FingerCount || finger < 0)// no such finger touches, so nothing is under it
                return null;

            var touch = GetFinger(finger);

            if (Physics.Raycast(cam.ScreenPointToRay(touch.position), out RaycastHit hit, distance, mask, interaction))
            {
                return hit;
            }

            return null;
        }

        /// <summary>
        /// The result is positive when the first two fingers move closer, negative when they spread
        /// and 0 with fewer than two fingers. For example, a gap of 200 pixels last frame and 150
        /// now returns 50.
        /// </summary>
        public static float GetPinchDelta()
        {
            if (FingerCount < 2)
                return 0;

            var firstFinger = GetFinger();
            var secondFinger = GetFinger(1);

            // Find the position in the previous frame of each touch.
            Vector2 firstPrevPos = firstFinger.position - firstFinger.deltaPosition;
            Vector2 secondPrevPos = secondFinger.position - secondFinger.deltaPosition;

            // Find the magnitude of the vector (the distance) between the touches in each frame.
            float prevTouchDeltaMag = (firstPrevPos - secondPrevPos).magnitude;
            float touchDeltaMag = (firstFinger.position - secondFinger.position).magnitude;

            // Find the difference in the distances between each frame.
            return prevTouchDeltaMag - touchDeltaMag;
        }

        public static float GetFingerTouchPressure(int finger = 0) => GetFinger(finger).pressure;

        /// <summary>
        /// True only when exactly fingerCount touches exist and every one began this frame. With
        /// two fingers where one began a frame earlier, it returns false.
        /// </summary>
        public static bool GetTouchDown(int fingerCount = 1)
        {
            if (Input.touches.Length == fingerCount)
            {
                return Input.touches.All((f) => f.phase == TouchPhase.Began);
            }

            return false;
        }

        /// <summary>
        /// Same exact-count rule as GetTouchDown, but every touch must be in the Ended phase.
        /// </summary>
        public static bool GetTouchUp(int fingerCount = 1)
        {
            if (Input.touches.Length == fingerCount)
            {
                return Input.touches.All((f) => f.phase == TouchPhase.Ended);
            }

            return false;
        }

        /// <summary>
        /// Stationary means the finger has not moved since last frame, so a held finger that drifts
        /// makes this false.
        /// </summary>
        public static bool GetTouchHeld(int fingerCount = 1)
        {
            if (Input.touches.Length == fingerCount)
            {
                return Input.touches.All((f) => f.phase == TouchPhase.Stationary);
            }

            return false;
        }
    }
}
