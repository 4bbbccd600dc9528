// Stand-in for the NGUI widget library: UIDragPanelContents, which links an object to the
// draggable panel that scrolls it (the nearest one above it when not set).
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start()
	{
		if (draggablePanel == null)
		{
			draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		}
	}
}
