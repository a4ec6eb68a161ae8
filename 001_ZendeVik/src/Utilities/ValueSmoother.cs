/*
 * Moves groups of floats from A toward B on each tick of a callback registered with Updater,
 * reporting every new value through its callback. Once all groups have reached their targets, it
 * calls OnSmoothComplete and unregisters itself. Construction starts it at once; Stop unregisters
 * it, Resume registers it again, and Dispose stops it and drops its references.
 */
using System;

namespace ZendeVik.Utilities
{
    public class ValueSmoother : IDisposable
    {
        /// <summary>
        /// One value moving from A toward B, with T as the step size passed on each tick.
        /// </summary>
        public class ValueGroup
        {
            public float A
            {
                get; private set;
            }

            public float B
            {
                get; private set;
            }

            public float T
            {
                get; private set;
            }

            public Action<float> OnValueChanged
            {
                get; set;
            }

            public bool UseDeltaTime
            {
                get; private set;
            }

            public bool HasComplete
            {
                get
                {
                    // Needs exact equality; a group counts as done only when A equals B.
                    return A == B;
                }
            }

            /// <summary>
            /// Neither constructor sets UseDeltaTime, so it stays false and T is applied per tick
            /// rather than per second.
            /// </summary>
            public ValueGroup(float a = 0f, float b = 1f, Action<float> onValueChanged = null, float t = 1f)
            {
                A = a;
                B = b;
                T = t;
                OnValueChanged = onValueChanged;
            }

            /// <summary>
            /// Leaves A and B both 0, so the group counts as complete from the start.
            /// </summary>
            public ValueGroup()
            {

            }

            public void Smooth()
            {
                A = Math.MoveTowards(A, B, (UseDeltaTime ? UnityEngine.Time.deltaTime * T : T));
                OnValueChanged?.Invoke(A);
            }
        }

        public Action OnSmoothComplete { get; set; }

        private ValueGroup[] values;
        private bool persist;
        /// <summary>
        /// −1 means not registered with Updater; any other value is the index returned on
        /// registration.
        /// </summary>
        private int updaterIndex = -1;

        public ValueSmoother(bool persistThroughLoad, Action onSmoothComplete, params ValueGroup[] values)
        {
            this.values = values;
            this.persist = persistThroughLoad;
            OnSmoothComplete = onSmoothComplete;

            // Registration happens in the constructor, so smoothing begins without a separate
            // start call.
            updaterIndex = Updater.Create(InternalSmooth, null, persistThroughLoad ? Updater.PersistanceType.Persist : Updater.PersistanceType.None, Updater.UpdateType.Normal);
        }

        public static ValueSmoother Smooth(bool persistThroughLoad, Action onSmoothComplete, params ValueGroup[] values)
        {
            return new ValueSmoother(persistThroughLoad, onSmoothComplete, values);
        }

        public void Resume()
        {
            if(updaterIndex != -1)
            {
                UnityEngine.Debug.LogWarning("Can't resume smoother as it's already running.");
                return;
            }

            updaterIndex = Updater.Create(InternalSmooth, null, persist ? Updater.PersistanceType.Persist : Updater.PersistanceType.None, Updater.UpdateType.Normal);
        }

        public void Stop()
        {
            if(updaterIndex == -1)
            {
                UnityEngine.Debug.LogWarning("Can't stop smoother as it has already been stopped.");
                return;
            }

            // Removes by callback here, while completion removes by the index handed to the
            // callback.
            Updater.Remove(InternalSmooth);
            updaterIndex = -1;
        }

        public void Dispose()
        {
            Stop();
            values = null;
            OnSmoothComplete = null;
        }

        private void InternalSmooth(int index)
        {
            // Completion is checked at the start of a tick, so OnSmoothComplete fires on the tick
            // after the last value reaches its target.
            if (HasComplete())
            {
                OnSmoothComplete?.Invoke();
                Updater.Remove(index);
                updaterIndex = -1;
                return;
            }

            for (int i = 0; i < values.Length; i++)
            {
                // Finished groups are skipped, so their callbacks stop firing.
                if (values[i].HasComplete) continue;
                values[i].Smooth();
            }
        }

        private bool HasComplete()
        {
            // An empty group array counts as complete, so the smoother finishes on its first tick.
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i].HasComplete) continue;
                return false;
            }

            return true;
        }
    }
}
