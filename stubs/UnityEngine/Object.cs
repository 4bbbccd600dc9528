// Stand-in for the Unity engine (UnityEngine): Object, the base of every engine object. It keeps a
// name and an instance id, and follows Unity's null rules: a destroyed object compares equal to
// null and converts to false. Destroy and DestroyObject wait for the end of the frame;
// Instantiate copies a GameObject hierarchy (see Cloning.cs).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private static int s_nextInstanceId = 0;

		private int m_instanceId;
		private string m_name = string.Empty;

		// Set once the object is really destroyed (not when Destroy is only scheduled).
		internal bool Internal_destroyed;
		internal LinkedListNode<Object> Internal_registryNode;

		public Object()
		{
			m_instanceId = System.Threading.Interlocked.Increment(ref s_nextInstanceId);
			EngineRuntime.Register(this);
		}

		public string name
		{
			get { return Internal_GetName(); }
			set { Internal_SetName(value); }
		}

		internal virtual string Internal_GetName()
		{
			return m_name;
		}

		internal virtual void Internal_SetName(string value)
		{
			m_name = value;
		}

		public int GetInstanceID()
		{
			return m_instanceId;
		}

		public override int GetHashCode()
		{
			return m_instanceId;
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return CompareBaseObjects(this, (Object)other);
		}

		public override string ToString()
		{
			if (Internal_destroyed)
			{
				return "null";
			}
			return name + " (" + GetType().FullName + ")";
		}

		public static bool operator ==(Object x, Object y)
		{
			return CompareBaseObjects(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !CompareBaseObjects(x, y);
		}

		public static implicit operator bool(Object exists)
		{
			return !CompareBaseObjects(exists, null);
		}

		private static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = ReferenceEquals(lhs, null);
			bool rhsNull = ReferenceEquals(rhs, null);
			if (lhsNull && rhsNull)
			{
				return true;
			}
			if (rhsNull)
			{
				return lhs.Internal_destroyed;
			}
			if (lhsNull)
			{
				return rhs.Internal_destroyed;
			}
			return lhs.m_instanceId == rhs.m_instanceId;
		}

		internal static void Internal_ResetInstanceIds()
		{
			s_nextInstanceId = 0;
		}

		/// <summary>
		/// A field-by-field copy with its own instance id, for Instantiate of assets (textures,
		/// clips ...).
		/// </summary>
		internal Object Internal_CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_instanceId = System.Threading.Interlocked.Increment(ref s_nextInstanceId);
			copy.Internal_destroyed = false;
			copy.Internal_registryNode = null;
			EngineRuntime.Register(copy);
			return copy;
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			EngineRuntime.ScheduleDestroy(obj, t);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloning.Instantiate(original, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloning.Instantiate(original, false, Vector3.zero, Quaternion.identity);
		}

		/// <summary>
		/// Keeps the object's whole hierarchy (from its root) alive through level loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component component = target as Component;
			if (go == null && component != null)
			{
				go = component.gameObject;
			}
			if (go == null)
			{
				return;
			}
			go.transform.root.gameObject.Internal_dontDestroyOnLoad = true;
		}

		/// <summary>
		/// The first live object of the type; components and GameObjects count only when their
		/// GameObject is active in the hierarchy.
		/// </summary>
		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> result = new List<Object>();
			foreach (Object obj in EngineRuntime.SnapshotObjects())
			{
				if (obj.Internal_destroyed || !type.IsInstanceOfType(obj))
				{
					continue;
				}
				GameObject go = obj as GameObject;
				Component component = obj as Component;
				if (component != null)
				{
					go = component.gameObject;
					if (go == null)
					{
						continue;
					}
				}
				if (go != null && !go.activeInHierarchy)
				{
					continue;
				}
				result.Add(obj);
			}
			return result.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] found = FindObjectsOfType(typeof(T));
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++)
			{
				result[i] = (T)found[i];
			}
			return result;
		}
	}
}
