#region Namespace Location
namespace ZendeVik.Utilities
#endregion

#region Definition
{
	#region Support
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Collections.Generic;

	using UnityEngine;

	using Debug = UnityEngine.Debug;
	#endregion

	/// <summary>
	/// Named pools of inactive game objects kept under one persistent storage object.
	/// </summary>
	public static class Pool
	{
		/********************************************************************
		*	Handles game object pooling
		*	
		*
		* ~ Modifiables
		*
		* { TraceLevel } -- Changes debug level through SetLogLevel(). Pool activity is only logged at Verbose.
		*
		*
		* ~ Methods
		*
		* { GetFromPool() } -- Gets a game object or component from the pool. If spawnIfNotFound is false and group ID does not exist, it will return default.
		* 
		* { AddToPool() } -- Adds a component's game object to the pool. If the group ID does not exist, it will be created.
		*
		*********************************************************************/

		#region Structees
		private class PoolGroup
		{
			#region Properties
			public string ID { get; private set; }
			#endregion

			private List<GameObject> Objects { get; set; }

			public bool Empty => Objects.Count == 0;

			public PoolGroup(string id)
			{
				ID = id;
				Objects = new List<GameObject>();
			}

			public GameObject GetObject(Vector3 position, Quaternion rotation, Transform parent)
			{
				// Destroyed entries are dropped and the next one is tried; with none left it returns
				// null, callers must handle null, and the caller removes the drained group.
				if (Objects.Count == 0)
				{
					return null;
				}

				GameObject Object = Objects[0];
				if (Object == null)
				{
					Objects.RemoveAt(0);
					return GetObject(position, rotation, parent);
				}

				Objects.RemoveAt(0);

				// Unparents the object and puts it back in the active scene before it is shown, so
				// it does not stay under storage, then places it as a spawned one would be.
				Scene.MoveObjectToActiveScene(Object);
				Object.transform.SetParent(parent);
				Object.transform.SetPositionAndRotation(position, rotation);
				Object.SetActive(true);

				if (TraceLevel == TraceLevel.Verbose)
					Debug.Log($"Got object from pool '{ID}'.");

				return Object;
			}
			public void AddToGroup(GameObject Object)
			{
				Object.SetActive(false);
				Objects.Add(Object);

				if (TraceLevel == TraceLevel.Verbose)
					Debug.Log($"Object added to pool '{ID}'.");
			}

			/// <summary>
			/// After this the group can no longer be used, since Objects is null.
			/// </summary>
			public void Dispose()
			{
				Objects.Clear();
				Objects = null;

				ID = null;
			}
		}
		#endregion

		/// <summary>
		/// Storage is created when the static class first loads; this keeps it alive across scene
		/// loads.
		/// </summary>
		[RuntimeInitializeOnLoadMethod]
		private static void InternalInitialize ()
		{
			if (!(Storage)) return;
			
			UnityEngine.Object.DontDestroyOnLoad(Storage.gameObject);
		}

		public static void SetLogLevel (TraceLevel level)
		{
			TraceLevel = level;
		}

		/// <summary>
		/// Adds the game object of a component to a pool group.
		/// </summary>
		/// <param name="obj">The component whose game object is added.</param>
		/// <param name="ID">The ID of the object.</param>
		public static void AddToPool (this Component obj, string ID)
		{
			// Reparenting moves the object out of the scene hierarchy before listeners are told
			// and before it is deactivated.
			obj.transform.SetParent(Storage);

			foreach (IPoolListner listener in obj.GetComponentsInChildren<IPoolListner>())
				listener.OnObjectPooled();

			PoolGroup Group = GetGroup(ID);
			if (Group != null)
			{
				Group.AddToGroup(obj.gameObject);
				return;
			}

			if (TraceLevel == TraceLevel.Verbose)
				Debug.Log($"Group '{ID}' does not exist, creating one.");

			Group = CreateGroup(ID);
			Group.AddToGroup(obj.gameObject);
		}

		/// <summary>
		/// Adds all children from target transform to object pool.
		/// </summary>
		/// <param name="parent">The parent transform of child(ren) to pool.</param>
		/// <param name="ID">The ID of the object.</param>
		/// <param name="includeParent">Also add the parent to the pool.</param>
		public static void AddAllChildrenToPool(this Transform parent, string ID, bool includeParent = false)
		{
			if (parent.childCount == 0)
			{
				if (TraceLevel == TraceLevel.Verbose)
					Debug.LogWarning($"Attempt to all children from '{parent.name}' failed, no children.");

				return;
			}

			// The counter goes up and down each pass, so index 0 is read every time while
			// reparenting empties the children; this only stops once none are left.
			for (int i = 0; i < parent.childCount; i++, --i)
				AddToPool(parent.GetChild(i), ID);

			if (includeParent)
				AddToPool(parent, ID);
		}

		/// <summary>
		/// Gets an object or component from a pool group.
		/// </summary>
		/// <typeparam name="T">Must be a game object or component.</typeparam>
		/// <param name="ID">The ID of the object.</param>
		/// <param name="prefabFolder">The folder under Prefabs to spawn from.</param>
		/// <param name="spawnIfNotFound">Spawns the object if the ID is not in the pool.</param>
		/// <returns></returns>
		public static T GetFromPool<T> (string ID, string prefabFolder = "Core", Vector3 position = default, Quaternion rotation = default, Transform parent = null, bool spawnIfNotFound = true)
		{
			T Object = default;

			PoolGroup Group = GetGroup(ID);
			if (Group != null)
			{
				bool Successful = false;

				if (typeof(T) == typeof(GameObject))
				{
					Object = (T)(object)Group.GetObject(position, rotation, parent);
					Successful = true;
				}
				else
				if (typeof(Component).IsAssignableFrom(typeof(T)))
				{
					// A group with no live object left gives back null, and so the default.
					Object = Group.GetObject(position, rotation, parent) is GameObject got ? got.GetComponent<T>() : default;
					Successful = true;
				}
				else
				if (TraceLevel == TraceLevel.Verbose)
					Debug.LogWarning($"Unable to get type '{typeof(T)}' from pool. The pool is only designed for object or component cache.");

				// A drained group is removed so a later call with the same ID spawns instead.
				if (Group.Empty)
					RemoveGroup(ID);

				if (Successful)
					foreach (IPoolListner listener in GetListeners(Object))
						listener.OnObjectUnPooled();
			}
			else
			{
				if (TraceLevel == TraceLevel.Verbose)
					Debug.Log($"'{ID}' does not have a group, spawning instead,");

				if (spawnIfNotFound)
				{
					// Loads from Resources/Prefabs/<prefabFolder>/<ID>; a missing prefab fails at
					// the cast or the Instantiate call.
					GameObject spawned = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(Path.Combine("Prefabs", prefabFolder, ID)), position, rotation, parent);
					Object = typeof(T) == typeof(GameObject) ? (T)(object)spawned : spawned.GetComponent<T>();
				}

				// Runs even when nothing was spawned; with a default Object no listeners are
				// found.
				foreach (IPoolListner listener in GetListeners(Object))
					listener.OnObjectInstantiated();
			}

			return Object;
		}

		private static IPoolListner[] GetListeners(object Object)
		{
			switch (Object)
			{
				// The when clauses use Unity's equality, so destroyed objects count as null and
				// yield no listeners.
				case GameObject gameObject when gameObject != null:
					return gameObject.GetComponentsInChildren<IPoolListner>();

				case Component component when component != null:
					return component.GetComponentsInChildren<IPoolListner>();

				default:
					return new IPoolListner[0];
			}
		}

		private static PoolGroup CreateGroup(string ID)
		{
			PoolGroup Group = new PoolGroup(ID);
			Groups.Add(Group);

			if (TraceLevel == TraceLevel.Verbose)
				Debug.Log($"Group created '{ID}'.");

			return Group;
		}

		private static void RemoveGroup(string ID)
		{
			PoolGroup Group = GetGroup(ID);
			if (Group != null)
			{
				Groups.Remove(Group);
				Group.Dispose();

				if (TraceLevel == TraceLevel.Verbose)
					Debug.Log($"Group '{ID}' removed.");
			}
			else
			if (TraceLevel == TraceLevel.Verbose)
				Debug.LogWarning($"Tried to remove group '{ID}' but it doesn't exist.");
		}

		private static PoolGroup GetGroup(string ID)
		{
			// The null-conditional makes a null Groups list behave as empty; IDs are matched
			// ordinally, so case matters.
			for (int i = 0; i < Groups?.Count; i++)
				if (string.CompareOrdinal(ID, Groups[i].ID) == 0)
					return Groups[i];

			return null;
		}

		private static TraceLevel TraceLevel { get; set; } = TraceLevel.Off;

		private static List<PoolGroup> Groups { get; set; } = new List<PoolGroup>();

		private static Transform Storage { get; set; } = new GameObject("Pool Storage").transform;
	}
}
#endregion
