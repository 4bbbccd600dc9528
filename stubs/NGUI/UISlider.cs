// Stand-in for the NGUI widget library: UISlider. It keeps its value (0 to 1), shows it as the fill
// of a filled foreground sprite, and on a change tells its receiver (functionName sent to
// eventReceiver) with UISlider.current set to itself.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	/// <summary>
	/// The slider whose change is being reported, while its receiver runs; null otherwise.
	/// </summary>
	static public UISlider current;

	/// <summary>
	/// The bar that shows the value.
	/// </summary>
	public Transform foreground;

	/// <summary>
	/// Told about each change by a message named functionName.
	/// </summary>
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";

	[SerializeField] private float rawValue = 1f;

	public float value
	{
		get { return rawValue; }
		set
		{
			float val = Mathf.Clamp01(value);

			if (rawValue != val)
			{
				rawValue = val;
				UpdateForeground();

				if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				{
					UISlider old = current;
					current = this;
					eventReceiver.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
					current = old;
				}
			}
		}
	}

	private void UpdateForeground()
	{
		if (foreground == null)
		{
			return;
		}

		UISprite sprite = foreground.GetComponent<UISprite>();

		if (sprite != null && sprite.type == UISprite.Type.Filled)
		{
			sprite.fillAmount = rawValue;
		}
	}
}
