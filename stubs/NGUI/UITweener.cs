// Stand-in for the NGUI widget library: UITweener, the base of NGUI's tweens. Each frame's Update
// moves the tween factor on by the frame's time over the duration (real time when ignoreTimeScale
// is set, else Time.deltaTime), eases it by the method, and hands it to the subclass's OnUpdate.
// When a one-shot tween ends it calls onFinished and sends callWhenFinished to eventReceiver, then
// disables itself.
using UnityEngine;

public abstract class UITweener : IgnoreTimeScale
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		BounceIn,
		BounceOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public delegate void OnFinished(UITweener tween);

	/// <summary>
	/// Called when a one-shot tween ends.
	/// </summary>
	public OnFinished onFinished;

	public Method method = Method.Linear;
	public Style style = Style.Once;

	/// <summary>
	/// Measure the tween in real time, so it keeps moving while Time.timeScale is 0.
	/// </summary>
	public bool ignoreTimeScale = true;

	/// <summary>
	/// Seconds to wait before the tween starts.
	/// </summary>
	public float delay = 0f;

	/// <summary>
	/// Seconds from start to end.
	/// </summary>
	public float duration = 1f;

	/// <summary>
	/// Use the steeper variants of EaseIn and EaseOut.
	/// </summary>
	public bool steeperCurves = false;

	/// <summary>
	/// Sent the callWhenFinished message (with the tween) when a one-shot tween ends.
	/// </summary>
	public GameObject eventReceiver;
	public string callWhenFinished;

	private bool mStarted = false;
	private float mStartTime = 0f;
	private float mDuration = 0f;
	private float mAmountPerDelta = 1000f;
	private float mFactor = 0f;

	/// <summary>
	/// How much the factor moves per second; negative while playing backwards.
	/// </summary>
	public float amountPerDelta
	{
		get
		{
			if (mDuration != duration)
			{
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs((duration > 0f) ? 1f / duration : 1000f) * Mathf.Sign(mAmountPerDelta);
			}
			return mAmountPerDelta;
		}
	}

	void Update()
	{
		float delta = ignoreTimeScale ? UpdateRealTimeDelta() : Time.deltaTime;
		float time = ignoreTimeScale ? Time.realtimeSinceStartup : Time.time;

		if (!mStarted)
		{
			mStarted = true;
			mStartTime = time + delay;
		}

		if (time < mStartTime)
		{
			return;
		}

		mFactor += amountPerDelta * delta;

		if (style == Style.Loop)
		{
			if (mFactor > 1f)
			{
				mFactor -= Mathf.Floor(mFactor);
			}
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}

		if ((style == Style.Once) && (duration == 0f || mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);

			if (onFinished != null)
			{
				onFinished(this);
			}

			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			{
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			}

			// A callback may have started the tween again; only a tween still at its end stops.
			if (duration == 0f || (mFactor == 1f && mAmountPerDelta > 0f) || (mFactor == 0f && mAmountPerDelta < 0f))
			{
				enabled = false;
			}
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	/// <summary>
	/// Eases the factor (clamped to 0..1) by the method and applies it through OnUpdate.
	/// </summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);

		if (method == Method.EaseIn)
		{
			val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
			if (steeperCurves) val *= val;
		}
		else if (method == Method.EaseOut)
		{
			val = Mathf.Sin(0.5f * Mathf.PI * val);

			if (steeperCurves)
			{
				val = 1f - val;
				val = 1f - val * val;
			}
		}
		else if (method == Method.EaseInOut)
		{
			const float pi2 = Mathf.PI * 2f;
			val = val - Mathf.Sin(val * pi2) / pi2;

			if (steeperCurves)
			{
				val = val * 2f - 1f;
				float sign = Mathf.Sign(val);
				val = 1f - Mathf.Abs(val);
				val = 1f - val * val;
				val = sign * val * 0.5f + 0.5f;
			}
		}
		else if (method == Method.BounceIn)
		{
			val = BounceLogic(val);
		}
		else if (method == Method.BounceOut)
		{
			val = 1f - BounceLogic(1f - val);
		}

		OnUpdate(val, isFinished);
	}

	private float BounceLogic(float val)
	{
		if (val < 0.363636f) // 0.363636 = (1/ 2.75)
		{
			val = 7.5685f * val * val;
		}
		else if (val < 0.727272f) // 0.727272 = (2 / 2.75)
		{
			val = 7.5625f * (val -= 0.545454f) * val + 0.75f; // 0.545454f = (1.5 / 2.75)
		}
		else if (val < 0.909090f) // 0.909090 = (2.5 / 2.75)
		{
			val = 7.5625f * (val -= 0.818181f) * val + 0.9375f; // 0.818181 = (2.25 / 2.75)
		}
		else
		{
			val = 7.5625f * (val -= 0.9545454f) * val + 0.984375f; // 0.9545454 = (2.625 / 2.75)
		}
		return val;
	}

	/// <summary>
	/// Starts the tween again from its beginning (its end when playing backwards) and applies that
	/// value at once.
	/// </summary>
	public void Reset()
	{
		mStarted = false;
		mFactor = (amountPerDelta < 0f) ? 1f : 0f;
		Sample(mFactor, false);
	}

	/// <summary>
	/// Applies the eased factor (0 at the start, 1 at the end) to the tweened value.
	/// </summary>
	abstract protected void OnUpdate(float factor, bool isFinished);

	/// <summary>
	/// Gets or adds a tween of this type on the object and starts it from the beginning, once,
	/// forwards, with no callbacks.
	/// </summary>
	static public T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();

		if (comp == null)
		{
			comp = go.AddComponent<T>();
		}

		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.style = Style.Once;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.onFinished = null;
		comp.enabled = true;
		return comp;
	}
}
