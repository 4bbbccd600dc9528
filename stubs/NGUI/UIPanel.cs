// Stand-in for the NGUI widget library: UIPanel, the parent that draws the widgets under it. It
// keeps its alpha; Refresh marks its widgets changed. Nothing is drawn.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] private float mAlpha = 1f;

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	/// <summary>
	/// Asks for every widget under the panel to be drawn again.
	/// </summary>
	public void Refresh()
	{
		UIWidget[] widgets = GetComponentsInChildren<UIWidget>();

		for (int i = 0; i < widgets.Length; ++i)
		{
			widgets[i].MarkAsChanged();
		}
	}
}
