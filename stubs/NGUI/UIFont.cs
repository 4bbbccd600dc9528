// Stand-in for the NGUI widget library: UIFont, the bitmap font a UILabel uses. Only its identity
// (name) and the font it stands for (replacement) matter here; no glyph data is kept.
using UnityEngine;

public class UIFont : MonoBehaviour
{
	[SerializeField] private UIFont mReplacement;

	/// <summary>
	/// The font this one stands for (a reference font). Setting the font itself is taken as null,
	/// and a replacement that pointed back here lets go.
	/// </summary>
	public UIFont replacement
	{
		get { return mReplacement; }
		set
		{
			UIFont rep = value;
			if (rep == this) rep = null;
			if (mReplacement != rep)
			{
				if (rep != null && rep.replacement == this) rep.replacement = null;
				mReplacement = rep;
			}
		}
	}
}
