// Stand-in for the Unity engine (UnityEngine): the engine's bookkeeping behind the object model:
// the live objects, the life-cycle messages (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy ...) found by reflection on the component's class and its base classes (private ones
// too) and called as the engine calls them, delayed destruction, and level loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class EngineRuntime
	{
		private sealed class PendingDestroy
		{
			public Object Target;
			public double Time;
		}

		private sealed class PendingLoad
		{
			public string Name;
			public int Index;
			public bool Additive;
			public AsyncOperation Operation;
		}

		private sealed class SceneEntry
		{
			public string Name;
			public Action Build;
		}

		private static readonly object s_objectsLock = new object();
		private static readonly LinkedList<Object> s_objects = new LinkedList<Object>();
		private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
		private static readonly List<Component> s_components = new List<Component>();
		private static readonly List<PendingDestroy> s_pendingDestroys = new List<PendingDestroy>();
		private static readonly List<PendingLoad> s_asyncLoads = new List<PendingLoad>();
		private static readonly List<PendingLoad> s_syncLoads = new List<PendingLoad>();
		private static readonly List<SceneEntry> s_scenes = new List<SceneEntry>();
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_methodCache = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		// Above zero while a frame, a scene build or a level load runs; level loads asked for then
		// wait until it ends.
		private static int s_busy;
		private static bool s_quitHandled;

		// ---- registry ----

		internal static void Register(Object obj)
		{
			lock (s_objectsLock)
			{
				obj.Internal_registryNode = s_objects.AddLast(obj);
			}
		}

		private static void Unregister(Object obj)
		{
			lock (s_objectsLock)
			{
				if (obj.Internal_registryNode != null)
				{
					s_objects.Remove(obj.Internal_registryNode);
					obj.Internal_registryNode = null;
				}
			}
		}

		internal static List<Object> SnapshotObjects()
		{
			lock (s_objectsLock)
			{
				return new List<Object>(s_objects);
			}
		}

		internal static void RegisterGameObject(GameObject go)
		{
			s_gameObjects.Add(go);
		}

		internal static void RegisterComponent(Component component)
		{
			s_components.Add(component);
			if (SceneBuild.IsBuilding)
			{
				component.Internal_deferred = true;
				SceneBuild.Track(component);
			}
		}

		internal static List<GameObject> SnapshotGameObjects()
		{
			return s_gameObjects.FindAll(go => !go.Internal_destroyed);
		}

		internal static List<GameObject> SnapshotRoots()
		{
			return s_gameObjects.FindAll(go => !go.Internal_destroyed && go.transform.Internal_parent == null);
		}

		/// <summary>The object and all its descendants, parents before children.</summary>
		internal static void CollectHierarchy(GameObject go, List<GameObject> result)
		{
			result.Add(go);
			foreach (Transform child in go.transform.Internal_children)
			{
				CollectHierarchy(child.gameObject, result);
			}
		}

		// ---- messages ----

		/// <summary>
		/// The instance methods of that name on the class and its base classes (private methods
		/// too), most derived first, down to the engine's own classes.
		/// </summary>
		private static MethodInfo[] FindMethods(Type type, string name)
		{
			lock (s_methodCache)
			{
				Dictionary<string, MethodInfo[]> byName;
				if (!s_methodCache.TryGetValue(type, out byName))
				{
					byName = new Dictionary<string, MethodInfo[]>();
					s_methodCache[type] = byName;
				}
				MethodInfo[] found;
				if (byName.TryGetValue(name, out found))
				{
					return found;
				}
				List<MethodInfo> declared = new List<MethodInfo>();
				for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				{
					foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (method.Name == name && !method.IsGenericMethodDefinition)
						{
							declared.Add(method);
						}
					}
				}
				found = declared.ToArray();
				byName[name] = found;
				return found;
			}
		}

		private static MethodInfo FindMessage(Type type, string name, Type argumentType)
		{
			foreach (MethodInfo method in FindMethods(type, name))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (argumentType == null && parameters.Length == 0)
				{
					return method;
				}
				if (argumentType != null && parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(argumentType))
				{
					return method;
				}
			}
			return null;
		}

		/// <summary>
		/// The method to call for SendMessage/StartCoroutine by name: one taking the value
		/// when a value is given and it fits, else one taking nothing.
		/// </summary>
		internal static MethodInfo FindCallable(Type type, string name, object value, bool hasValue)
		{
			MethodInfo noArgument = null;
			foreach (MethodInfo method in FindMethods(type, name))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == 0)
				{
					if (noArgument == null)
					{
						noArgument = method;
					}
				}
				else if (hasValue && parameters.Length == 1 && Accepts(parameters[0].ParameterType, value))
				{
					return method;
				}
			}
			return noArgument;
		}

		private static bool Accepts(Type parameterType, object value)
		{
			if (value == null)
			{
				return !parameterType.IsValueType || Nullable.GetUnderlyingType(parameterType) != null;
			}
			return parameterType.IsInstanceOfType(value);
		}

		/// <summary>
		/// Calls the method; an exception it throws is logged, as the engine does, and the caller
		/// goes on.
		/// </summary>
		internal static object InvokeMethod(Object target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>Calls a message that takes no argument, if the object's class has one.</summary>
		internal static object CallMessage(Object target, string name)
		{
			MethodInfo method = FindMessage(target.GetType(), name, null);
			if (method == null)
			{
				return null;
			}
			return InvokeMethod(target, method, null);
		}

		private static void CallMessage(Object target, string name, object argument)
		{
			MethodInfo method = FindMessage(target.GetType(), name, argument.GetType());
			if (method != null)
			{
				InvokeMethod(target, method, new object[] { argument });
			}
		}

		/// <summary>SendMessage's delivery to one component; a returned IEnumerator runs as a coroutine.</summary>
		internal static bool DeliverMessage(Component component, string methodName, object value, bool hasValue)
		{
			MethodInfo method = FindCallable(component.GetType(), methodName, value, hasValue);
			if (method == null)
			{
				return false;
			}
			object[] args = method.GetParameters().Length == 1 ? new object[] { value } : null;
			object result = InvokeMethod(component, method, args);
			IEnumerator routine = result as IEnumerator;
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (routine != null && behaviour != null && !behaviour.Internal_destroyed && behaviour.gameObject.activeInHierarchy)
			{
				CoroutineScheduler.Start(behaviour, routine, methodName);
			}
			return true;
		}

		private static bool IsEnabled(Component component)
		{
			Behaviour behaviour = component as Behaviour;
			return behaviour == null || behaviour.enabled;
		}

		// ---- life cycle ----

		/// <summary>
		/// Awake (first time), then OnEnable when the component is enabled and its object active.
		/// </summary>
		internal static void Activate(Component component)
		{
			if (component.Internal_destroyed || component.Internal_deferred)
			{
				return;
			}
			if (!component.Internal_awoken)
			{
				component.Internal_awoken = true;
				CallMessage(component, "Awake");
			}
			if (component.Internal_destroyed || !component.gameObject.activeInHierarchy)
			{
				return;
			}
			if (IsEnabled(component) && !component.Internal_onEnableCalled)
			{
				component.Internal_onEnableCalled = true;
				CallMessage(component, "OnEnable");
			}
		}

		internal static void Deactivate(Component component)
		{
			if (component.Internal_onEnableCalled)
			{
				component.Internal_onEnableCalled = false;
				CallMessage(component, "OnDisable");
			}
		}

		internal static void ActivateHierarchy(GameObject go)
		{
			if (go.Internal_destroyed || !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component component in go.Internal_components.ToArray())
			{
				if (!go.activeInHierarchy)
				{
					return;
				}
				if (!(component is Transform))
				{
					Activate(component);
				}
			}
			foreach (Transform child in go.transform.Internal_children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					ActivateHierarchy(child.gameObject);
				}
			}
		}

		/// <summary>
		/// OnDisable on the enabled components of the object and its active descendants; their
		/// coroutines stop.
		/// </summary>
		internal static void DeactivateHierarchy(GameObject go)
		{
			foreach (Component component in go.Internal_components.ToArray())
			{
				if (component is Transform || component.Internal_destroyed)
				{
					continue;
				}
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null)
				{
					CoroutineScheduler.StopAll(behaviour);
				}
				Deactivate(component);
			}
			foreach (Transform child in go.transform.Internal_children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					DeactivateHierarchy(child.gameObject);
				}
			}
		}

		internal static void AwakeScriptableObject(ScriptableObject asset)
		{
			if (asset.Internal_awoken || asset.Internal_destroyed)
			{
				return;
			}
			asset.Internal_awoken = true;
			CallMessage(asset, "Awake");
			if (!asset.Internal_destroyed)
			{
				CallMessage(asset, "OnEnable");
			}
		}

		/// <summary>
		/// Start (plain, or an IEnumerator run as a coroutine) for every component that is awake,
		/// enabled and active and has not started yet; repeated for components that those Starts
		/// create.
		/// </summary>
		internal static void StartPhase()
		{
			for (int pass = 0; pass < 100; pass++)
			{
				bool startedAny = false;
				int count = s_components.Count;
				for (int i = 0; i < count; i++)
				{
					Component component = s_components[i];
					if (component.Internal_started || !component.Internal_onEnableCalled || component.Internal_destroyed)
					{
						continue;
					}
					component.Internal_started = true;
					startedAny = true;
					object result = CallMessage(component, "Start");
					IEnumerator routine = result as IEnumerator;
					MonoBehaviour behaviour = component as MonoBehaviour;
					if (routine != null && behaviour != null && !behaviour.Internal_destroyed && behaviour.gameObject.activeInHierarchy)
					{
						CoroutineScheduler.Start(behaviour, routine, "Start");
					}
				}
				if (!startedAny)
				{
					return;
				}
			}
		}

		/// <summary>
		/// Update or LateUpdate on every started component that is enabled and active. Components
		/// added during the step wait for the next frame.
		/// </summary>
		internal static void UpdatePhase(string message)
		{
			int count = s_components.Count;
			for (int i = 0; i < count; i++)
			{
				Component component = s_components[i];
				if (!component.Internal_started || !component.Internal_onEnableCalled || component.Internal_destroyed)
				{
					continue;
				}
				CallMessage(component, message);
			}
		}

		/// <summary>Sends a message to every awake component on an active object.</summary>
		internal static void SendToAll(string message)
		{
			int count = s_components.Count;
			for (int i = 0; i < count; i++)
			{
				Component component = s_components[i];
				if (component.Internal_destroyed || !component.Internal_awoken || !component.gameObject.activeInHierarchy)
				{
					continue;
				}
				CallMessage(component, message);
			}
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object obj, float t)
		{
			if (ReferenceEquals(obj, null) || obj.Internal_destroyed)
			{
				return;
			}
			s_pendingDestroys.Add(new PendingDestroy { Target = obj, Time = t > 0f ? Time.Internal_timeDouble + t : double.MinValue });
		}

		/// <summary>Carries out the Destroy calls that are due (end of frame).</summary>
		internal static void ProcessDestroys()
		{
			if (s_pendingDestroys.Count == 0)
			{
				return;
			}
			double now = Time.Internal_timeDouble;
			List<PendingDestroy> due = s_pendingDestroys.FindAll(p => p.Time <= now);
			s_pendingDestroys.RemoveAll(p => p.Time <= now);
			foreach (PendingDestroy pending in due)
			{
				DestroyNow(pending.Target);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.Internal_destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			if (go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component component = obj as Component;
			if (component != null)
			{
				if (component is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				DestroyComponent(component);
				return;
			}
			ScriptableObject asset = obj as ScriptableObject;
			if (asset != null && asset.Internal_awoken)
			{
				CallMessage(asset, "OnDisable");
				CallMessage(asset, "OnDestroy");
			}
			obj.Internal_destroyed = true;
			Unregister(obj);
		}

		/// <summary>
		/// OnDisable on the enabled components of the hierarchy, then OnDestroy on those that were
		/// awake; then every object of the hierarchy is gone.
		/// </summary>
		private static void DestroyGameObject(GameObject go)
		{
			List<GameObject> hierarchy = new List<GameObject>();
			CollectHierarchy(go, hierarchy);
			foreach (GameObject member in hierarchy)
			{
				foreach (Component component in member.Internal_components.ToArray())
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if (behaviour != null)
					{
						CoroutineScheduler.StopAll(behaviour);
					}
					if (!component.Internal_destroyed)
					{
						Deactivate(component);
					}
				}
			}
			foreach (GameObject member in hierarchy)
			{
				foreach (Component component in member.Internal_components.ToArray())
				{
					if (!component.Internal_destroyed && component.Internal_awoken)
					{
						component.Internal_awoken = false;
						CallMessage(component, "OnDestroy");
					}
				}
			}
			if (go.Internal_destroyed)
			{
				return;
			}
			go.transform.Internal_SetParentRaw(null);
			foreach (GameObject member in hierarchy)
			{
				foreach (Component component in member.Internal_components)
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if (behaviour != null)
					{
						CoroutineScheduler.StopAll(behaviour);
					}
					component.Internal_destroyed = true;
					Unregister(component);
				}
				member.Internal_destroyed = true;
				Unregister(member);
			}
		}

		private static void DestroyComponent(Component component)
		{
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				CoroutineScheduler.StopAll(behaviour);
			}
			Deactivate(component);
			if (component.Internal_awoken && !component.Internal_destroyed)
			{
				component.Internal_awoken = false;
				CallMessage(component, "OnDestroy");
			}
			if (component.Internal_destroyed)
			{
				return;
			}
			if (behaviour != null)
			{
				CoroutineScheduler.StopAll(behaviour);
			}
			if (component.gameObject != null)
			{
				component.gameObject.Internal_components.Remove(component);
			}
			component.Internal_destroyed = true;
			Unregister(component);
		}

		/// <summary>Drops destroyed objects from the frame lists.</summary>
		internal static void Compact()
		{
			s_components.RemoveAll(c => c.Internal_destroyed);
			s_gameObjects.RemoveAll(go => go.Internal_destroyed);
		}

		// ---- scenes ----

		internal static bool IsBusy
		{
			get { return s_busy > 0; }
		}

		internal static void EnterBusy()
		{
			s_busy++;
		}

		internal static void LeaveBusy()
		{
			s_busy--;
		}

		internal static void RegisterScene(string name, Action build)
		{
			foreach (SceneEntry entry in s_scenes)
			{
				if (entry.Name == name)
				{
					entry.Build = build;
					return;
				}
			}
			s_scenes.Add(new SceneEntry { Name = name, Build = build });
		}

		internal static int SceneIndex(string name)
		{
			for (int i = 0; i < s_scenes.Count; i++)
			{
				if (s_scenes[i].Name == name)
				{
					return i;
				}
			}
			return -1;
		}

		private static bool ResolveScene(PendingLoad load)
		{
			load.Index = SceneIndex(load.Name);
			if (load.Index < 0)
			{
				Debug.LogError("Level '" + (load.Name ?? "") + "' (" + load.Index + ") couldn't be loaded because it has not been added to the build settings.");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Application.LoadLevel(Additive): at once when nothing else runs, else at the end of the
		/// current frame (after its Destroy calls).
		/// </summary>
		internal static void LoadLevel(string name, bool additive)
		{
			PendingLoad load = new PendingLoad { Name = name, Additive = additive };
			if (!ResolveScene(load))
			{
				return;
			}
			s_syncLoads.Add(load);
			if (!IsBusy)
			{
				RunSyncLoads();
			}
		}

		/// <summary>
		/// Application.LoadLevel(Additive)Async: the load happens at the start of the next frame;
		/// the operation is done from then on. Null for a level that is not registered.
		/// </summary>
		internal static AsyncOperation LoadLevelAsync(string name, bool additive)
		{
			PendingLoad load = new PendingLoad { Name = name, Additive = additive, Operation = new AsyncOperation() };
			if (!ResolveScene(load))
			{
				return null;
			}
			s_asyncLoads.Add(load);
			return load.Operation;
		}

		internal static void RunSyncLoads()
		{
			EnterBusy();
			try
			{
				for (int guard = 0; guard < 100 && s_syncLoads.Count > 0; guard++)
				{
					PendingLoad load = s_syncLoads[0];
					s_syncLoads.RemoveAt(0);
					PerformLoad(load);
				}
			}
			finally
			{
				LeaveBusy();
			}
			if (!IsBusy)
			{
				HandleQuit();
			}
		}

		/// <summary>The asynchronous loads asked for before this frame (start of frame).</summary>
		internal static void RunAsyncLoads()
		{
			int count = s_asyncLoads.Count;
			for (int i = 0; i < count && s_asyncLoads.Count > 0; i++)
			{
				PendingLoad load = s_asyncLoads[0];
				if (!load.Operation.allowSceneActivation)
				{
					return;
				}
				s_asyncLoads.RemoveAt(0);
				PerformLoad(load);
				load.Operation.Internal_SetDone();
			}
		}

		/// <summary>
		/// A non-additive load destroys every root object not kept by DontDestroyOnLoad and names
		/// the new level; then the level's builder runs as a scene build; then the kept objects
		/// get OnLevelWasLoaded.
		/// </summary>
		private static void PerformLoad(PendingLoad load)
		{
			SceneEntry scene = s_scenes[load.Index];
			List<GameObject> kept = new List<GameObject>();
			if (!load.Additive)
			{
				foreach (GameObject root in SnapshotRoots())
				{
					if (root.Internal_dontDestroyOnLoad)
					{
						kept.Add(root);
					}
					else
					{
						DestroyNow(root);
					}
				}
				Application.Internal_SetLoadedLevel(scene.Name);
			}
			SceneBuild.Run(scene.Build);
			if (!load.Additive)
			{
				foreach (GameObject root in kept)
				{
					if (root.Internal_destroyed)
					{
						continue;
					}
					List<GameObject> hierarchy = new List<GameObject>();
					CollectHierarchy(root, hierarchy);
					foreach (GameObject member in hierarchy)
					{
						foreach (Component component in member.Internal_components.ToArray())
						{
							if (!component.Internal_destroyed && component.Internal_awoken && member.activeInHierarchy)
							{
								CallMessage(component, "OnLevelWasLoaded", load.Index);
							}
						}
					}
				}
			}
		}

		// ---- application ----

		/// <summary>After Application.Quit: OnApplicationQuit to every component, then the player prefs are saved.</summary>
		internal static void HandleQuit()
		{
			if (!Engine.QuitRequested || s_quitHandled)
			{
				return;
			}
			s_quitHandled = true;
			SendToAll("OnApplicationQuit");
			PlayerPrefs.Save();
		}

		/// <summary>Destroys every object and forgets every engine state (Engine.Reset).</summary>
		internal static void Reset()
		{
			EnterBusy();
			try
			{
				foreach (GameObject root in SnapshotRoots())
				{
					DestroyNow(root);
				}
				foreach (Object obj in SnapshotObjects())
				{
					DestroyNow(obj);
				}
			}
			finally
			{
				LeaveBusy();
			}
			lock (s_objectsLock)
			{
				s_objects.Clear();
			}
			s_gameObjects.Clear();
			s_components.Clear();
			s_pendingDestroys.Clear();
			s_asyncLoads.Clear();
			s_syncLoads.Clear();
			s_scenes.Clear();
			s_quitHandled = false;
			s_busy = 0;
			CoroutineScheduler.Clear();
			SceneBuild.Clear();
			Object.Internal_ResetInstanceIds();
		}
	}
}
