// Stand-in for the Unity engine (UnityEngine): GameObject (components, active state, messages by
// method name, Find) and SendMessageOptions. Activation and deactivation call Awake/OnEnable and
// OnDisable on the components whose activeInHierarchy changes, as the engine does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		private readonly List<Component> m_components = new List<Component>();
		private readonly Transform m_transform;
		private bool m_activeSelf = true;
		private int m_layer;
		private string m_tag = "Untagged";

		internal bool Internal_dontDestroyOnLoad;
		internal bool Internal_isPrefab;

		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.Internal_Attach(this);
			m_components.Add(m_transform);
			EngineRuntime.RegisterGameObject(this);
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public int layer
		{
			get { return m_layer; }
			// Any value is stored as the layer in this stub; Unity accepts only layers 0 to 31 and
			// logs an error for any other value.
			set { m_layer = value; }
		}

		public string tag
		{
			get { return m_tag; }
			// Any string is stored as the tag in this stub; Unity logs an error and leaves the tag
			// unchanged when the tag is not defined in its tag list.
			set { m_tag = value; }
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_activeSelf)
				{
					return false;
				}
				Transform parent = m_transform.Internal_parent;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		/// <summary>
		/// Objects that become active in the hierarchy get Awake (first time) and OnEnable; objects
		/// that stop being active get OnDisable and lose their coroutines.
		/// </summary>
		public void SetActive(bool value)
		{
			// A destroyed object just returns here in this stub; in Unity, calling SetActive on a
			// destroyed GameObject throws a MissingReferenceException.
			if (m_activeSelf == value || Internal_destroyed)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_activeSelf = value;
			bool isActive = activeInHierarchy;
			if (wasActive == isActive)
			{
				return;
			}
			if (isActive)
			{
				EngineRuntime.ActivateHierarchy(this);
			}
			else
			{
				EngineRuntime.DeactivateHierarchy(this);
			}
		}

		internal void Internal_SetActiveRaw(bool value)
		{
			m_activeSelf = value;
		}

		internal List<Component> Internal_components
		{
			get { return m_components; }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>
		/// Adds a new component; Awake then OnEnable run at once when the object is active in the
		/// hierarchy (during a scene build they run when the build ends).
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			Component component = Internal_AddComponentNoActivate(componentType);
			if (component != null && !component.Internal_deferred && activeInHierarchy)
			{
				EngineRuntime.Activate(component);
			}
			return component;
		}

		internal Component Internal_AddComponentNoActivate(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent asking for invalid type " + (componentType == null ? "null" : componentType.FullName));
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				Debug.LogError("Can't add component 'Transform' to " + name + " because such a component is already added to the game object!");
				return null;
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component.Internal_Attach(this);
			m_components.Add(component);
			EngineRuntime.RegisterComponent(component);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in m_components)
			{
				if (!component.Internal_destroyed && component is T)
				{
					return (T)(object)component;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in m_components)
			{
				if (!component.Internal_destroyed && type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			CollectComponents(result);
			return result.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return default(T);
			}
			T found = GetComponent<T>();
			if (found != null)
			{
				return found;
			}
			foreach (Transform child in m_transform.Internal_children)
			{
				found = child.gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			CollectInChildren(result, includeInactive);
			return result.ToArray();
		}

		private void CollectComponents<T>(List<T> result)
		{
			foreach (Component component in m_components)
			{
				if (!component.Internal_destroyed && component is T)
				{
					result.Add((T)(object)component);
				}
			}
		}

		private void CollectInChildren<T>(List<T> result, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return;
			}
			CollectComponents(result);
			foreach (Transform child in m_transform.Internal_children)
			{
				child.gameObject.CollectInChildren(result, includeInactive);
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, false, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			SendMessage(methodName, value, true, options);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, false, options);
		}

		private void SendMessage(string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = DeliverHere(methodName, value, hasValue);
			ReportUnreceived(methodName, received, options);
		}

		private void BroadcastMessage(string methodName, object value, bool hasValue, SendMessageOptions options)
		{
			bool received = false;
			List<GameObject> targets = new List<GameObject>();
			EngineRuntime.CollectHierarchy(this, targets);
			foreach (GameObject target in targets)
			{
				received |= target.DeliverHere(methodName, value, hasValue);
			}
			ReportUnreceived(methodName, received, options);
		}

		/// <summary>
		/// Calls the method on every component of this object that has it; inactive objects get
		/// no messages.
		/// </summary>
		private bool DeliverHere(string methodName, object value, bool hasValue)
		{
			if (Internal_destroyed || !activeInHierarchy)
			{
				return false;
			}
			bool received = false;
			foreach (Component component in m_components.ToArray())
			{
				if (component.Internal_destroyed)
				{
					continue;
				}
				received |= EngineRuntime.DeliverMessage(component, methodName, value, hasValue);
			}
			return received;
		}

		private static void ReportUnreceived(string methodName, bool received, SendMessageOptions options)
		{
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		/// <summary>
		/// The first active object with this name, or, for a path "a/b/c", the object at that path
		/// from an active root.
		/// </summary>
		public static GameObject Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			if (name.IndexOf('/') >= 0)
			{
				string path = name.TrimStart('/');
				int slash = path.IndexOf('/');
				string rootName = slash < 0 ? path : path.Substring(0, slash);
				foreach (GameObject root in EngineRuntime.SnapshotRoots())
				{
					if (root.name != rootName || !root.activeInHierarchy)
					{
						continue;
					}
					if (slash < 0)
					{
						return root;
					}
					Transform found = root.transform.Find(path.Substring(slash + 1));
					if (found != null && found.gameObject.activeInHierarchy)
					{
						return found.gameObject;
					}
				}
				return null;
			}
			foreach (GameObject go in EngineRuntime.SnapshotGameObjects())
			{
				if (!go.Internal_destroyed && go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}
	}
}
