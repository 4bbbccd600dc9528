// Stand-in for the NGUI widget library: UIButton. It keeps whether it is enabled (through its
// collider, as NGUI does, or its own enabled flag without one) and colours its target widget with
// the normal or disabled colour. Clicks reach the object as an "OnClick" message from the host.
using UnityEngine;

public class UIButton : MonoBehaviour
{
	/// <summary>
	/// The object whose widget is coloured; this object when left unset.
	/// </summary>
	public GameObject tweenTarget;

	public Color disabledColor = Color.grey;

	private bool mInitDone = false;
	private Color mDefaultColor = Color.white;

	/// <summary>
	/// A button is enabled when the component is enabled and its collider (if any) is enabled.
	/// </summary>
	public bool isEnabled
	{
		get
		{
			if (!enabled)
			{
				return false;
			}
			Collider col = GetComponent<Collider>();
			return col == null || col.enabled;
		}
		set
		{
			Collider col = GetComponent<Collider>();

			if (col != null)
			{
				col.enabled = value;
			}
			else
			{
				enabled = value;
			}
			UpdateColor(value, false);
		}
	}

	/// <summary>
	/// Gives the target widget the normal colour (the one it had when first coloured) or the
	/// disabled colour. Nothing animates here, so the change is always immediate.
	/// </summary>
	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		GameObject target = (tweenTarget != null) ? tweenTarget : gameObject;
		UIWidget widget = target.GetComponent<UIWidget>();

		if (widget == null)
		{
			return;
		}

		if (!mInitDone)
		{
			mInitDone = true;
			mDefaultColor = widget.color;
		}

		widget.color = shouldBeEnabled ? mDefaultColor : disabledColor;
	}
}
