// Stand-in for the NGUI widget library: UITexture, a widget showing a whole texture. It keeps the
// UV rectangle; nothing is drawn.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] protected Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture
	{
		set
		{
		}
	}

	/// <summary>
	/// The part of the texture that is shown, in UV space (0 to 1).
	/// </summary>
	public Rect uvRect
	{
		get { return mRect; }
		set
		{
			mRect = value;
		}
	}
}
