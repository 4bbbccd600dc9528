using UnityEngine;

namespace AnimationOrTween
{
	/// <summary>
	/// Play animations in forward or reverse.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// Toggle is 0, between the two signed directions.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// What to do if the target game object is inactive.
	/// </summary>

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
	}

	/// <summary>
	/// What to do with the target game object after the animation has finished.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// Matches Direction's signs: -1 disables after reverse play, 1 after forward.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
}
