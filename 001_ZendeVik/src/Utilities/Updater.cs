/*
 * Lets code run callbacks in Unity's Update, LateUpdate or FixedUpdate without its own
 * MonoBehaviour. It uses one hidden persistent instance, created at startup or on the first
 * Create. Create returns the entry's current list position, which Remove(int) accepts. Removals
 * shift later positions, so Remove(Action<int>) finds the entry by its delegate instead. Entries
 * marked None are dropped on each scene load after the first, while Persist entries survive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace ZendeVik.Utilities
{
    public static class Updater
    {
        public enum PersistanceType : int
        {
            None,
            Persist
        }

        public enum UpdateType : int
        {
            Normal,
            Late,
            Fixed
        }

        private struct Update
        {
            public PersistanceType Persistance { get; set; }
            public UpdateType UpdateType { get; set; }
            public Action<int> Logic { get; set; }
            public Action OnLogicRemoved { get; set; }

            public void Execute(int index)
            {
                try
                {
                    // Exceptions are logged rather than rethrown, so one failing callback does not
                    // stop the rest of the frame's loop.
                    Logic?.Invoke(index);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"({Persistance}) An error occured: {ex}");
                }
            }

            public Update(PersistanceType persistance, UpdateType update, Action<int> logic, Action onLogicRemoved)
            {
                Persistance = persistance;
                UpdateType = update;

                Logic = logic;
                OnLogicRemoved = onLogicRemoved;
            }
        }
        private class UpdaterInstance : MonoBehaviour
        {
            public readonly List<Update> Updates = new List<Update>();
            private bool initialized;

            private void Awake()
            {
                SceneManager.sceneLoaded += (s, m) =>
                {
                    // The first sceneLoaded after Awake is skipped, so only later loads clear
                    // non-persistent entries.
                    if (!initialized)
                    {
                        initialized = true;
                        return;
                    }

                    RemoveAllOfType(PersistanceType.None);
                };
            }

            private void ExecuteAllOfType(UpdateType type)
            {
                // The index passed in is the current list position, which moves when earlier
                // entries are removed; when a run removes its entry, the slot is run again for the
                // entry that moved into it.
                for (int i = 0; i < Updates.Count; i++)
                    if (Updates[i].UpdateType == type)
                    {
                        Action<int> logic = Updates[i].Logic;
                        Updates[i].Execute(i);
                        if (i < Updates.Count && Updates[i].Logic != logic) i--;
                    }
            }

            private void RemoveAllOfType(PersistanceType type)
            {
                for (int i = 0; i < Updates.Count; i++)
                    if (Updates[i].Persistance == type)
                    {
                        // Entries dropped here do not get OnLogicRemoved called, unlike with
                        // Remove. i steps back so the entry that slides into this slot is checked.
                        Updates.RemoveAt(i);

                        i--;
                    }
            }

            private void Update() => ExecuteAllOfType(UpdateType.Normal);
            private void LateUpdate() => ExecuteAllOfType(UpdateType.Late);
            private void FixedUpdate() => ExecuteAllOfType(UpdateType.Fixed);
        }

        private static UpdaterInstance Instance;
        [RuntimeInitializeOnLoadMethod]
        private static void Initialize() => CreateInstance();

        public static int Create(Action<int> logic, Action onLogicRemoved = null, PersistanceType persistance = PersistanceType.None, UpdateType type = UpdateType.Normal)
        {
            if (Instance == null)
                CreateInstance();

            if (logic == null)
            {
                Debug.LogWarning("Attempt to create empty update, ignoring.");
                // -1 is never a valid position, so passing it to Remove only logs a warning.
                return -1;
            }

            Instance.Updates.Add(new Update(persistance, type, logic, onLogicRemoved));
            // The returned id is the current position, for example 3 after three earlier entries.
            // It shifts down by one for each earlier entry removed later.
            return Instance.Updates.Count - 1;
        }

        public static void Remove(int index)
        {
            if (index >= Instance.Updates.Count || index < 0)
            {
                Debug.LogWarning($"Tried to remove update at index {index} failed. (Index out of range)");
                return;
            }

            // The callback runs before removal, while the entry is still at this index.
            Instance.Updates[index].OnLogicRemoved?.Invoke();
            Instance.Updates.RemoveAt(index);
        }

        /// <summary>
        /// Removes the update that runs the given logic, wherever earlier removals have moved it.
        /// </summary>
        public static void Remove(Action<int> logic) => Remove(Instance.Updates.FindIndex(update => update.Logic == logic));

        private static void CreateInstance()
        {
            // Nothing is created outside play mode, and a second call keeps the existing instance.
            if (Instance != null || !Application.isPlaying) return;

            Instance = new GameObject("Updater Instance").AddComponent<UpdaterInstance>();
            // Keeping the object across loads lets Persist entries keep running after a scene
            // change.
            UnityEngine.Object.DontDestroyOnLoad(Instance.gameObject);
        }
    }
}
