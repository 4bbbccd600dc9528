/*
 * Tweens the x offset of a UITexture's uvRect, found on this object or its children, lerping from
 * 'from' to 'to' by the tween factor.
 */
using UnityEngine;

/// <summary>
/// Tween the horizontal offset of a texture's UV rectangle.
/// </summary>

[AddComponentMenu("NGUI/Tween/Tween UV")]
public class TweenUV : UITweener
{
	private UITexture mTexture;

	[Range(-1f, 1f)]
	public float from = 1f;
	[Range(-1f, 1f)]
	public float to = 1f;
	
	public Rect uvRect
	{
		get
		{
			// With no texture this reads as an empty rect, so Begin starts from 0.
			return mTexture != null ? mTexture.uvRect : new Rect( 0f, 0f, 0f, 0f );
		}
		set
		{
			if ( mTexture != null ) {
				Rect r = value;
				
				// Offsets at or beyond ±1 reset to 0, so the default to = 1 ends the tween at x =
				// 0.
				if ( r.x <= -1f || r.x >= 1f ) {
					r.x = 0f;
				}
				
				mTexture.uvRect = r;
			}
		}
	}
	
	void Awake ()
	{
		mTexture = GetComponent<UITexture>();
		if (mTexture == null) mTexture = GetComponentInChildren<UITexture>();
	}

	override protected void OnUpdate (float factor, bool isFinished)
	{
		Rect r = uvRect;
		
		float calculated = Mathf.Lerp( from, to, factor );
		r.x = calculated;
		
		uvRect = r;
	}

	/// <summary>
	/// Start the tweening operation.
	/// </summary>

	static public TweenUV Begin( GameObject go, float duration, float x )
	{
		TweenUV comp = UITweener.Begin<TweenUV>(go, duration);
		comp.from = comp.uvRect.x;
		comp.to = x;

		// A zero or negative duration jumps straight to the end value and disables the tween.
		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
