// Stand-in for the NGUI widget library: UIPanel, the parent that draws the widgets under it. It
// keeps its alpha. Nothing is drawn.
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
	/// Asks for every widget under the panel to be drawn again; nothing is drawn here.
	/// </summary>
	public void Refresh()
	{
	}
}
