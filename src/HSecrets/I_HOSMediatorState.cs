/*
 * Abstract base for the mediator's states. Each member receives the HOSMediator to act through,
 * covering state entry and exit, per-frame updates, clicks, timers, transitions and popup or
 * button presses. Both states here override every member and leave the ones they don't need empty.
 */
namespace HSecrets
{
	public abstract class I_HOSMediatorState
	{
		public abstract void Start(HOSMediator mediator, bool wasRestarted);
		public abstract void Finish(HOSMediator mediator);
		public abstract void Update(HOSMediator mediator);
		public abstract void OnWrongClick(HOSMediator mediator);
		public abstract void OnItemClicked(HOSMediator mediator, HOSItem item, bool wasAutoClicked);
		public abstract void OnRoundFinished(HOSMediator mediator);
		public abstract void OnItemTimerRanOut(HOSMediator mediator);
		public abstract void OnClickedItemFinishedTransition(HOSMediator mediator, HOSItem item);
		public abstract void OnItemDisplayFinishedTransition(HOSMediator mediator);
		public abstract void OnPopupMainButtonClicked(HOSMediator mediator);
		public abstract void OnPopupCloseButtonClicked(HOSMediator mediator);
		public abstract void OnBackButtonClicked(HOSMediator mediator);
		public abstract void OnButtonClicked(HOSMediator mediator, HOSMediator.HOSButtonType buttonType);
	}
}
