// Stand-in for the NGUI widget library: UISprite, a widget showing one sprite of an atlas. It keeps
// the atlas, sprite name and type; nothing is drawn.
using UnityEngine;

public class UISprite : UIWidget
{
	public enum Type
	{
		Simple,
		Filled,
	}

	[SerializeField] protected UIAtlas mAtlas;
	[SerializeField] protected string mSpriteName;
	[SerializeField] protected Type mType = Type.Simple;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set
		{
			mAtlas = value;
		}
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set
		{
			mSpriteName = value;
		}
	}

	public Type type
	{
		get { return mType; }
		set
		{
			mType = value;
		}
	}

	/// <summary>
	/// How much of a filled sprite is shown, from 0 to 1.
	/// </summary>
	public float fillAmount
	{
		set
		{
		}
	}

	/// <summary>
	/// The atlas entry for the current sprite name, or null.
	/// </summary>
	public UISpriteData GetAtlasSprite()
	{
		if (mAtlas == null || string.IsNullOrEmpty(mSpriteName))
		{
			return null;
		}
		return mAtlas.GetSprite(mSpriteName);
	}

	/// <summary>
	/// Rounds the position and scale, then sizes a simple or filled sprite to the pixel size of its
	/// atlas entry.
	/// </summary>
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();

		if (mType == Type.Simple || mType == Type.Filled)
		{
			UISpriteData sp = GetAtlasSprite();

			if (sp != null)
			{
				width = sp.width;
				height = sp.height;
			}
		}
	}
}
