// Stand-in for the NGUI widget library: UIToggle, an on/off checkbox. It keeps its state, and on a
// change tells its receiver (functionName sent to eventReceiver) with UIToggle.current set to itself.
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	/// <summary>
	/// The toggle whose change is being reported, while its receiver runs; null otherwise.
	/// </summary>
	static public UIToggle current;

	public GameObject eventReceiver;
	public string functionName;

	[SerializeField] private bool mIsActive = true;

	public bool value
	{
		get { return mIsActive; }
		set
		{
			if (mIsActive != value)
			{
				mIsActive = value;
				if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
				{
					UIToggle old = current;
					current = this;
					eventReceiver.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
					current = old;
				}
			}
		}
	}
}
