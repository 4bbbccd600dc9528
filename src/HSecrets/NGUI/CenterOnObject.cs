using UnityEngine;

namespace HSecrets.NGUI
{
	/// <summary>
	/// On Start, springs the parent draggable panel so that this object ends up at the panel's
	/// origin; it does nothing if there is no drag-contents link.
	/// </summary>
	public class CenterOnObject : MonoBehaviour
	{
		private void Start()
		{
			// find the panel
			UIDragPanelContents panelContents = gameObject.GetComponent< UIDragPanelContents >();
			if ( panelContents == null )
			{
				return;
			}
			UIDraggablePanel panel = panelContents.draggablePanel;
			if ( panel == null )
			{
				return;
			}

			// calculate the object vector in local space (where this object is in the panel)
			Vector3 localSpaceObjectPosition = panel.transform.worldToLocalMatrix.MultiplyPoint3x4( transform.position );

			// scroll the panel to the object
			SpringPanel.Begin( panel.gameObject, -localSpaceObjectPosition, 8.0f );
		}
	}
}
