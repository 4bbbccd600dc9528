// Stand-in for the Unity engine (UnityEngine): scene components for drawing and hit tests
// (Renderer, MeshFilter, Camera, Collider, BoxCollider, ParticleSystem). Nothing is drawn
// and no physics runs; each keeps its state, and the camera's screen/world conversions
// and the collider's bounds are computed for real.

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material m_sharedMaterial;
		private Material m_instanceMaterial;

		/// <summary>
		/// This renderer's own copy of its material, made on first use, as the engine does, so
		/// changes to it touch no other renderer. A renderer without a material (its art is missing
		/// here) gets a default one.
		/// </summary>
		public Material material
		{
			get
			{
				if (m_instanceMaterial == null)
				{
					if (m_sharedMaterial == null)
					{
						m_sharedMaterial = new Material(Shader.Find("Diffuse"));
						m_sharedMaterial.name = "Default-Diffuse";
					}
					m_instanceMaterial = new Material(m_sharedMaterial);
					m_instanceMaterial.name = m_sharedMaterial.name + " (Instance)";
					m_sharedMaterial = m_instanceMaterial;
				}
				return m_instanceMaterial;
			}
			set
			{
				m_sharedMaterial = value;
				m_instanceMaterial = value;
			}
		}
	}

	public class MeshFilter : Component
	{
	}

	/// <summary>
	/// A camera. It draws nothing, but converts between screen pixels and world space for real:
	/// orthographic (orthographicSize is half the view height) or perspective (a vertical angle of
	/// 60 degrees). Screen points have z = distance in front of the camera along its forward
	/// axis; the transform's scale is ignored, as in the engine.
	/// </summary>
	public class Camera : Behaviour
	{
		private float m_aspect = -1f;
		private bool m_orthographic = false;
		private float m_orthographicSize = 5f;
		private float m_fieldOfView = 60f;
		private Rect m_rect = new Rect(0f, 0f, 1f, 1f);

		/// <summary>Width over height of the camera's pixels, unless set.</summary>
		public float aspect
		{
			get
			{
				if (m_aspect > 0f)
				{
					return m_aspect;
				}
				return (pixelHeight > 0f) ? pixelWidth / pixelHeight : 1f;
			}
			set { m_aspect = value; }
		}

		public bool orthographic
		{
			get { return m_orthographic; }
			set { m_orthographic = value; }
		}

		public float orthographicSize
		{
			get { return m_orthographicSize; }
			set { m_orthographicSize = value; }
		}

		private Rect pixelRect
		{
			get { return new Rect(m_rect.x * Screen.width, m_rect.y * Screen.height, m_rect.width * Screen.width, m_rect.height * Screen.height); }
		}

		public float pixelWidth
		{
			get { return m_rect.width * Screen.width; }
		}

		public float pixelHeight
		{
			get { return m_rect.height * Screen.height; }
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight;
			if (m_orthographic)
			{
				halfHeight = m_orthographicSize;
			}
			else
			{
				halfHeight = local.z * Mathf.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
			}
			float halfWidth = halfHeight * aspect;

			Rect pixels = pixelRect;
			float normalisedX = (halfWidth != 0f) ? local.x / halfWidth : 0f;
			float normalisedY = (halfHeight != 0f) ? local.y / halfHeight : 0f;
			return new Vector3(
				pixels.x + (normalisedX + 1f) * 0.5f * pixels.width,
				pixels.y + (normalisedY + 1f) * 0.5f * pixels.height,
				local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect pixels = pixelRect;
			float normalisedX = (pixels.width != 0f) ? (position.x - pixels.x) / pixels.width * 2f - 1f : 0f;
			float normalisedY = (pixels.height != 0f) ? (position.y - pixels.y) / pixels.height * 2f - 1f : 0f;

			float halfHeight;
			if (m_orthographic)
			{
				halfHeight = m_orthographicSize;
			}
			else
			{
				halfHeight = position.z * Mathf.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
			}
			float halfWidth = halfHeight * aspect;

			Vector3 local = new Vector3(normalisedX * halfWidth, normalisedY * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}
	}

	public class Collider : Component
	{
		[SerializeField]
		private bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		public bool isTrigger
		{
			set { }
		}

		/// <summary>The world-space box around the collider; empty while it is disabled.</summary>
		public virtual Bounds bounds
		{
			get { return new Bounds(Vector3.zero, Vector3.zero); }
		}

		/// <summary>The world-space box around a local box moved by the transform.</summary>
		internal static Bounds TransformBounds(Transform transform, Vector3 localCenter, Vector3 localSize)
		{
			Matrix4x4 localToWorld = transform.localToWorldMatrix;
			Vector3 half = localSize * 0.5f;
			Bounds result = new Bounds(localToWorld.MultiplyPoint3x4(localCenter), Vector3.zero);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = new Vector3(
					localCenter.x + (((i & 1) != 0) ? half.x : -half.x),
					localCenter.y + (((i & 2) != 0) ? half.y : -half.y),
					localCenter.z + (((i & 4) != 0) ? half.z : -half.z));
				result.Encapsulate(localToWorld.MultiplyPoint3x4(corner));
			}
			return result;
		}
	}

	public class BoxCollider : Collider
	{
		private Vector3 m_center = Vector3.zero;
		private Vector3 m_size = Vector3.one;

		/// <summary>The box's centre in the object's local space.</summary>
		public Vector3 center
		{
			get { return m_center; }
			set { m_center = value; }
		}

		/// <summary>The box's size in the object's local space.</summary>
		public Vector3 size
		{
			get { return m_size; }
			set { m_size = value; }
		}

		public override Bounds bounds
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy)
				{
					return new Bounds(Vector3.zero, Vector3.zero);
				}
				return TransformBounds(transform, m_center, m_size);
			}
		}
	}

	/// <summary>A particle system that shows nothing.</summary>
	public class ParticleSystem : Component
	{
		public void Play()
		{
		}

		public void Stop()
		{
		}

		public void Clear()
		{
		}
	}
}
