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

			mText = value;
		}
	}

	public UIFont bitmapFont
	{
		get { return mFont; }
		set
		{
			mFont = value;
		}
	}
}
