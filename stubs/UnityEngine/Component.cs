// Stand-in for the Unity engine (UnityEngine): Component (a part of a GameObject, forwarding the
// GameObject's lookups and messages) and Behaviour (a component that can be enabled; toggling
// calls OnEnable/OnDisable as the engine does).
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		private GameObject m_gameObject;

		// Life-cycle state kept by the engine stand-in (EngineRuntime).
		internal bool Internal_awoken;
		internal bool Internal_onEnableCalled;
		internal bool Internal_started;
		internal bool Internal_deferred;

		internal void Internal_Attach(GameObject owner)
		{
			m_gameObject = owner;
		}

		internal override string Internal_GetName()
		{
			return m_gameObject != null ? m_gameObject.name : base.Internal_GetName();
		}

		internal override void Internal_SetName(string value)
		{
			if (m_gameObject != null)
			{
				m_gameObject.name = value;
			}
			else
			{
				base.Internal_SetName(value);
			}
		}

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject != null ? m_gameObject.transform : null; }
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			m_gameObject.BroadcastMessage(methodName, options);
		}
	}

	public class Behaviour : Component
	{
		private bool m_enabled = true;

		/// <summary>
		/// Turning a behaviour off calls OnDisable (when OnEnable had run); turning it on calls
		/// OnEnable when its object is active and awake. Coroutines keep running either way.
		/// </summary>
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				if (Internal_destroyed)
				{
					return;
				}
				if (value)
				{
					if (Internal_awoken && !Internal_deferred && gameObject != null && gameObject.activeInHierarchy)
					{
						EngineRuntime.Activate(this);
					}
				}
				else
				{
					EngineRuntime.Deactivate(this);
				}
			}
		}

		internal void Internal_SetEnabledRaw(bool value)
		{
			m_enabled = value;
		}
	}
}
