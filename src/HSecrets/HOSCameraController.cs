using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Scrolling and zooming camera of the hidden-object scene and the map. While user input is on,
    /// a held pointer drags the view and the scroll wheel zooms in (never out past the start
    /// size). A target position is followed smoothly, or jumped to at once. The view is kept
    /// inside the bounds widget, or inside the start view when no bounds widget is set.
    /// </summary>
    public class HOSCameraController : MonoBehaviour
    {
        /// <summary>
        /// Fraction of the way to the target covered per second while following it.
        /// </summary>
        [SerializeField]
        private float m_followSpeed = 5.0f;

        /// <summary>
        /// Closest zoom, as a fraction of the start view's size. 0.5 shows half the height.
        /// </summary>
        [SerializeField]
        private float m_minimumZoomFraction = 0.5f;

        [SerializeField]
        private float m_zoomSpeed = 1.0f;

        private Camera m_camera;
        private UIWidget m_boundsWidget;
        private bool m_isUserInputEnabled = false;

        private Vector3 m_startPosition;
        private float m_startOrthographicSize;

        private bool m_hasTarget = false;
        private Vector3 m_targetPosition;

        private bool m_isDragging = false;
        private Vector3 m_lastPointerPosition;

        private void Awake()
        {
            m_camera = GetComponent<Camera>();
            m_startPosition = transform.position;
            if(m_camera != null)
            {
                m_startOrthographicSize = m_camera.orthographicSize;
            }
        }

        private void Update()
        {
            if(m_isUserInputEnabled)
            {
                UpdateUserInput();
            }

            if(m_hasTarget)
            {
                transform.position = Vector3.Lerp(transform.position, m_targetPosition, Mathf.Clamp01(Time.deltaTime * m_followSpeed));
                if((transform.position - m_targetPosition).sqrMagnitude < 0.0001f)
                {
                    transform.position = m_targetPosition;
                    m_hasTarget = false;
                }
            }
        }

        /// <summary>
        /// The camera keeps its own depth; only x and y are taken from the position. The target is
        /// kept inside the bounds.
        /// </summary>
        public void SetTargetPosition(Vector3 position, bool isInstant)
        {
            position.z = transform.position.z;
            m_targetPosition = ClampToBounds(position);

            if(isInstant)
            {
                transform.position = m_targetPosition;
                m_hasTarget = false;
            }
            else
            {
                m_hasTarget = true;
            }
        }

        public void SetBoundsWidget(UIWidget boundsWidget)
        {
            m_boundsWidget = boundsWidget;
            transform.position = ClampToBounds(transform.position);
            if(m_hasTarget)
            {
                m_targetPosition = ClampToBounds(m_targetPosition);
            }
        }

        public void EnableUserInput()
        {
            m_isUserInputEnabled = true;
        }

        public void DisableUserInput()
        {
            m_isUserInputEnabled = false;
            m_isDragging = false;
        }

        /// <summary>
        /// Back to the start view: start position, start zoom, nothing followed.
        /// </summary>
        public void ResetZoomingAndScrolling()
        {
            m_hasTarget = false;
            m_isDragging = false;
            transform.position = m_startPosition;
            if(m_camera != null)
            {
                m_camera.orthographicSize = m_startOrthographicSize;
            }
        }

        private void UpdateUserInput()
        {
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if(scroll != 0f && m_camera != null && m_camera.orthographic)
            {
                float size = m_camera.orthographicSize * (1f - scroll * m_zoomSpeed);
                m_camera.orthographicSize = Mathf.Clamp(size, m_startOrthographicSize * m_minimumZoomFraction, m_startOrthographicSize);
                transform.position = ClampToBounds(transform.position);
            }

            if(Input.GetMouseButton(0))
            {
                Vector3 pointerPosition = Input.mousePosition;
                if(m_isDragging && m_camera != null)
                {
                    // The world point under the pointer stays under it while dragging.
                    Vector3 delta = m_camera.ScreenToWorldPoint(m_lastPointerPosition) - m_camera.ScreenToWorldPoint(pointerPosition);
                    delta.z = 0f;
                    m_hasTarget = false;
                    transform.position = ClampToBounds(transform.position + delta);
                }

                m_isDragging = true;
                m_lastPointerPosition = pointerPosition;
            }
            else
            {
                m_isDragging = false;
            }
        }

        /// <summary>
        /// Keeps the whole view inside the bounds on each axis; a view wider than the bounds is
        /// centred on them.
        /// </summary>
        private Vector3 ClampToBounds(Vector3 position)
        {
            Vector3 boundsMin;
            Vector3 boundsMax;
            if(m_boundsWidget != null)
            {
                Vector3[] corners = m_boundsWidget.worldCorners;
                boundsMin = Vector3.Min(corners[0], corners[2]);
                boundsMax = Vector3.Max(corners[0], corners[2]);
            }
            else
            {
                Vector2 startHalfSize = GetHalfViewSize(m_startOrthographicSize);
                boundsMin = new Vector3(m_startPosition.x - startHalfSize.x, m_startPosition.y - startHalfSize.y, 0f);
                boundsMax = new Vector3(m_startPosition.x + startHalfSize.x, m_startPosition.y + startHalfSize.y, 0f);
            }

            Vector2 halfSize = Vector2.zero;
            if(m_camera != null)
            {
                halfSize = GetHalfViewSize(m_camera.orthographicSize);
            }

            position.x = ClampAxis(position.x, boundsMin.x, boundsMax.x, halfSize.x);
            position.y = ClampAxis(position.y, boundsMin.y, boundsMax.y, halfSize.y);
            return position;
        }

        private Vector2 GetHalfViewSize(float orthographicSize)
        {
            // A perspective camera's view size depends on depth, so only its centre is kept inside.
            if(m_camera == null || !m_camera.orthographic)
            {
                return Vector2.zero;
            }

            return new Vector2(orthographicSize * m_camera.aspect, orthographicSize);
        }

        private static float ClampAxis(float value, float min, float max, float halfSize)
        {
            if(max - min <= halfSize * 2f)
            {
                return (min + max) * 0.5f;
            }

            return Mathf.Clamp(value, min + halfSize, max - halfSize);
        }
    }
}
