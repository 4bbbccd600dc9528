// Stand-in for the NGUI widget library: UILabel, a text widget. It keeps its text, font, colour,
// depth and pivot; no glyphs are drawn.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] protected UIFont mFont;
	[SerializeField] protected string mText = "";

	public string text
	{
		get { return mText; }
		set
		{
			if (string.IsNullOrEmpty(value))
			{
				value = "";
			}

			if (mText != value)
			{
				mText = value;
				mChanged = true;
			}
		}
	}

	public UIFont bitmapFont
	{
		get { return mFont; }
		set
		{
			if (mFont != value)
			{
				mFont = value;
				mChanged = true;
			}
		}
	}
}
