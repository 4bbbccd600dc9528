// Stand-in for the NGUI widget library: UIAtlas, a named set of sprites. It keeps the sprite
// entries (no texture pixels) and looks them up by name.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	[SerializeField] private List<UISpriteData> mSprites = new List<UISpriteData>();
	[SerializeField] private UIAtlas mReplacement;

	/// <summary>
	/// The atlas this one stands for (a reference atlas): sprites are then looked up there.
	/// Setting the atlas itself is taken as null, and a replacement that pointed back here lets go.
	/// </summary>
	public UIAtlas replacement
	{
		get { return mReplacement; }
		set
		{
			UIAtlas rep = value;
			if (rep == this) rep = null;
			if (mReplacement != rep)
			{
				if (rep != null && rep.replacement == this) rep.replacement = null;
				mReplacement = rep;
			}
		}
	}

	/// <summary>
	/// The sprite with exactly this name, or null.
	/// </summary>
	public UISpriteData GetSprite(string name)
	{
		if (mReplacement != null) return mReplacement.GetSprite(name);

		if (mSprites == null || string.IsNullOrEmpty(name))
		{
			return null;
		}

		for (int i = 0, imax = mSprites.Count; i < imax; ++i)
		{
			UISpriteData s = mSprites[i];

			if (s != null && s.name == name)
			{
				return s;
			}
		}
		return null;
	}

	/// <summary>
	/// The names of the sprites that match: every sprite for an empty match; only that sprite when
	/// one has exactly this name; else every sprite whose name holds all of the match's
	/// space-separated words, ignoring case.
	/// </summary>
	public BetterList<string> GetListOfSprites(string match)
	{
		if (mReplacement != null) return mReplacement.GetListOfSprites(match);

		BetterList<string> list = new BetterList<string>();

		if (mSprites == null)
		{
			return list;
		}

		if (string.IsNullOrEmpty(match))
		{
			for (int i = 0, imax = mSprites.Count; i < imax; ++i)
			{
				UISpriteData s = mSprites[i];
				if (s != null && !string.IsNullOrEmpty(s.name)) list.Add(s.name);
			}
			return list;
		}

		for (int i = 0, imax = mSprites.Count; i < imax; ++i)
		{
			UISpriteData s = mSprites[i];

			if (s != null && !string.IsNullOrEmpty(s.name) && string.Equals(match, s.name, System.StringComparison.OrdinalIgnoreCase))
			{
				list.Add(s.name);
				return list;
			}
		}

		string[] keywords = match.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < keywords.Length; ++i) keywords[i] = keywords[i].ToLower();

		for (int i = 0, imax = mSprites.Count; i < imax; ++i)
		{
			UISpriteData s = mSprites[i];

			if (s != null && !string.IsNullOrEmpty(s.name))
			{
				string tl = s.name.ToLower();
				int matches = 0;

				for (int b = 0; b < keywords.Length; ++b)
				{
					if (tl.Contains(keywords[b])) ++matches;
				}
				if (matches == keywords.Length) list.Add(s.name);
			}
		}
		return list;
	}
}
