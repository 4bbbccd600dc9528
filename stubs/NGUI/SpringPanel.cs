// Stand-in for the NGUI widget library: SpringPanel, which springs a panel's local position to a
// target over the frames (in real time), then calls onFinished and disables itself.
using UnityEngine;

public class SpringPanel : IgnoreTimeScale
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	public delegate void OnFinished();

	/// <summary>
	/// Called once the panel has reached the target.
	/// </summary>
	public OnFinished onFinished;

	private float mThreshold = 0f;

	void Update()
	{
		float delta = UpdateRealTimeDelta();
		Transform trans = transform;

		if (mThreshold == 0f)
		{
			mThreshold = (target - trans.localPosition).magnitude * 0.005f;
			mThreshold = Mathf.Max(mThreshold, 0.00001f);
		}

		bool trigger = false;
		Vector3 after = NGUIMath.SpringLerp(trans.localPosition, target, strength, delta);

		if (mThreshold >= (after - target).magnitude)
		{
			after = target;
			enabled = false;
			trigger = true;
		}

		trans.localPosition = after;

		if (trigger && onFinished != null)
		{
			onFinished();
		}
	}

	/// <summary>
	/// Gets or adds the spring on the object and starts it towards the local position, with no
	/// finished callback.
	/// </summary>
	static public SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();

		if (sp == null)
		{
			sp = go.AddComponent<SpringPanel>();
		}

		sp.target = pos;
		sp.strength = strength;
		sp.onFinished = null;
		sp.mThreshold = 0f;
		sp.enabled = true;
		return sp;
	}
}
