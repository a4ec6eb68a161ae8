/*
 * Transform extension methods that animate a UI panel in or out. Each one sets a start value,
 * activates root and optionally plays a clip. It then registers a per-frame Updater that moves the
 * scale or local position towards the target. On arrival it optionally deactivates root, invokes
 * onFinish and removes itself.
 */
using UnityEngine;
using ZendeVik.Utilities;

namespace ZendeVik.Mobile
{
    public static class MobileTransitions
    {
        public static void ZoomTransition(this Transform target, GameObject root = null, Vector3 startSize = default, Vector3 targetSize = default, float speed = 14.0F, bool disableOnFinish = true, System.Action onFinish = null, AudioSource source = null, AudioClip playOnStart = null)
        {
            target.localScale = startSize;
            root.SetActive(true);

            if (source != null)
            {
                source.clip = playOnStart;
                source.Play();
            }

            // Moves speed units per second; at 14 with 0.02 s frames that is 0.28 per frame, so
            // scaling from 0 to 1 takes about four frames. MoveTowards ends exactly on targetSize,
            // so the equality check ends the loop.
            Updater.Create((index) =>
            {
                if (target.localScale == targetSize)
                {
                    if (disableOnFinish == true)
                        root.SetActive(false);

                    onFinish?.Invoke();
                    Updater.Remove(index);
                    return;
                }

                target.localScale = Vector3.MoveTowards(target.localScale, targetSize, speed * Time.deltaTime);
            }, null, Updater.PersistanceType.None, Updater.UpdateType.Normal);
        }

        /// <summary>
        /// Same flow as ZoomTransition but on localPosition. disableOnFinish defaults to true, so
        /// pass false when sliding in a panel that should stay shown.
        /// </summary>
        public static void SlideTransition(this Transform target, GameObject root = null, Vector3 startPos = default, Vector3 targetPos = default, float speed = 14.0f, bool disableOnFinish = true, System.Action onFinish = null, AudioSource source = null, AudioClip playOnStart = null)
        {
            target.localPosition = startPos;
            root.SetActive(true);

            if (source != null)
            {
                source.clip = playOnStart;
                source.Play();
            }

            Updater.Create((index) =>
            {
                if (target.localPosition == targetPos)
                {
                    if (disableOnFinish == true)
                        root.SetActive(false);

                    onFinish?.Invoke();
                    Updater.Remove(index);
                    return;
                }

                target.localPosition = Vector3.MoveTowards(target.localPosition, targetPos, speed * Time.deltaTime);
            }, null, Updater.PersistanceType.None, Updater.UpdateType.Normal);
        }
    }
}
