/*
 * Chain reaction game events, from a new item appearing, through rotation changes, to a timeout.
 */
namespace HSecrets
{
	[Belviro.GameEvents.GameEventEnum]
	public enum ChainReactionEvent
	{
		NewItemAppears,
		CountdownStarts,
		ItemFoundWithinTimeLimit,
		ChainRotateSlowStart,
		ChainRotateSlowStop,
		FastRotateStart,
		FastRotateStop,
		Timeout,
	};
}
