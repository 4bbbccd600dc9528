/*
 * Runs the play phase of a round in which the player clicks items in a scene, as one state driven
 * through the mediator. Start sets up either normal play or one tutorial step, and each click goes
 * through OnItemClicked or OnWrongClick. Update forwards timer and display refreshes until the
 * round is marked over. Tutorial progress moves across Start, OnClickedItemFinishedTransition and
 * OnPopupMainButtonClicked, each of which reads and writes the saved tutorial state. Per-round
 * state is the list of found items, the shrinking per-item time and a few flags. OnRoundFinished
 * freezes play, then OnRoundTotallyFinished runs the fast-find achievement check once and hands
 * off to results.
 */
namespace HSecrets
{
	using UnityEngine;

public class HOSPlayingGameState : I_HOSMediatorState
{
		/// <summary>
		/// Vertical offset added to the item's position so the tutorial arrow sits above the item
		/// to find.
		/// </summary>
		const float TUTORIAL_ITEM_POSITION_OFFSET = 0.1f;
		/// <summary>
		/// Offsets from the hint system's position, used to place the tutorial arrow in
		/// AddTutorialArrowOverWatson.
		/// </summary>
		const float TUTORIAL_WATSON_POSITION_OFFSET_X = -0.14f;
		const float TUTORIAL_WATSON_POSITION_OFFSET_Y = 0.4f;
		/// <summary>
		/// Changes at run time despite its constant-style name. During the first-item and
		/// hint-system tutorial steps, OnItemClicked rejects every item whose unique name differs
		/// from this. AddTutorialArrowOverItemToFind also looks the item up by it.
		/// </summary>
		string TUTORIAL_ITEM_TO_FIND_NAME = string.Empty;

		/// <summary>
		/// Set on the first accepted click; until then OnItemDisplayFinishedTransition does not
		/// start the item timer.
		/// </summary>
		bool m_hasFoundFirstItem = false;
		/// <summary>
		/// Seconds allowed for the next item. It starts at the mediator's first-item time and drops
		/// with each non-logo find, down to the mediator's minimum.
		/// </summary>
		float m_timePerItem;
		/// <summary>
		/// Set by OnRoundFinished and cleared by Start; while set, Update, both click handlers and
		/// the item-timer start all return early.
		/// </summary>
		bool m_roundIsOver = false;
		System.Collections.Generic.List<HOSItem> m_itemsFound = new System.Collections.Generic.List<HOSItem>();
		/// <summary>
		/// Guards OnRoundTotallyFinished so that the achievement check, the tutorial advance and
		/// the results run once per round.
		/// </summary>
		bool m_roundIsTotallyFinished = false;

		/// <summary>
		/// Thresholds for CheckForAchievements: some run of 10 consecutive finds must span less
		/// than 30 seconds.
		/// </summary>
		int m_numberOfItemsToFind = 10;
		float m_numberOfSecondsToFindThemIn = 30f;

		public HOSPlayingGameState()
		{
		
		}
		
		
		public override void Start(HOSMediator mediator, bool wasRestarted)
		{
			mediator.SendGameEvent(HOSGameEvent.PlayingGameStarted, this);
			mediator.HideScreenOverlay();
			// Clearing the list also restarts item numbering, because each found item is numbered
			// by the list's count.
			m_itemsFound.Clear();
			m_roundIsOver = false;
			m_roundIsTotallyFinished = false;

			// Only the listed tutorial states act here; any other state leaves zoom, wrong-click
			// handling and hints unset.
			var tutorialState = TutorialHelper.GetTutorialState();

			switch (tutorialState)
			{
				case SaveGame.TutorialState.Finished:
					// A mode tutorial shows a buttoned box first, and normal play is set up only
					// when OnPopupMainButtonClicked handles that button.
					if(TutorialHelper.IsInSelectionModeTutorial())
					{
						AddTutorialBoxWithButton(mediator, "HOS_Tutorial_DialogueBox_7_LN01_A", "HOS_Tutorial_DialogueButton_2");
						mediator.SendGameEvent(TutorialGameEvent.HOS_Tutorial_DialogueBox_7_LN01_A);
						TutorialHelper.SetSelectionModeTutorialState(mediator, SaveGame.SelectionModeTutorialState.FirstDialogue);
					}
					else if(TutorialHelper.IsInCascadeModeTutorial())
					{
						AddTutorialBoxWithButton(mediator, "HOS_Tutorial_DialogueBox_12_LN01_A", "HOS_Tutorial_DialogueButton_2");
						mediator.SendGameEvent(TutorialGameEvent.HOS_Tutorial_DialogueBox_12_LN01_A);
						TutorialHelper.SetCascadeModeTutorialState(mediator, SaveGame.CascadeModeTutorialState.FirstDialogue);
					}
					else
					{
						SetNormalStateForPlaying(mediator);
					}
					break;

				// First tutorial round: zoom, the wrong-click collider and hints are not set up,
				// and only the named item can be clicked.
				case SaveGame.TutorialState.TrainStationHOSFindFirstItem:
					AddTutorialBox(mediator, "HOS_Tutorial_DialogueBox_1_LN01_A_Extended");
					mediator.SendGameEvent(TutorialGameEvent.HOS_Tutorial_DialogueBox_1_LN01_A_Extended);
					// Must come before the arrow call, which finds the item by this name.
					SetTutorialItemToFind("umbrella");
					AddTutorialArrowOverItemToFind(mediator);
					break;

				// The item time is reset now and again when the button press calls
				// SetNormalStateForPlaying.
				case SaveGame.TutorialState.BankVaultHOS1_Started:
					AddTutorialBoxWithButton(mediator, "HOS_Tutorial_DialogueBox_4_LN01_A", "HOS_Tutorial_DialogueButton_2");
					mediator.SendGameEvent(TutorialGameEvent.HOS_Tutorial_DialogueBox_4_LN01_A);
					ResetTimePerItem(mediator);
					break;
			}
		}


		/// <summary>
		/// Turns on full play; called directly from Start, or deferred until a tutorial box's
		/// button is pressed.
		/// </summary>
		void SetNormalStateForPlaying(HOSMediator mediator)
		{
			mediator.EnableZoomAndScroll();
			mediator.AddWrongClickCollider(this);
			mediator.ResetZoomAndScroll();
			ResetTimePerItem(mediator);
			mediator.ActivateHintSystem();
		}


		/// <summary>
		/// Restores the per-item time to the mediator's starting value and resets the item timer.
		/// Used at round start and after each chain reaction.
		/// </summary>
		void ResetTimePerItem(HOSMediator mediator)
		{
			m_timePerItem = mediator.GetFirstItemTimeSeconds();
			mediator.ResetItemTimer();
		}
		
		
		/// <summary>
		/// Removes the wrong-click collider before zoom is disabled and reset, then announces the
		/// end of play.
		/// </summary>
		public override void Finish(HOSMediator mediator)
		{
			TeardownGame(mediator);
			mediator.DisableZoomAndScroll();
			mediator.ResetZoomAndScroll();
			mediator.SendGameEvent(HOSGameEvent.PlayingGameFinished, this);
		}


		void TeardownGame(HOSMediator mediator)
		{
			mediator.RemoveWrongClickCollider(this);
		}


		public override void Update(HOSMediator mediator)
		{
			if(m_roundIsOver)
			{
				return;
			}

			mediator.UpdateTimers(this);
			mediator.UpdateScoreDisplayState(this);
			mediator.UpdateComboBarState();			
			mediator.UpdateRoundTimerState(this);
			mediator.UpdateItemTimerState();
			mediator.UpdateHintMeter();
		}

		
		public override void OnWrongClick(HOSMediator mediator)
		{
			if(m_roundIsOver)
			{
				return;
			}

			mediator.SendGameEvent(HOSGameEvent.WrongItemClicked, this);

			HSecretsTelemetry.PostWrongClick(mediator);
			// Each wrong click costs the mediator's configured amount of round time, and its
			// position is recorded.
			mediator.DecreaseRoundTime(this, mediator.GetWrongClickTimeDecrease());
			mediator.AddWrongClickPosition(this);
		}

		
		public override void OnItemClicked(HOSMediator mediator, HOSItem item, bool wasAutoClicked)
		{
			if(m_roundIsOver)
			{
				return;
			}

			// In the two guided tutorial steps only the item named by TUTORIAL_ITEM_TO_FIND_NAME
			// is accepted; any other click returns with no event, score or penalty.
			var tutorialState = TutorialHelper.GetTutorialState();

			switch (tutorialState)
			{
				case SaveGame.TutorialState.TrainStationHOSFindFirstItem:
					if (item.GetUniqueName() != TUTORIAL_ITEM_TO_FIND_NAME)
					{
						return;
					}
					break;

				case SaveGame.TutorialState.TrainStationHOSHintSystem:
					if(item.GetUniqueName() != TUTORIAL_ITEM_TO_FIND_NAME)
					{
						return;
					}
					break;
			}
		
			mediator.SendGameEvent(HOSGameEvent.CorrectItemClicked, this);

			// The item is added before it is numbered, so numbering starts at 1: the third
			// accepted item gets 3.
			m_hasFoundFirstItem = true;
			m_itemsFound.Add(item);
			item.SetItemNumber(m_itemsFound.Count);
			mediator.AddClickedItem(item, this, wasAutoClicked);
			mediator.TrackThatItemHasBeenFound(item);
			item.SetState(HOSItem.State.HiddenAndFound);

			bool isChainReactionEnabled = mediator.ShouldUseChainReaction();

			// There are three scoring paths. A toad-logo item scores and plays the narrator line
			// it already carries, with no combo or time bonus. With chain reaction enabled, the
			// item joins the chain and only raises the combo; no score, round time or currency is
			// given here. Otherwise the item gets a narrator line chosen by its number, plus
			// score, round time, combo and premium currency.
			if (item.IsToadLogo)
			{
				if(item.NarratorLine != null)
				{
					mediator.SendGameEvent(item.NarratorLine.GameEvent);
				}
				mediator.AwardItemScore(this, item, wasAutoClicked);
			}
			else if (isChainReactionEnabled == true)
			{
				mediator.IncreaseComboMultiplier(this, item);
				HOSChainedPosition chainItem = mediator.AddChainedPosition(this, item, wasAutoClicked);
				int itemIndex = mediator.StoreItemInChain(item, chainItem,this);
				item.SetItemNumberInChain(itemIndex);
				mediator.SendGameEvent(ChainReactionEvent.ItemFoundWithinTimeLimit);
			}
			else
			{
				item.NarratorLine = mediator.GetNarratorLineFor(item.ItemNumber, false);				
				if(item.NarratorLine != null)
				{
					mediator.SendGameEvent(item.NarratorLine.GameEvent);
				}
				mediator.AwardItemScore(this, item, wasAutoClicked);

				mediator.IncreaseRoundTime(this, item);

				mediator.IncreaseComboMultiplier(this, item);

				InGameCurrencyHelper.IncreasePremiumCurrencyFromHOS(item.GetPremiumCurrencyAmount());
			}

			HSecretsTelemetry.PostItemFound(mediator, item);
			
			// Each non-logo find shortens the next item's time by the drop amount, clamped at the
			// minimum. For example, with an 8 s start, a 1.5 s drop and a 5 s minimum, the times
			// run 8, 6.5, 5, 5. The timer is paused here and started again with the new time in
			// OnItemDisplayFinishedTransition.
			if(item.IsToadLogo == false && mediator.ShouldUseItemTimer())
			{
				m_timePerItem -= mediator.GetItemTimeDropSeconds();
				float minimumItemTime = mediator.GetMinimumItemTime();

				if (m_timePerItem < minimumItemTime)
				{
					m_timePerItem = minimumItemTime;
				}
				
				mediator.PauseItemTimer(this);
			}
		}


		public override void OnRoundFinished(HOSMediator mediator)
		{
			// Freezes play at once; the flag blocks updates, clicks and timer starts while the
			// mediator waits for running transitions to complete.
			m_roundIsOver = true;
			mediator.WaitForAllTransitionsToComplete();
		}

		
		public void OnRoundTotallyFinished(HOSMediator mediator)
		{
			// Repeat calls return early.
			if(m_roundIsTotallyFinished)
			{
				return;
			}

			m_roundIsTotallyFinished = true;

			// check for achievements
			CheckForAchievements();

			
			var tutorialState = TutorialHelper.GetTutorialState();
			
			switch (tutorialState)
			{
				// Finishing the round in the remaining-items tutorial step moves the tutorial to
				// its congratulations step before the results are shown.
				case SaveGame.TutorialState.TrainStationHOSFindRemainingItems:
					TutorialHelper.SetTutorialState(mediator, SaveGame.TutorialState.TrainStationCongratulations);
					break;
			}

						
			
			mediator.StartShowingResults(this);
		}
		       

		public override void OnItemTimerRanOut(HOSMediator mediator)
		{
			TriggerChainReaction(mediator);
		}


		/// <summary>
		/// Looks for a run of m_numberOfItemsToFind consecutive finds, in click order and counting
		/// logo items, whose first-to-last span is below m_numberOfSecondsToFindThemIn. The gaps
		/// between neighbouring finds are summed in a sliding window of index (9) gaps. Once i
		/// reaches 9, the window holds gaps 0–8, covering items 1–10. Each later step drops the
		/// oldest gap, so at i=10 gap 0 is removed. With finds at 0, 3, 6 … 27 s, the single window
		/// sums to 27, which is below 30, so the achievement fires.
		/// </summary>
		void CheckForAchievements() {
			Belviro.Logging.Log("HOSPlayingGameState: CheckForAchievements");

			// not enough items found
			if (m_itemsFound.Count < m_numberOfItemsToFind) {
				Belviro.Logging.Log("HOSPlayingGameState: CheckForAchievements: Not enough items found (" + m_itemsFound.Count + " < " + m_numberOfItemsToFind + ")");
				return;
			}

			System.Collections.Generic.List<float> itemDurations = new System.Collections.Generic.List<float>();
			HOSItem item2 = null;
			HOSItem item1 = null;

			// Turns n finds into n−1 gaps, using each item's recorded find time.
			foreach (HOSItem item in m_itemsFound) {
				item2 = item;

				// first item
				if (item1 == null) {
					item1 = item2;
					continue;
				}

				itemDurations.Add(item2.GetTimeItemWasFoundInSeconds() - item1.GetTimeItemWasFoundInSeconds());
				item1 = item2;
			}

			System.Text.StringBuilder resultData = new System.Text.StringBuilder();
			resultData.Append("HOSPlayingGameState: CheckForAchievements: ");

			float totalTimeForItemsInSeconds = 0;
			int i = 0;
			bool hasUnlockedAchievement = false;
			int index = m_numberOfItemsToFind-1;

			foreach (float itemDuration in itemDurations) {
				resultData.AppendFormat("[{0}] {1},", i, itemDuration);

				DebugUtils.Assert(itemDuration >= 0, "CheckForAchievements: Negative duration!");
				totalTimeForItemsInSeconds += itemDuration;

				i++;

				// The window is full from the ninth gap on. Past that point the gap that fell out
				// is subtracted, so the total always covers exactly index gaps.
				if (i >= index) {
					if (i > index) {
						totalTimeForItemsInSeconds -= itemDurations[i-(index+1)];
					}

					resultData.AppendFormat("(totalTimeForItemsInSeconds={0}),", totalTimeForItemsInSeconds);

					// The comparison is strict. One qualifying window is enough, and later windows
					// never clear the flag.
					if (totalTimeForItemsInSeconds < m_numberOfSecondsToFindThemIn) {
						hasUnlockedAchievement = true;
					}
				}
			}

			resultData.Append("hasUnlockedAchievement=" + hasUnlockedAchievement);
			Belviro.Logging.Log(resultData.ToString());

			if (hasUnlockedAchievement == true) {
				Belviro.Core.SingletonManager.Get<Belviro.AchievementManager>().OnGameEvent("OnCountryFastest");
			}
		}


		/// <summary>
		/// Acts only when chain reaction is enabled; otherwise the item timer running out, or the
		/// end-of-round call, does nothing.
		/// </summary>
		void TriggerChainReaction(HOSMediator mediator)
		{
			if(mediator.ShouldUseChainReaction())
			{
				HSecretsTelemetry.PostTriggerChainReaction(mediator);
				mediator.TriggerChainReaction(this);
			}
		}
		
		
		public void TriggerEndOfRoundChainReaction(HOSMediator mediator)
		{
			TriggerChainReaction(mediator);
		}
		
		
		/// <summary>
		/// After a chain resolves, the combo bar is emptied and the item time goes back to its
		/// starting value, undoing the per-find shrink.
		/// </summary>
		public void OnChainReactionFinished(HOSMediator mediator)
		{
			mediator.ResetComboBar();
			ResetTimePerItem(mediator);
		}


		/// <summary>
		/// In the hint-system tutorial step, using the hint removes the guidance popups and makes
		/// the hinted item the only clickable one, replacing the placeholder name.
		/// </summary>
		public void OnHintSystemClicked(HOSMediator mediator)
		{
			var tutorialState = TutorialHelper.GetTutorialState();
			
			switch (tutorialState)
			{
				case SaveGame.TutorialState.TrainStationHOSHintSystem:
					mediator.DestroyTutorialBoxPopup();
					mediator.DestroyTutorialArrowPopup();
					SetTutorialItemToFind(mediator.GetHintTargetItemName());
					break;
			}
		}


		public override void OnClickedItemFinishedTransition(HOSMediator mediator, HOSItem item)
		{
			// Logo items neither activate a next item nor advance the tutorial.
			if (item.IsToadLogo == false)
			{
				mediator.ActivateNextItem(this, item);

				var tutorialState = TutorialHelper.GetTutorialState();
				
				switch (tutorialState)
				{
					// First tutorial item found: the step becomes the hint-system step. The
					// placeholder name blocks clicks until the hint is used, and an arrow points
					// at the hint system.
					case SaveGame.TutorialState.TrainStationHOSFindFirstItem:
						mediator.DestroyTutorialBoxPopup();
						mediator.DestroyTutorialArrowPopup();
						TutorialHelper.SetTutorialState(mediator, SaveGame.TutorialState.TrainStationHOSHintSystem);
						AddTutorialBox(mediator, "HOS_Tutorial_DialogueBox_2_LN01_A");
						mediator.SendGameEvent(TutorialGameEvent.HOS_Tutorial_DialogueBox_2_LN01_A);
						SetTutorialItemToFindUnfindable();
						mediator.ActivateHintSystem();
						AddTutorialArrowOverWatson(mediator);
						break;

					// Hinted item found: the box shown here has a button, and
					// OnPopupMainButtonClicked uses it to start the remaining-items step.
					case SaveGame.TutorialState.TrainStationHOSHintSystem:
						TutorialHelper.SetTutorialState(mediator, SaveGame.TutorialState.TrainStationHOSFindRemainingItemsInfoBox);
						AddTutorialBoxWithButton(mediator, "HOS_Tutorial_DialogueBox_3_LN01_A_Extended", "HOS_Tutorial_DialogueButton_2");
						mediator.SendGameEvent(TutorialGameEvent.HOS_Tutorial_DialogueBox_3_LN01_A_Extended);
						break;
				}
			}
		}


		public override void OnItemDisplayFinishedTransition(HOSMediator mediator)
		{
			if(m_roundIsOver)
			{
				return;
			}

			// The item timer runs only after a first find and only if the mediator uses the timer.
			// The countdown event is skipped during a time freeze and carries 9 minus the current
			// item time, for example 9 − 6.5 = 2.5.
			if(m_hasFoundFirstItem && mediator.ShouldUseItemTimer())
			{
				mediator.StartItemTimer(this, m_timePerItem);

				if (!mediator.IsTimeFreezeActive())
				{
					mediator.SendGameEvent(ChainReactionEvent.CountdownStarts, 9f-m_timePerItem);
				}
			}
		}

		
		public override void OnPopupMainButtonClicked(HOSMediator mediator)
		{
			// The main tutorial is checked first; the selection-mode and cascade-mode tutorials
			// are checked only once it is finished.
			if (!TutorialHelper.IsTutorialFinished())
			{
				var tutorialState = TutorialHelper.GetTutorialState();
				
				switch (tutorialState)
				{
					// Both buttoned main-tutorial boxes advance the saved step, close the box and
					// start normal play.
					case SaveGame.TutorialState.TrainStationHOSFindRemainingItemsInfoBox:
						TutorialHelper.SetTutorialState(mediator, SaveGame.TutorialState.TrainStationHOSFindRemainingItems);
						mediator.DestroyTutorialBoxPopup();
						SetNormalStateForPlaying(mediator);
						break;

					case SaveGame.TutorialState.BankVaultHOS1_Started:
						TutorialHelper.SetTutorialState(mediator, SaveGame.TutorialState.NeedMoreCluesDialogueArrow);
						mediator.DestroyTutorialBoxPopup();
						SetNormalStateForPlaying(mediator);
						break;
				}
			}
			else if(TutorialHelper.IsInSelectionModeTutorial())
			{
				switch(TutorialHelper.GetSelectionModeTutorialState())
				{
					// Any of these dialogue steps ends the mode tutorial with a single press.
					case SaveGame.SelectionModeTutorialState.FirstDialogue:
					case SaveGame.SelectionModeTutorialState.SecondDialogue:
					case SaveGame.SelectionModeTutorialState.ThirdDialogue:
					case SaveGame.SelectionModeTutorialState.FourthDialogue:
					case SaveGame.SelectionModeTutorialState.FifthDialogue:
						mediator.DestroyTutorialBoxPopup();
						TutorialHelper.SetSelectionModeTutorialState(mediator, SaveGame.SelectionModeTutorialState.Finished);
						SetNormalStateForPlaying(mediator);
						break;
				}
			}
			else if(TutorialHelper.IsInCascadeModeTutorial())
			{
				switch(TutorialHelper.GetCascadeModeTutorialState())
				{
					case SaveGame.CascadeModeTutorialState.FirstDialogue:
					case SaveGame.CascadeModeTutorialState.SecondDialogue:
						mediator.DestroyTutorialBoxPopup();
						TutorialHelper.SetCascadeModeTutorialState(mediator, SaveGame.CascadeModeTutorialState.Finished);
						SetNormalStateForPlaying(mediator);
						break;
				}
			}
		}
		

		public override void OnPopupCloseButtonClicked(HOSMediator mediator)
		{

		}


		public override void OnBackButtonClicked(HOSMediator mediator)
		{

		}


		/// <summary>
		/// Sets a placeholder name; while it is set, OnItemClicked accepts only an item whose
		/// unique name is exactly this text.
		/// </summary>
		void SetTutorialItemToFindUnfindable()
		{
			SetTutorialItemToFind("Unfindable Item Name");
		}


		void SetTutorialItemToFind(string itemName)
		{
			TUTORIAL_ITEM_TO_FIND_NAME = itemName;
		}


		/// <summary>
		/// Buttonless box, so it is removed only by code, as in the tutorial transition handlers.
		/// </summary>
		void AddTutorialBox(HOSMediator mediator, string messageKey)
		{
			mediator.InstantiateTutorialBoxPopup();
			HOSTutorialBoxPopup tutorialBoxPopup = mediator.GetTutorialBoxPopup();
			tutorialBoxPopup.HideButton();
			tutorialBoxPopup.SetMessageLocalised(messageKey);
		}


		/// <summary>
		/// Buttoned box without the fade background; these are the boxes that
		/// OnPopupMainButtonClicked advances from.
		/// </summary>
		void AddTutorialBoxWithButton(HOSMediator mediator, string messageKey, string buttonTextKey)
		{
			mediator.InstantiateTutorialBoxPopup();
			HOSTutorialBoxPopup tutorialBoxPopup = mediator.GetTutorialBoxPopup();
			tutorialBoxPopup.ShowButton(mediator);
			tutorialBoxPopup.SetButtonTextLocalised(buttonTextKey);
			tutorialBoxPopup.SetMessageLocalised(messageKey);
			tutorialBoxPopup.HideFadeBackground();
		}


		void AddTutorialBoxWithButtonAndPointer(HOSMediator mediator, string messageKey, string buttonTextKey, float positionX)
		{
			mediator.InstantiateTutorialBoxPopup();
			HOSTutorialBoxPopup tutorialBoxPopup = mediator.GetTutorialBoxPopup();
			tutorialBoxPopup.ShowButton(mediator);
			tutorialBoxPopup.SetButtonTextLocalised(buttonTextKey);
			tutorialBoxPopup.SetMessageLocalised(messageKey);
			tutorialBoxPopup.ShowPointer();
			tutorialBoxPopup.HideFadeBackground();
			tutorialBoxPopup.SetPositionX(positionX);
		}


		/// <summary>
		/// Points down at the current tutorial item, raised by TUTORIAL_ITEM_POSITION_OFFSET above
		/// its position.
		/// </summary>
		void AddTutorialArrowOverItemToFind(HOSMediator mediator)
		{
			mediator.InstantiateTutorialArrowPopup();
			HOSTutorialArrowPopup tutorialArrowPopup = mediator.GetTutorialArrowPopup();
			tutorialArrowPopup.SetRotationDown();
			Vector3 position = mediator.GetItemPosition(TUTORIAL_ITEM_TO_FIND_NAME);
			position.y += TUTORIAL_ITEM_POSITION_OFFSET;
			tutorialArrowPopup.SetPosition(position);
		}


		void AddTutorialArrowOverWatson(HOSMediator mediator)
		{
			mediator.InstantiateTutorialArrowPopup();
			HOSTutorialArrowPopup tutorialArrowPopup = mediator.GetTutorialArrowPopup();
			tutorialArrowPopup.SetRotationDown();
			Vector3 position = mediator.GetHintSystemPosition();
			position.x += TUTORIAL_WATSON_POSITION_OFFSET_X;
			position.y += TUTORIAL_WATSON_POSITION_OFFSET_Y;
			tutorialArrowPopup.SetPosition(position);
		}


		public override void OnButtonClicked(HOSMediator mediator, HOSMediator.HOSButtonType buttonType)
		{

		}

	}
}
