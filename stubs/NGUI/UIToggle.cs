// Stand-in for the NGUI widget library: UIToggle, an on/off checkbox. It keeps its state.
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	[SerializeField] private bool mIsActive = true;

	public bool value
	{
		get { return mIsActive; }
		set { mIsActive = value; }
	}
}
