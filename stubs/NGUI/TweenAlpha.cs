// Stand-in for the NGUI widget library: TweenAlpha, which tweens the alpha of the object's UIPanel,
// or else of its (or its first child's) UIWidget.
using UnityEngine;

public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	private UIWidget mWidget;
	private UIPanel mPanel;
	private bool mCached = false;

	private void Cache()
	{
		mCached = true;
		mPanel = GetComponent<UIPanel>();
		if (mPanel == null) mWidget = GetComponentInChildren<UIWidget>();
	}

	public float alpha
	{
		get
		{
			if (!mCached) Cache();
			if (mWidget != null) return mWidget.alpha;
			if (mPanel != null) return mPanel.alpha;
			return 0f;
		}
		set
		{
			if (!mCached) Cache();
			if (mWidget != null) mWidget.alpha = value;
			else if (mPanel != null) mPanel.alpha = value;
		}
	}

	override protected void OnUpdate(float factor, bool isFinished)
	{
		alpha = Mathf.Lerp(from, to, factor);
	}

	/// <summary>
	/// Tweens from the current alpha to the given one; a duration of zero or less sets it at once.
	/// </summary>
	static public TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
		comp.from = comp.alpha;
		comp.to = alpha;

		if (duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}
}
