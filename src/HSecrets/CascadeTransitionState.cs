/*
 * The four states of a cascade: two resting states and the two moves between them.
 */
namespace HSecrets
{
	public enum CascadeTransitionState
	{
		Collapsed,
		Expanding,
		Expanded,
		Collapsing,
	}
}
