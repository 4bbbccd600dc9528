/*
 * Moves a tutorial arrow and spins its child node about local z to point up, down, left or right.
 */
using UnityEngine;

namespace HSecrets
{
	public class HOSTutorialArrowPopup : MonoBehaviour
	{
		public void SetPosition(Vector3 position)
		{
			transform.position = position;
		}

		public void SetRotationUp()
		{
			SetRotation(0f);
		}

		public void SetRotationDown()
		{
			SetRotation(180f);
		}

		public void SetRotationLeft()
		{
			SetRotation(90f);
		}

		public void SetRotationRight()
		{
			SetRotation(270f);
		}

		private void SetRotation(float rotation)
		{
			// Vector3 is a struct, so the angles are copied, edited and reassigned as a whole,
			// which leaves x and y unchanged.
			Vector3 le = m_rotationNode.transform.localEulerAngles;
			le.z = rotation;
			m_rotationNode.transform.localEulerAngles = le;
		}

  		[SerializeField] private GameObject m_rotationNode = null;
	}
}
