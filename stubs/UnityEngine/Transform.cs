// Stand-in for the Unity engine (UnityEngine): Transform, an object's place in the hierarchy and in
// space. Local position/rotation/scale are stored; world values are computed for real through the
// parent chain. Setting the parent keeps the world position, as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		private Transform m_parent;
		private readonly List<Transform> m_children = new List<Transform>();
		private Vector3 m_localPosition = Vector3.zero;
		private Quaternion m_localRotation = Quaternion.identity;
		private Vector3 m_localScale = Vector3.one;

		internal Transform()
		{
		}

		internal Transform Internal_parent
		{
			get { return m_parent; }
		}

		internal List<Transform> Internal_children
		{
			get { return m_children; }
		}

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		/// <summary>
		/// Private in this stub, unlike Unity, where SetParent(parent) and SetParent(parent,
		/// worldPositionStays) are public; here only the parent setter reaches it, always with
		/// worldPositionStays true.
		/// </summary>
		private void SetParent(Transform parent, bool worldPositionStays)
		{
			if (ReferenceEquals(parent, null) || parent.Internal_destroyed)
			{
				parent = null;
			}
			if (parent == m_parent)
			{
				return;
			}
			if (parent != null && parent.IsChildOf(this))
			{
				Debug.LogError("Can't set the parent of " + name + " to one of its own children.");
				return;
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;

			Internal_SetParentRaw(parent);

			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				if (parent == null)
				{
					m_localScale = worldScale;
				}
				else
				{
					Vector3 parentScale = parent.lossyScale;
					m_localScale = new Vector3(
						parentScale.x != 0f ? worldScale.x / parentScale.x : worldScale.x,
						parentScale.y != 0f ? worldScale.y / parentScale.y : worldScale.y,
						parentScale.z != 0f ? worldScale.z / parentScale.z : worldScale.z);
				}
			}

			bool isActive = gameObject.activeInHierarchy;
			if (wasActive != isActive)
			{
				if (isActive)
				{
					EngineRuntime.ActivateHierarchy(gameObject);
				}
				else
				{
					EngineRuntime.DeactivateHierarchy(gameObject);
				}
			}
		}

		/// <summary>
		/// Moves the transform under another one without touching local values or calling anything.
		/// </summary>
		internal void Internal_SetParentRaw(Transform parent)
		{
			if (m_parent != null)
			{
				m_parent.m_children.Remove(this);
			}
			m_parent = parent;
			if (parent != null)
			{
				parent.m_children.Add(this);
			}
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_parent != null)
				{
					t = t.m_parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_children.Count)
			{
				throw new UnityException("Transform child out of bounds");
			}
			return m_children[index];
		}

		/// <summary>
		/// The child with this name (inactive ones too), or the descendant at a path "a/b/c".
		/// </summary>
		public Transform Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in current.m_children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		/// <summary>
		/// Enumerates a copy of the children taken at this call, so reparenting during the loop
		/// does not change what is visited, unlike Unity, whose enumerator reads the children by
		/// index as it goes.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return m_children.ToArray().GetEnumerator();
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; t != null; t = t.m_parent)
			{
				if (t == parent)
				{
					return true;
				}
			}
			return false;
		}

		public Vector3 localPosition
		{
			get { return m_localPosition; }
			set { m_localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return m_localRotation; }
			set { m_localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_localScale; }
			set { m_localScale = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_localRotation.eulerAngles; }
			set { m_localRotation = Quaternion.Euler(value); }
		}

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.localToWorldMatrix.MultiplyPoint3x4(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		/// <summary>
		/// The world scale as the product of the local scales up the chain (rotation skew is
		/// ignored, as in the engine's lossy value).
		/// </summary>
		private Vector3 lossyScale
		{
			// Private in this stub, unlike Unity, where lossyScale is a public read-only property.
			get
			{
				if (m_parent == null)
				{
					return m_localScale;
				}
				Vector3 parentScale = m_parent.lossyScale;
				return new Vector3(parentScale.x * m_localScale.x, parentScale.y * m_localScale.y, parentScale.z * m_localScale.z);
			}
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			return localToWorldMatrix.MultiplyPoint3x4(position);
		}
	}

	public class UnityException : Exception
	{
		public UnityException(string message) : base(message)
		{
		}
	}
}
