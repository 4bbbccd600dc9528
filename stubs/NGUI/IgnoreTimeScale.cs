// Stand-in for the NGUI widget library: IgnoreTimeScale, the base of NGUI's animations that keep
// running while the game is paused (Time.timeScale 0). It measures the real time between its
// updates with Time.realtimeSinceStartup.
using UnityEngine;

public class IgnoreTimeScale : MonoBehaviour
{
	private float mTimeStart = 0f;
	private float mTimeDelta = 0f;
	private bool mTimeStarted = false;

	protected virtual void OnEnable()
	{
		mTimeStarted = true;
		mTimeDelta = 0f;
		mTimeStart = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Real seconds since the previous call (or since the component was enabled), at most one.
	/// </summary>
	protected float UpdateRealTimeDelta()
	{
		float rt = Time.realtimeSinceStartup;

		if (mTimeStarted)
		{
			mTimeDelta = Mathf.Max(0f, rt - mTimeStart);
			if (mTimeDelta > 1f) mTimeDelta = 1f;
		}
		else
		{
			mTimeStarted = true;
			mTimeDelta = 0f;
		}
		mTimeStart = rt;
		return mTimeDelta;
	}
}
