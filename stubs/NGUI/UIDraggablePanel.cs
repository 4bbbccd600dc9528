// Stand-in for the NGUI widget library: UIDraggablePanel, a clipped panel whose contents the player
// drags. No dragging happens here; it remembers its resting position so ResetPosition can return
// to it.
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	private Vector3 mStartPosition;

	void Awake()
	{
		mStartPosition = transform.localPosition;
	}

	/// <summary>
	/// Stops any spring in progress and scrolls back to where the panel started.
	/// </summary>
	public void ResetPosition()
	{
		SpringPanel sp = GetComponent<SpringPanel>();

		if (sp != null)
		{
			sp.enabled = false;
		}

		transform.localPosition = mStartPosition;
	}
}
