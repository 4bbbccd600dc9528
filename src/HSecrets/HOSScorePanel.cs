/*
 * Runs the round results screen as one coroutine sequence, started by UpdateUI after Initialise
 * has supplied the controller and built the clue panel. The sequence counts the score and then the
 * time bonus up on a label, runs at most one challenge result flow, fills the clue slots, slides
 * in the leaderboard, may ask the player to share, and finally shows the share and continue
 * buttons. Challenge flows are started as separate coroutines, and the sequence waits on m_waiting
 * flags that those flows or the button handlers clear. A single m_backgroundClicked flag, set by
 * OnScorePanelClicked and never reset here, makes most waits and animations end early so the rest
 * of the sequence runs straight through.
 */
using UnityEngine;
using System.Collections;
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Social;
using System.Collections.Generic;
using Belviro.Social.Data;

namespace HSecrets
{
	/// <summary>
	/// Class that controls the score panel.
	/// </summary>
	public class HOSScorePanel : MonoBehaviour
	{
		//--------------------------------------------------------------------------------
		#region Constants

		public const string ResultScreenshotUniqueId = "HOSResultShare";
		
		#endregion // Constants
		
		//--------------------------------------------------------------------------------
		#region Serialized Inspector Variables
		
		[SerializeField] private UILabel m_scoreLabel = null;
		
		[SerializeField] private GameObject m_shareButton = null;
		
		/// <summary>
		/// Instantiated once under m_cluePanelROOT by Initialise; the instance must carry a
		/// CluePanel component.
		/// </summary>
		[SerializeField] private GameObject m_cluePanelPrefab = null;
		
		[SerializeField] private GameObject m_cluePanelROOT = null;
		
		/// <summary>
		/// Pulses with the "GUI_instant_boxPulse" clip while the score and clues count. Its scale
		/// is reset to one after each pulse because skipping can leave the clip part way through.
		/// </summary>
		[SerializeField] private GameObject m_scoreAnimationROOT = null;
		
		/// <summary>
		/// Hidden in Awake and activated only just before the clue panel fades in.
		/// </summary>
		[SerializeField] private GameObject m_cluesAnimationROOT = null;
		
		/// <summary>
		/// Particle root, active only while the score and time bonus are being counted.
		/// </summary>
		[SerializeField] private GameObject m_scoreVFXROOT = null;

		/// <summary>
		/// Holds the bonus labels; active from the start of the count until the clue panel has
		/// faded in.
		/// </summary>
		[SerializeField] private GameObject m_scoreBonusROOT = null;

		[SerializeField] private UILabel m_timeBonusLabel = null;

		[SerializeField] private UILabel m_scoreBonusLabel = null;
		
		/// <summary>
		/// Plays "GUI_ResultsMoveRight" after the clues are given and before the leaderboard is
		/// revealed.
		/// </summary>
		[SerializeField] private GameObject m_scorePanelAnimationROOT = null;
		
		[SerializeField] private GameObject m_detectivesROOT = null;

		/// <summary>
		/// Shown only when the player is logged into a social network and the friend progress list
		/// is not empty.
		/// </summary>
		[SerializeField] private HOSDetectivesAtScene m_detectivesAtScene = null;

		/// <summary>
		/// UpdateUI shows exactly one of the detectives, this invite block or the unconnected
		/// block, according to login state and friend count.
		/// </summary>
		[SerializeField] private GameObject m_inviteFriends = null;
		[SerializeField] private GameObject m_unconnected = null;
		/// <summary>
		/// New high score banner, shown only for a high score made outside border-point, friend and
		/// character challenges.
		/// </summary>
		[SerializeField] private GameObject m_newHighScore = null;

		/// <summary>
		/// Alternative button rows. Awake and HideContinueButton hide both; ShowContinueButton
		/// activates one, depending on whether a replay is allowed.
		/// </summary>
		[SerializeField] private GameObject m_buttonsNoReplay = null;
		[SerializeField] private GameObject m_buttonsWithReplay = null;
		/// <summary>
		/// Shows the energy cost of a replay at the current location.
		/// </summary>
		[SerializeField] private UILabel m_replayAmountLabel = null;
		[SerializeField] private UISprite m_replayEnergySprite = null;
		/// <summary>
		/// Hidden in Awake, shown at the end of the sequence, and hidden again when the passive
		/// share callback runs.
		/// </summary>
		[SerializeField] private GameObject m_shareButtons = null;

		/// <summary>
		/// Optional. When assigned, Awake gives it a new PassiveHOSPlayedGameShare.
		/// </summary>
		[SerializeField] private SimpleSharePostToSocial m_simpleSharePostToSocial = null;
		
		#endregion // Serialized Inspector Variables
		
		//--------------------------------------------------------------------------------
		#region Member Variables
		
		private HOSGameSummaryScreen m_controller = null;
		
		/// <summary>
		/// Created lazily by Initialise. DoScoreSequence uses it without a null check, so
		/// Initialise has to run before UpdateUI.
		/// </summary>
		private CluePanel m_cluePanel = null;
		
		/// <summary>
		/// Set by UpdateUI and read by the sequence, its challenge coroutines and
		/// ShowContinueButton.
		/// </summary>
		private HOSGameSummaryScreen.GameSummaryScreenData m_data = null;

		/// <summary>
		/// Skip flag. Once set it stays true, so every later check in the sequence takes its fast
		/// path.
		/// </summary>
		private bool m_backgroundClicked = false;

		/// <summary>
		/// Popup coroutines spin on this flag; the OK, continue, try-again and cancel handlers
		/// clear it.
		/// </summary>
		private bool m_waitingForFriendChallengeButtonPress = false;
		/// <summary>
		/// DoScoreSequence sets this and the next two flags before starting the matching flow, then
		/// spins until that flow clears its flag on finish, on cancel or on an early exit.
		/// </summary>
		private bool m_waitingForFriendChallengeSendCoroutine = false;
		private bool m_waitingForFriendChallengeResponseCoroutine = false;
		private bool m_waitingForCharacterChallengeResultsCoroutine = false;
		/// <summary>
		/// Cleared only by OnFriendOrCharacterChallengeContinueButtonClicked.
		/// </summary>
		private bool m_waitingForCharacterChallengeButtonPress = false;

		/// <summary>
		/// Both error flags are reset before an error popup is shown; the error dialog handlers set
		/// exactly one of them.
		/// </summary>
		private bool m_errorDialogCancelPressed = false;
		private bool m_errorDialogTryAgainPressed = false;

		/// <summary>
		/// Set to -1 when a friend challenge send fails.
		/// </summary>
		private int m_friendChallengeSentId = -1;

		/// <summary>
		/// Exists only when m_simpleSharePostToSocial is assigned; it is later pointed at the
		/// result screenshot id.
		/// </summary>
		private PassiveHOSPlayedGameShare m_passiveHOSPlayedGameShare = null;
		
		#endregion // Member Variables

		//--------------------------------------------------------------------------------
		#region Constructors

		#endregion // Constructors

		//--------------------------------------------------------------------------------
		#region Methods

		//--------------------------------------------------
		#region MonoBehaviour Methods

		private static float FadeDuration = 0.5f;
		
		/// <summary>
		/// Puts every staged element into its hidden starting state so that DoScoreSequence can
		/// reveal them in order, and starts the score label at "0".
		/// </summary>
		private void Awake()
		{
			m_detectivesROOT.SetActive(false);
			m_cluesAnimationROOT.SetActive(false);

			if (m_shareButtons != null)
			{
				m_shareButtons.SetActive(false);
			}

			if (m_scoreVFXROOT != null)
			{
				m_scoreVFXROOT.SetActive(false);
			}

			if (m_scoreBonusROOT != null)
			{
				m_scoreBonusROOT.SetActive(false);
			}
			
			if (m_scoreLabel != null)
			{
				m_scoreLabel.text = "0";
			}

			if(m_simpleSharePostToSocial != null)
			{
				m_passiveHOSPlayedGameShare = new PassiveHOSPlayedGameShare();
				// The callback given to the share component hides the share buttons whenever it is
				// invoked.
				m_simpleSharePostToSocial.Initialise(m_passiveHOSPlayedGameShare, delegate()
				{
					if (m_shareButtons != null)
					{
						m_shareButtons.SetActive(false);
					}
				});

			}

			// Hides both continue rows until the sequence ends.
			HideContinueButton();

			if (m_newHighScore != null)
			{
				m_newHighScore.SetActive(false);
			}
		}
		
		#endregion // MonoBehaviour Methods
		
		//--------------------------------------------------
		#region Public Methods
		
		public void Initialise(HOSGameSummaryScreen controller)
		{
			// The null check on m_cluePanel means that repeated calls do not add a second clue
			// panel.
			m_controller = controller;
			
			if (m_cluePanel == null)
			{
				// Clue panel prefab instantiation.
				GameObject clueInstance = NGUITools.AddChild(m_cluePanelROOT, m_cluePanelPrefab);
				// If the prefab has no CluePanel component, the error is logged and m_cluePanel
				// stays null.
				m_cluePanel = clueInstance.GetComponent<CluePanel>();
				if (m_cluePanel == null)
				{
					Logging.LogError("HOSScorePanel: Failed to get clue panel from prefab instance");
				}
			}
			
			// Any ScorePanelClicked component below this object is initialised with this panel.
			ScorePanelClicked initScreenClicked = gameObject.GetComponentInChildren<ScorePanelClicked>();
			
			if (initScreenClicked != null)
			{
				initScreenClicked.Initialise(this);
			}
		}
		
		/// <summary>
		/// Stores the round data, picks the social block to show, fills the bonus label texts while
		/// keeping them hidden for the fades, and then starts DoScoreSequence.
		/// </summary>
		public void UpdateUI(HOSGameSummaryScreen.GameSummaryScreenData data, HOSMediator mediator)
		{
			m_data = data;

			// The three cases are: logged in with friends shows the detectives, logged in with no
			// friends shows the invite block, and not logged in shows the unconnected block.
			if ( SocialHelper.IsLoggedIntoASocialNetwork() )
			{
				if (m_data.FriendProgressList.Count > 0)
				{
					m_detectivesAtScene.gameObject.SetActive(true);
					m_detectivesAtScene.Initialise(this, m_data.FriendProgressList);
					m_inviteFriends.SetActive(false);
					m_unconnected.SetActive(false);
				}
				else
				{
					m_detectivesAtScene.gameObject.SetActive(false);
					m_inviteFriends.SetActive(true);
					m_unconnected.SetActive(false);
				}
			}
			else
			{
				m_detectivesAtScene.gameObject.SetActive(false);
				m_inviteFriends.SetActive(false);
				m_unconnected.SetActive(true);
			}

			LocalisationBehaviour localisation = SingletonManager.Get<LocalisationBehaviour>();
			if (m_scoreBonusLabel != null)
			{
				m_scoreBonusLabel.gameObject.SetActive (false);

				// "#,0" adds group separators and always prints at least one digit. For example,
				// 12345 becomes "12,345" under a comma-grouping culture, and 0 becomes "0".
				string score = m_data.ScoreWithoutTimeBonus.ToString("#,0");
				m_scoreBonusLabel.text = localisation.GetFormattedText ("HOS_Summary_ScoreBonus", score);
			}

			if (m_timeBonusLabel != null)
			{
				m_timeBonusLabel.gameObject.SetActive (false);

				string bonus = localisation.GetFormattedText ("HOS_Summary_TimeBonus", m_data.TimeBonus.ToString("#,0"));
				// A cleaner sweep replaces the time bonus text with a different key that carries
				// the same number.
				if (m_data.WasCleanerSweepApplied)
				{
					bonus = localisation.GetFormattedText ("HOS_Summary_CleanerSweepBonus", m_data.TimeBonus.ToString("#,0"));
				}

				m_timeBonusLabel.text = bonus;
			}

			// The labels must be filled before the coroutine starts, because its first step fades
			// the score bonus label in.
			StartCoroutine(DoScoreSequence(mediator));
		}

		public void OnScorePanelClicked()
		{
			Logging.Log("HOSScorePanel: OnScorePanelClicked");
			// Only sets the flag; the running coroutines check it at their next loop or step.
			m_backgroundClicked = true;
		}

		public void HideContinueButton()
		{
			if (m_buttonsNoReplay != null)
			{
				m_buttonsNoReplay.SetActive(false);
			}
			if (m_buttonsWithReplay != null)
			{
				m_buttonsWithReplay.SetActive(false);
			}
		}
		
		/// <summary>
		/// Needs m_controller and m_data, so it works only after Initialise and UpdateUI. If a
		/// replay is allowed but the replay row is unassigned, the else-if shows neither row.
		/// </summary>
		public void ShowContinueButton()
		{
			bool shouldShowReplayButtons = m_controller.CanReplayScene(m_data.ChallengeWasPassed);
			if (shouldShowReplayButtons)
			{
				if (m_buttonsWithReplay != null)
				{
					m_buttonsWithReplay.SetActive(true);
					m_replayAmountLabel.text = LocationHelper.GetEnergyCostForCurrentLocation().ToString();
				}
			}
			else if (m_buttonsNoReplay != null)
			{
				m_buttonsNoReplay.SetActive(true);
			}
		}
		
		#endregion // Public Methods
		
		//--------------------------------------------------
		#region Private Methods
		
		private IEnumerator DoScoreSequence(HOSMediator mediator)
		{
			// Lets clues popup prepare itself
			int maxNumberOfClueSlots = m_controller.GetMaximumUpgradeLevel();
			// The clue panel starts at the pre-round upgrade level and clue count, so the later
			// fill animates from StartClues.
			m_cluePanel.Initialise(maxNumberOfClueSlots, m_data.StartUpgradeLevel, m_data.StartClues);
			
			// Update score
			Logging.Log("DoScoreSequence: Updating score");

			if (m_scoreBonusROOT != null)
			{
				m_scoreBonusROOT.SetActive (true);
			}

			if (m_scoreVFXROOT != null)
			{
				m_scoreVFXROOT.SetActive (true);
			}

			SettingData settingData = SingletonManager.Get<SettingData>();
			
			// Get save data
			SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;

			// When the skip flag is already set, FadeObjectInOrOut only activates the label, and
			// this returns within a frame.
			yield return StartCoroutine(FadeScoreBonusIn ());

			// These may be equal...
			int scoreWithoutTimeBonus = m_data.ScoreWithoutTimeBonus;

			// StartScore keeps its default of 0, so the first phase counts from 0 to the score
			// without the time bonus. The same object is reused for the bonus phase.
			CountScoreData countScoreData = new CountScoreData
			{
				DurationInSeconds = settingData.ScoreCountDurationInSeconds,
				EndScore = scoreWithoutTimeBonus,
			};

			// Actually count the score up...
			if (scoreWithoutTimeBonus > 0)
			{
				// As this coroutine is supplied with clickable events, we can pretty much be assured that the score will have been rounded off by now

				yield return StartCoroutine (CountScoreUpTo (countScoreData, mediator, false));
			}

			m_controller.SendGameEvent (HOSGameEvent.GivingScoreFinished);

			// Play returns false when the clip cannot play, and then no wait happens. The loop
			// also ends early on a click.
			if (m_scoreAnimationROOT.animation.Play("GUI_instant_boxPulse"))
			{
				// Can skip...
				while(m_scoreAnimationROOT.animation.IsPlaying("GUI_instant_boxPulse"))
				{
					if(m_backgroundClicked)
					{
						break;
					}
					
					yield return null;
				}
			}
			// Resets the scale in case the pulse was cut short.
			m_scoreAnimationROOT.transform.localScale = Vector3.one;

			yield return StartCoroutine(FadeScoreBonusOut());

			yield return StartCoroutine (FadeTimeBonusIn());

			// The bonus phase continues from where the first phase ended. For example, 1,200
			// without bonus and 1,500 with it counts 1,200 to 1,500, so timeBonus is 300; if
			// timeBonus is zero or less, the label stays at 1,200.
			countScoreData.StartScore = countScoreData.EndScore;
			countScoreData.EndScore = m_data.ScoreWithTimeBonusAndMultiplierApplied;
			countScoreData.DurationInSeconds = settingData.TimeBonusCountDurationInSeconds;

			int timeBonus = countScoreData.EndScore - countScoreData.StartScore;

			// Actually count the score up...
			if (timeBonus > 0)
			{
				// As this coroutine is supplied with clickable events, we can pretty much be assured that the score will have been rounded off by now

				yield return StartCoroutine (CountScoreUpTo (countScoreData, mediator, true));
			}

			m_controller.SendGameEvent (HOSGameEvent.GivingTimeBonusFinished);

			// A clue piece challenge does not block the banner; the other four challenge kinds do.
			if (m_data.IsNewHighScore
				&& m_data.WasAttemptingBorderPointChallenge == false
				&& m_data.WasCreatingFriendChallenge == false
				&& m_data.WasAttemptingFriendChallenge == false
				&& m_data.WasAttemptingCharacterChallenge == false)
			{
				if (m_newHighScore != null)
				{
					m_newHighScore.SetActive(true);
				}

				m_controller.SendGameEvent (HOSNarratorLineEvent.NewHighScore);
			}

			m_scoreAnimationROOT.SetActive(true);

			// When the skip flag is already set, the second pulse is skipped entirely.
			if (m_backgroundClicked == false)
			{
				if (m_scoreAnimationROOT.animation.Play("GUI_instant_boxPulse"))
				{
					// Can skip...
					while(m_scoreAnimationROOT.animation.IsPlaying("GUI_instant_boxPulse"))
					{
						if(m_backgroundClicked)
						{
							break;
						}
						
						yield return null;
					}
				}
			}
			m_scoreAnimationROOT.transform.localScale = Vector3.one;
			
			yield return StartCoroutine(FadeTimeBonusOut());

			if (m_scoreVFXROOT != null)
			{
				m_scoreVFXROOT.SetActive (false);
			}

			// At most one challenge flow runs, chosen in this order: clue piece, border point,
			// creating a friend challenge, attempting a friend challenge, character. The
			// GivingScoreFinished and GivingTimeBonusFinished events are sent around each popup.
			if (m_data.WasAttemptingCluePieceChallenge)
			{
				m_controller.SendGameEvent (HOSGameEvent.GivingScoreFinished);

				mediator.InstantiateCluePieceChallengePopup ();

				CluePieceChallengePopup clueResults = mediator.GetCluePieceChallengePopup();
				clueResults.SetTitleLocalised (mediator.GetLocationDisplayName ());
				clueResults.SetChallengeTitleLocalised ("GUI_ClueResults_Title");
				// Substitutes got and target, for example got 35 and target 50 gives "35 / 50".
				clueResults.SetChallengeMessageLocalisedWithSubstitution ("GUI_ClueResults_Intro",
				                                                          string.Format ("{0} / {1}", m_data.ChallengeGot.ToString ("#,0"), m_data.ChallengeTarget.ToString ("#,0")));
				clueResults.SetChallengeTargetTextLocalised ((m_data.ChallengeWasPassed == false) ? "GUI_ClueResults_OutcomeFailed" : "GUI_ClueResults_OutcomePassed");
				clueResults.HideButton ();
				
				// This fixed 4 second display ignores the skip flag.
				yield return new WaitForSeconds (4);

				mediator.DestroyCluePieceChallengePopup ();

				m_controller.SendGameEvent (HOSGameEvent.GivingTimeBonusFinished);
			}
			else if (m_data.WasAttemptingBorderPointChallenge)
			{
				m_controller.SendGameEvent (HOSGameEvent.GivingScoreFinished);

				mediator.InstantiateCluePieceChallengePopup ();
				
				CluePieceChallengePopup clueResults = mediator.GetCluePieceChallengePopup();
				clueResults.SetTitleLocalised(mediator.GetLocationDisplayName());
				clueResults.SetChallengeTitleLocalised("GUI_BorderResults_Title");
				clueResults.SetChallengeMessageLocalisedWithSubstitution("GUI_BorderResults_Intro", 
				                                                         string.Format("{0} / {1}", m_data.ChallengeGot.ToString("#,0"), m_data.ChallengeTarget.ToString("#,0")));
				if (m_data.ChallengeWasPassed)
				{
					m_controller.SendGameEvent (ChallengeGameEvent.BorderPointChallengePassed);
				}
				else
				{
					m_controller.SendGameEvent (ChallengeGameEvent.BorderPointChallengeFailed);
				}

				clueResults.SetChallengeTargetTextLocalised((m_data.ChallengeWasPassed == false) ? "GUI_BorderResults_OutcomeFailed" : "GUI_BorderResults_OutcomePassed");
				clueResults.HideButton();
				
				yield return new WaitForSeconds(4);

				mediator.DestroyCluePieceChallengePopup();

				m_controller.SendGameEvent (HOSGameEvent.GivingTimeBonusFinished);
			}
			else if (m_data.WasCreatingFriendChallenge)
			{
				// On try-again the send coroutine is restarted without clearing this flag, so the
				// wait holds across retries until success or cancel.
				m_waitingForFriendChallengeSendCoroutine = true;
				
				StartCoroutine(FriendChallengeSendCoroutine(mediator));
				
				while (m_waitingForFriendChallengeSendCoroutine == true)
				{
					yield return null;
				}
			}
			else if (m_data.WasAttemptingFriendChallenge)
			{
				// Same pattern as the send flow: the response flow, including its retries, keeps
				// the flag set until it finishes or is cancelled.
				m_waitingForFriendChallengeResponseCoroutine = true;

				StartCoroutine(FriendChallengeResponseCoroutine(mediator));

				while (m_waitingForFriendChallengeResponseCoroutine == true)
				{
					yield return null;
				}
			}
			else if (m_data.WasAttemptingCharacterChallenge)
			{
				// Cleared by CharacterChallengeResultsCoroutine on finish or on an early exit.
				m_waitingForCharacterChallengeResultsCoroutine = true;

				StartCoroutine(CharacterChallengeResultsCoroutine(mediator));

				while (m_waitingForCharacterChallengeResultsCoroutine == true)
				{
					yield return null;
				}
			}
			
			m_cluesAnimationROOT.SetActive(true);

			// Fade clue panel in
			yield return StartCoroutine(FadeCluePanelIn());

			if (m_scoreBonusROOT != null)
			{
				m_scoreBonusROOT.SetActive (false);
			}

			// Update clues
			if (m_backgroundClicked == false)
			{
				// This one second pause happens only when the player has not skipped.
				yield return new WaitForSeconds(1);
			}

			Logging.Log("DoScoreSequence: Updating clues");

			m_controller.SendGameEvent(HOSGameEvent.GivingCluesStarted);

			// Clues rise by ClueFillPerSecond times the frame time. For example, start 1.6, end
			// 3.2 and fill 0.8 per second take 2 seconds plus unlock waits, and crossing 2.0 and
			// then 3.0 each trigger a full/unlock step.
			float clueFillPerSecond = settingData.ClueFillPerSecond;
			
			float clues = m_data.StartClues;

			int startClueInt = Mathf.FloorToInt(m_data.StartClues);
			int endClueInt = Mathf.FloorToInt(m_data.EndClues);

			float timeCounter = 0;
			Vector3 scorePosition = m_scoreAnimationROOT.transform.position;

			int previousClueInt = startClueInt;
			while (clues < m_data.EndClues)
			{
				// Skipping leaves the loop at once; the code after the loop snaps the slots to
				// EndClues.
				if (m_backgroundClicked == true)
				{
					break;
				}

				m_scoreAnimationROOT.animation.Play("GUI_instant_boxPulse");
				
				clues += clueFillPerSecond * Time.deltaTime;
				// Clamped so the last frame lands exactly on EndClues.
				if (clues > m_data.EndClues)
				{
					clues = m_data.EndClues;
				}

				int currentClueInt = Mathf.FloorToInt(clues);
				if (previousClueInt < currentClueInt)
				{
					Logging.Log("DoScoreSequence: Unlock next clue");

					m_controller.SendGameEvent (HOSGameEvent.CluesUnlockStarted);
					// Slot currentClueInt is marked full, and the next slot plays its unlock. A 2
					// second wait follows only when that unlock reports true.
					m_cluePanel.PlayBecameFullAnimation (currentClueInt);

					if (m_cluePanel.PlayUnlockingAnimation(currentClueInt + 1) == true)
					{
						// Can skip...
						if(m_backgroundClicked == true)
						{
							// Skipping here leaves before CluesUnlockFinished is sent and before
							// previousClueInt is advanced.
							break;
						}
						
						yield return new WaitForSeconds(2);
					}

					m_controller.SendGameEvent (HOSGameEvent.CluesUnlockFinished);

					previousClueInt = currentClueInt;
				}

				timeCounter -= Time.deltaTime;
				// timeCounter starts at 0, so a particle trail fires on the first frame and then
				// about once every 0.1 seconds. The += keeps any overshoot, so the rate does not
				// drift.
				if (timeCounter <= 0.0f)
				{
					Vector3 cluesPosition = m_cluePanel.GetCluePosition(currentClueInt + 1);

					timeCounter += 0.1f;
					mediator.TriggerScoreScreenClueParticleTrail(scorePosition + new Vector3(Random.Range(-0.15f, 0.15f), Random.Range(-0.05f, 0.05f), 0.0f), cluesPosition, 0.5f);
				}
				
				// Updates the slots with the fractional clue count so that the partly filled slot
				// shows progress.
				m_cluePanel.UpdateClueSlots(currentClueInt + 1, clues);
				
				yield return null;
			}

			if (m_data.WasAttemptingCluePieceChallenge)
			{
				if (m_data.ChallengeWasPassed == false)
				{
					// A failed clue piece challenge is reported only after the clue fill has
					// finished.
					m_controller.SendGameEvent (HOSGameEvent.CluePieceChallengeFailed);
				}
			}

			// This will round the counter off to the closest clue...
			int finalClueInt = Mathf.FloorToInt(m_data.EndClues);
			// Runs whether the loop completed or was skipped. For example, EndClues 3.2 updates
			// with index 4 and value 3.2.
			m_cluePanel.UpdateClueSlots(finalClueInt + 1, m_data.EndClues);

			// Replays the full animation for the final clue only if at least one whole clue was
			// gained. For example, 1.6 to 3.2 gains whole clues, but 1.6 to 1.9 does not.
			if (startClueInt < endClueInt)
			{
				m_cluePanel.PlayBecameFullAnimation (endClueInt);
			}

			m_scoreAnimationROOT.transform.localScale = Vector3.one;
			
			if (m_backgroundClicked == false)
			{
				yield return new WaitForSeconds(0.5f);
			}

			m_cluesAnimationROOT.transform.localScale = Vector3.one;

			m_controller.SendGameEvent (HOSGameEvent.GivingCluesFinished);
			
			// Fade in the detective to reveal the leaderboard
			Logging.Log("DoScoreSequence: Show detectives");
			m_detectivesROOT.SetActive(true);

			m_controller.SendGameEvent (HOSGameEvent.ShowLeaderboardStarted);
			
			// This loop waits on isPlaying for any clip, not on the named clip.
			if (m_scorePanelAnimationROOT.animation.Play("GUI_ResultsMoveRight"))
			{
				while (m_scorePanelAnimationROOT.animation.isPlaying)
				{	
					if(m_backgroundClicked == true)
					{
						break;
					}
					
					yield return null;
				}
			}
			
			if (m_backgroundClicked == false)
			{
				yield return new WaitForSeconds(0.5f);
			}
			
			// Fade in the leaderboard
			Logging.Log("DoScoreSequence: Show leaderboard");
			// The leaderboard objects come from the round data. The 2 second wait after Reveal
			// ignores the skip flag.
			m_data.LeaderboardROOT.SetActive (true);
			m_data.LeaderboardScreen.Reveal ();
			
			// Wait a while and allow for skipping (or timeout) before proceeding
			yield return new WaitForSeconds(2.0f);

			m_controller.SendGameEvent (HOSGameEvent.ShowLeaderboardFinished);
			
			// Bit of a hack but make sure everything is at the correct state
			yield return null;
			
			// Check state of results and whether we may want to share. Do this now as we are where we were...
			SingletonManager.Get<SocialManager>().TakeScreenshotForPosting(ResultScreenshotUniqueId);
			if (m_passiveHOSPlayedGameShare != null)
			{
				m_passiveHOSPlayedGameShare.SetOverrideScreenshotUniqueIdentifier(ResultScreenshotUniqueId);
			}
			
			yield return null;

			// Something counts as interesting when there is a new high score, when other players
			// were passed, or when the player tops a leaderboard with at least one other entry.
			bool hasSomethingInterstingHappened = false;
			if (m_data.IsNewHighScore)
			{
				hasSomethingInterstingHappened = true;
			}
			else if (m_data.OtherPlayersPassed.Count > 0)
			{
				hasSomethingInterstingHappened = true;
			}
			else if (m_data.Leaderboard.Count > 1 && m_data.Leaderboard[ 0 ].UserProfile.IsPlayer)
			{
				hasSomethingInterstingHappened = true;
			}

			// The prompt is suppressed until enough rounds have passed. For example, with a
			// threshold of 3 and 2 rounds played, no prompt appears.
			if (saveGame.RoundsPlayedSinceLastShare < settingData.NumberOfRoundsBeforeExplicitShare)
			{
				hasSomethingInterstingHappened = false;
			}

			if (hasSomethingInterstingHappened)
			{
				// The counter is cleared before the prompt, so the next prompt needs the full
				// number of rounds again.
				saveGame.ClearRoundsPlayedSinceLastShare ();

				yield return StartCoroutine (ShareSomethingInterestingHappenedCoroutine (mediator));
			}

			Logging.Log("DoScoreSequence: show share buttons");
			if (m_shareButtons != null)
			{
				m_shareButtons.SetActive(true);
			}

			Logging.Log("DoScoreSequence: show continue button");
			// Shows the share buttons first and the continue row last, so continuing is offered
			// only after everything else.
			ShowContinueButton();
		}

		private IEnumerator ShareSomethingInterestingHappenedCoroutine(HOSMediator mediator)
		{
			// Delay rendering of the web camera image by one more frame...
			yield return null;

			// The branch order matches the test in DoScoreSequence, so the post type matches the
			// reason that passed. The leaderboard-top case is reached as the final else.
			m_controller.SendGameEvent (HOSGameEvent.GivingScoreFinished);

			// As we reach here we have passed the condition that has been evaluated above
			IExplicitSharePostToSocial explicitSharePostToSocial = null;
			if (m_data.IsNewHighScore)
			{
				explicitSharePostToSocial = new ExplicitOnInterestingResultNewHighscore(m_data.ScoreWithTimeBonusAndMultiplierApplied);
			}
			else if (m_data.OtherPlayersPassed.Count > 0)
			{
				// Only the first passed player is named. friendName stays empty if that id is not
				// in the leaderboard.
				System.Guid friendToFind = m_data.OtherPlayersPassed[ 0 ];

				string friendName = string.Empty;
				foreach(LeaderboardData friendLeaderboardEntry in m_data.Leaderboard)
				{
					if (friendLeaderboardEntry.UserProfile.UserId == friendToFind)
					{
						friendName = friendLeaderboardEntry.UserProfile.Name;
						break;
					}
				}

				explicitSharePostToSocial = new ExplicitOnInterestingResultPassedFriend(friendName);
			}
			else
			{
				explicitSharePostToSocial = new ExplicitOnInterestingResultScoreToppedLeaderboard();
			}

			mediator.InstantiateShareInterestingEventPopup();
			SocialExplicitShareDialog simpleShareYesNo = mediator.GetShareInterestingEventPopup();
			
			bool explicitShareFinished = false;
			// The dialog's callback sets a captured local flag. The loop below keeps the popup
			// open until that callback runs.
			simpleShareYesNo.Initialise(explicitSharePostToSocial, delegate()
			{
				explicitShareFinished = true;
			});
			
			while(explicitShareFinished == false)
			{
				yield return null;
			}
			
			mediator.DestroyShareInterestingEventPopup();

			m_controller.SendGameEvent (HOSGameEvent.GivingTimeBonusFinished);

			yield return null;
		}

		/// <summary>
		/// Builds a ChallengeRequestData from the save and game state, sends it to the challenged
		/// user, waits for the send callback, and then hands off to the succeeded or failed
		/// coroutine. Id takes the current FriendChallengeSentId before it is incremented, so each
		/// attempt, including a retry, uses the next id. A is set to the final score, B to -1, L to
		/// the location index and M to the game mode.
		/// </summary>
		private IEnumerator FriendChallengeSendCoroutine(HOSMediator mediator)
		{
			SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
			GameState gameState = SingletonManager.Get<GameState>();
			SocialManager socialManager = SingletonManager.Get<SocialManager>();
			Belviro.Social.SocialRequestManager socialRequestManager = SingletonManager.Get<Belviro.Social.SocialRequestManager> ();

			ChallengeRequestData data = new ChallengeRequestData();
			data.Id = saveGame.FriendChallengeSentId;
			data.A = m_data.ScoreWithTimeBonusAndMultiplierApplied;
			data.B = -1;
			data.L = saveGame.GetLocationIndex(saveGame.CurrentLocationName);
			data.M = (int)gameState.GameMode;

			saveGame.IncrementFriendChallengeSentId ();

			bool waitingForCallback = true;
			bool shouldShowSendSucceededPopup = false;

			// Both callback branches clear waitingForCallback and record the outcome in
			// shouldShowSendSucceededPopup.
			bool sendFriendChallengeRequestResult = socialRequestManager.SendFriendChallengeRequest(gameState.ChallengeUserProfile, data, delegate(bool result)
			                                                                                        {
																										if (result == true)
				                                                                                        {
																											shouldShowSendSucceededPopup = true;
																											waitingForCallback = false;
																										}
				                                                                                        else
				                                                                                        {
																											shouldShowSendSucceededPopup = false;
																											waitingForCallback = false;
				                                                                                        }
			                                                                                        });
			// A false return from the send marks the result as failed; the loop below still waits
			// for the callback.
			if (sendFriendChallengeRequestResult == false)
			{
				shouldShowSendSucceededPopup = false;
			}

			while (waitingForCallback == true)
			{
				yield return null;
			}
			
			// The follow-up coroutines are started, not yielded. DoScoreSequence waits on
			// m_waitingForFriendChallengeSendCoroutine instead.
			if (shouldShowSendSucceededPopup == true)
			{
				StartCoroutine (FriendChallengeSendSucceededCoroutine (mediator));
			}
			else
			{
				m_friendChallengeSentId = -1;
				StartCoroutine (FriendChallengeSendFailedCoroutine (mediator));
			}
		}

		/// <summary>
		/// Shows who was challenged, where and with what target score, waits for the OK or continue
		/// button, and then clears the send flag so that DoScoreSequence resumes.
		/// </summary>
		private IEnumerator FriendChallengeSendSucceededCoroutine(HOSMediator mediator)
		{
			m_controller.SendGameEvent (HOSGameEvent.GivingScoreFinished);

			mediator.InstantiateFriendChallengeSentPopup();

			FriendChallengeSentPopup friendChallengeSent = mediator.GetFriendChallengeSentPopup();
			
			GameState gameState = SingletonManager.Get<GameState>();
			friendChallengeSent.SetProfilePicture(gameState.ChallengeUserProfile);
			friendChallengeSent.SetProfileNameLabelText(gameState.ChallengeUserProfile.Name);
			friendChallengeSent.SetLocationLabelTextLocalised(mediator.GetLocationDisplayName());
			friendChallengeSent.SetChallengeLabelTextLocalisedWithSubstitution("GUI_FriendChallenge_DescriptionGoalScore", m_data.ScoreWithTimeBonusAndMultiplierApplied.ToString("#,0"));
			friendChallengeSent.SetupGameModeIcon(gameState.GameMode);
			
			m_waitingForFriendChallengeButtonPress = true;
			
			while (m_waitingForFriendChallengeButtonPress == true)
			{
				yield return null;
			}

			mediator.DestroyFriendChallengeSentPopup();

			m_controller.SendGameEvent (HOSGameEvent.GivingTimeBonusFinished);

			m_waitingForFriendChallengeSendCoroutine = false;
		}
		
		/// <summary>
		/// Shows the request-failed popup and waits for try-again or cancel. Cancel releases
		/// DoScoreSequence; try-again starts a new send while the send flag stays set.
		/// </summary>
		private IEnumerator FriendChallengeSendFailedCoroutine(HOSMediator mediator)
		{
			mediator.InstantiateSocialRequestFailedPopup();
			
			m_waitingForFriendChallengeButtonPress = true;
			
			m_errorDialogCancelPressed = false;
			m_errorDialogTryAgainPressed = false;
			
			while (m_waitingForFriendChallengeButtonPress == true)
			{
				yield return null;
			}
			
			// The assert checks that the button which cleared the wait was one of the two error
			// buttons.
			DebugUtils.Assert(m_errorDialogCancelPressed == true || m_errorDialogTryAgainPressed == true, "Somehow managed to press a button without pressing one of the buttons that was expected!");
			mediator.DestroySocialRequestFailedPopup();
			
			yield return new WaitForSeconds(0.5f); // Give the HOSMediator the opportunity to clear out before any new popups are created!
			
			if (m_errorDialogCancelPressed == true)
			{
				m_waitingForFriendChallengeSendCoroutine = false;
			}
			else if (m_errorDialogTryAgainPressed == true)
			{
				StartCoroutine(FriendChallengeSendCoroutine(mediator));
			}
		}

		/// <summary>
		/// Reuses the incoming challenge request's own data object and writes this round's score
		/// into B. FriendChallengeResponseSucceededCoroutine later reads that same object back.
		/// </summary>
		private IEnumerator FriendChallengeResponseCoroutine(HOSMediator mediator)
		{
			GameState gameState = SingletonManager.Get<GameState>();
			SocialManager socialManager = SingletonManager.Get<SocialManager>();
			Belviro.Social.SocialRequestManager socialRequestManager = SingletonManager.Get<Belviro.Social.SocialRequestManager> ();

			ChallengeRequestData data = gameState.ChallengeSocialRequest.ChallengeRequestData;
			data.B = m_data.ScoreWithTimeBonusAndMultiplierApplied;
			bool waitingForCallback = true;
			bool shouldShowSendSucceededPopup = false;

			bool sendFriendChallengeResponseResult = socialRequestManager.SendFriendChallengeResponse(gameState.ChallengeSocialRequest, data, delegate(bool result)
			                                                                                          {
																										if (result == true)
				                                                                                          {
																											shouldShowSendSucceededPopup = true;
																											waitingForCallback = false;
																										}
				                                                                                          else
				                                                                                          {
																											shouldShowSendSucceededPopup = false;
																											waitingForCallback = false;
				                                                                                          }
			                                                                                          });
			if (sendFriendChallengeResponseResult == false)
			{
				shouldShowSendSucceededPopup = false;
			}

			while (waitingForCallback == true)
			{
				yield return null;
			}
			
			// As in the send flow, the outcome coroutine is started rather than yielded, and it
			// clears m_waitingForFriendChallengeResponseCoroutine.
			if (shouldShowSendSucceededPopup == true)
			{
				StartCoroutine (FriendChallengeResponseSucceededCoroutine (mediator));
			}
			else
			{
				StartCoroutine (FriendChallengeResponseFailedCoroutine (mediator));
			}
		}

		/// <summary>
		/// Each guard below clears the response flag and destroys the popup, so DoScoreSequence
		/// continues without results when any needed object is missing. Rewards are given only
		/// after the continue press.
		/// </summary>
		private IEnumerator FriendChallengeResponseSucceededCoroutine(HOSMediator mediator)
		{
			m_controller.SendGameEvent (HOSGameEvent.GivingScoreFinished);

			mediator.InstantiateFriendChallengeResultsPopup ();
			
			FriendChallengeResultsPopup friendChallengeResults = mediator.GetFriendChallengeResultsPopup();
			
			GameState gameState = SingletonManager.Get<GameState>();
			if (gameState == null)
			{
				m_waitingForFriendChallengeResponseCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}
			
			if (gameState.ChallengeSocialRequest == null)
			{
				m_waitingForFriendChallengeResponseCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}
			
			if (gameState.ChallengeSocialRequest.From == null)
			{
				m_waitingForFriendChallengeResponseCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}
			
			ChallengeRequestData challengeResponseData = gameState.ChallengeSocialRequest.ChallengeRequestData;
			if (challengeResponseData == null)
			{
				m_waitingForFriendChallengeResponseCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}
			
			SocialManager socialManager = SingletonManager.Get<SocialManager>();
			if (socialManager == null)
			{
				m_waitingForFriendChallengeResponseCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}
			
			UserProfile playerProfile = socialManager.GetUserProfileFor(socialManager.UserId);
			if (playerProfile == null)
			{
				m_waitingForFriendChallengeResponseCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}
			
			// Show the popup...
			friendChallengeResults.SetUserProfilePicture(playerProfile);
			friendChallengeResults.SetUserProfileNameLabelText(playerProfile.Name);
			friendChallengeResults.SetUserResultsLabelTextLocalisedWithSubstitution("GUI_ChallengeResults_Score", m_data.ScoreWithTimeBonusAndMultiplierApplied.ToString("#,0"));
			
			friendChallengeResults.SetFriendProfilePicture(gameState.ChallengeSocialRequest.From);
			friendChallengeResults.SetFriendProfileNameLabelText(gameState.ChallengeSocialRequest.From.Name);
			friendChallengeResults.SetFriendResultsLabelTextLocalisedWithSubstitution("GUI_ChallengeResults_Score", challengeResponseData.A.ToString("#,0"));
			
			// The player must beat A strictly, so a tie loses. For example, 1,500 against 1,500 is
			// a loss.
			bool wonChallenge = m_data.ScoreWithTimeBonusAndMultiplierApplied > challengeResponseData.A;

			friendChallengeResults.ShowYouWinOrLose (wonChallenge);
			
			string locationName = string.Empty;
			// L gives a location name only when it is inside MapMediator.Locations; otherwise the
			// name stays empty.
			if (MapMediator.Locations.Count > challengeResponseData.L && challengeResponseData.L >= 0)
			{
				locationName = MapMediator.Locations[challengeResponseData.L];
			}
			
			friendChallengeResults.SetupShareInformation(wonChallenge, challengeResponseData.A, challengeResponseData.B, challengeResponseData.Id, playerProfile, gameState.ChallengeSocialRequest.From, locationName);
			friendChallengeResults.StartTakeScreenshot ();

			if (wonChallenge)
			{
				m_controller.SendGameEvent (ChallengeGameEvent.FriendChallengePassed);
			}
			else
			{
				m_controller.SendGameEvent (ChallengeGameEvent.FriendChallengeFailed);
			}
			
			m_waitingForFriendChallengeButtonPress = true;
			
			while (m_waitingForFriendChallengeButtonPress == true)
			{
				yield return null;
			}
			
			SettingData settingData = SingletonManager.Get<SettingData>();
			if (wonChallenge)
			{
				// Get save data
				SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
				// Each outcome adds its coin amount from SettingData. A win also marks the
				// location with index L as won.
				saveGame.IncreasePremiumCurrency(settingData.FriendChallengeCoinsForWin, true);
				saveGame.SetHasWonFriendChallengeAtLocationByIndex(challengeResponseData.L);
			}
			else
			{
				SingletonManager.Get<SaveGameBehaviour>().Data.IncreasePremiumCurrency(settingData.FriendChallengeCoinsForLose, true);
			}
			
			mediator.DestroyFriendChallengeResultsPopup();

			m_controller.SendGameEvent (HOSGameEvent.GivingTimeBonusFinished);
			
			m_waitingForFriendChallengeResponseCoroutine = false;
		}
		
		/// <summary>
		/// Same retry pattern as FriendChallengeSendFailedCoroutine, but try-again resends the
		/// response and cancel clears the response flag.
		/// </summary>
		private IEnumerator FriendChallengeResponseFailedCoroutine(HOSMediator mediator)
		{
			mediator.InstantiateSocialRequestFailedPopup();
			
			m_waitingForFriendChallengeButtonPress = true;
			
			m_errorDialogCancelPressed = false;
			m_errorDialogTryAgainPressed = false;
			
			while (m_waitingForFriendChallengeButtonPress == true)
			{
				yield return null;
			}
			
			DebugUtils.Assert(m_errorDialogCancelPressed == true || m_errorDialogTryAgainPressed == true, "Somehow managed to press a button without pressing one of the buttons that was expected!");
			mediator.DestroySocialRequestFailedPopup();
			
			yield return new WaitForSeconds(0.5f); // Give the HOSMediator the opportunity to clear out before any new popups are created!
			
			if (m_errorDialogCancelPressed == true)
			{
				m_waitingForFriendChallengeResponseCoroutine = false;
			}
			else if (m_errorDialogTryAgainPressed == true)
			{
				StartCoroutine(FriendChallengeResponseCoroutine(mediator));
			}
			
			yield break;
		}

		/// <summary>
		/// Mirrors the friend response results, but takes the outcome from
		/// m_data.ChallengeWasPassed instead of comparing scores. It waits on its own button flag
		/// and does not mark any location.
		/// </summary>
		private IEnumerator CharacterChallengeResultsCoroutine(HOSMediator mediator)
		{
			m_controller.SendGameEvent (HOSGameEvent.GivingScoreFinished);

			mediator.InstantiateFriendChallengeResultsPopup ();
			
			FriendChallengeResultsPopup characterChallengeResults = mediator.GetFriendChallengeResultsPopup();
			
			GameState gameState = SingletonManager.Get<GameState>();
			if (gameState == null)
			{
				m_waitingForCharacterChallengeResultsCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}

			SocialManager socialManager = SingletonManager.Get<SocialManager>();
			if (socialManager == null)
			{
				m_waitingForCharacterChallengeResultsCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}
			
			UserProfile playerProfile = socialManager.GetUserProfileFor(socialManager.UserId);
			if (playerProfile == null)
			{
				m_waitingForCharacterChallengeResultsCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}

			if (gameState.ChallengeSocialRequest == null)
			{
				m_waitingForCharacterChallengeResultsCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}
			
			if (gameState.ChallengeSocialRequest.From == null)
			{
				m_waitingForCharacterChallengeResultsCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}
			
			ChallengeRequestData challengeResponseData = gameState.ChallengeSocialRequest.ChallengeRequestData;
			if (challengeResponseData == null)
			{
				m_waitingForCharacterChallengeResultsCoroutine = false;
				mediator.DestroyFriendChallengeResultsPopup ();
				yield break;
			}

			// Show the popup...
			characterChallengeResults.SetUserProfilePicture(playerProfile);
			characterChallengeResults.SetUserProfileNameLabelText(playerProfile.Name);
			
			characterChallengeResults.SetFriendProfilePicture(gameState.ChallengeSocialRequest.From);
			characterChallengeResults.SetFriendProfileNameLabelText(gameState.ChallengeSocialRequest.From.Name);
			
			// An A of 0 selects the score text key; any other value selects the item-count key.
			// Both show ChallengeGot against ChallengeTarget.
			if (challengeResponseData.A == 0)
			{
				characterChallengeResults.SetUserResultsLabelTextLocalisedWithSubstitution("GUI_ChallengeResults_Score", m_data.ChallengeGot.ToString("#,0"));
				characterChallengeResults.SetFriendResultsLabelTextLocalisedWithSubstitution("GUI_ChallengeResults_Score", m_data.ChallengeTarget.ToString("#,0"));
			}
			else
			{
				characterChallengeResults.SetUserResultsLabelTextLocalisedWithSubstitution("GUI_ChallengeResults_NoOfItems", m_data.ChallengeGot.ToString("#,0"));
				characterChallengeResults.SetFriendResultsLabelTextLocalisedWithSubstitution("GUI_ChallengeResults_NoOfItems", m_data.ChallengeTarget.ToString("#,0"));
			}
			
			characterChallengeResults.ShowYouWinOrLose(m_data.ChallengeWasPassed);

			if (m_data.ChallengeWasPassed)
			{
				m_controller.SendGameEvent (ChallengeGameEvent.CharacterChallengePassed);
			}
			else
			{
				m_controller.SendGameEvent (ChallengeGameEvent.CharacterChallengeFailed);
			}

			m_waitingForCharacterChallengeButtonPress = true;
			
			while (m_waitingForCharacterChallengeButtonPress == true)
			{
				yield return null;
			}
			
			SettingData settingData = SingletonManager.Get<SettingData>();
			if (m_data.ChallengeWasPassed)
			{
				// Get save data
				SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
				// Uses the friend challenge coin amounts from SettingData for both outcomes.
				saveGame.IncreasePremiumCurrency(settingData.FriendChallengeCoinsForWin, true);
			}
			else
			{
				SingletonManager.Get<SaveGameBehaviour>().Data.IncreasePremiumCurrency(settingData.FriendChallengeCoinsForLose, true);
			}
			
			mediator.DestroyFriendChallengeResultsPopup();

			m_controller.SendGameEvent (HOSGameEvent.GivingTimeBonusFinished);
			
			m_waitingForCharacterChallengeResultsCoroutine = false;
		}

		#endregion // Private Methods

		//--------------------------------------------------
		#region Animation Helpers
		
		/// <summary>
		/// Fades the clue panel in.
		/// </summary>
		private IEnumerator FadeCluePanelIn()
		{
			// Starting the fade by name passes the parameters as its single object argument.
			// Yielding on it waits until the fade ends, either finished or skipped.
			FadeObjectParameters parameters = new FadeObjectParameters
			{
				Duration = FadeDuration,
				FadeIn = true,
				ObjectToFade = m_cluePanel.gameObject
			};
			
			yield return StartCoroutine("FadeObjectInOrOut", parameters);
		}
		
		private IEnumerator FadeScoreBonusIn()
		{
			FadeObjectParameters parameters = new FadeObjectParameters
			{
				Duration = FadeDuration,
				FadeIn = true,
				ObjectToFade = m_scoreBonusLabel.gameObject
			};
			
			yield return StartCoroutine("FadeObjectInOrOut", parameters);
		}

		private IEnumerator FadeScoreBonusOut()
		{
			// FadeIn is left at its default of false, so this fades out and then deactivates the
			// label.
			FadeObjectParameters parameters = new FadeObjectParameters
			{
				Duration = FadeDuration,
				ObjectToFade = m_scoreBonusLabel.gameObject
			};
			
			yield return StartCoroutine("FadeObjectInOrOut", parameters);
		}

		private IEnumerator FadeTimeBonusIn()
		{
			FadeObjectParameters parameters = new FadeObjectParameters
			{
				Duration = FadeDuration,
				FadeIn = true,
				ObjectToFade = m_timeBonusLabel.gameObject
			};
			
			yield return StartCoroutine("FadeObjectInOrOut", parameters);
		}
		
		private IEnumerator FadeTimeBonusOut()
		{
			FadeObjectParameters parameters = new FadeObjectParameters
			{
				Duration = FadeDuration,
				ObjectToFade = m_timeBonusLabel.gameObject
			};
			
			yield return StartCoroutine("FadeObjectInOrOut", parameters);
		}

		/// <summary>
		/// Start value, end value and duration for one counting phase of CountScoreUpTo.
		/// </summary>
		private class CountScoreData
		{
			public int StartScore;
			public int EndScore;
			public float DurationInSeconds;
		}

		/// <summary>
		/// Loops until it is stopped, firing one trail near the score box every
		/// triggerTimePerParticle seconds. The array order is mediator, isTimeBonus, trigger
		/// interval, move time.
		/// </summary>
		private IEnumerator SendScoreParticles(object[] parameters)
		{
			HOSMediator mediator = (HOSMediator)parameters[0];
			bool isTimeBonus = (bool)parameters[1];
			float triggerTimePerParticle = (float)parameters[2];
			float moveTimePerParticle = (float)parameters[3];

			while (true)
			{
				Vector3 scorePosition = m_scoreAnimationROOT.transform.position;
				mediator.TriggerScoreScreenParticleTrail(isTimeBonus, scorePosition + new Vector3(Random.Range(-0.15f, 0.15f), Random.Range(-0.05f, 0.05f), 0.0f), moveTimePerParticle);

				yield return new WaitForSeconds(triggerTimePerParticle);
			}
		}

		/// <summary>
		/// Counts the label from StartScore to EndScore, with particles and a started event. The
		/// rate uses EndScore, not the difference: for example, 1,200 to 1,500 over 1 second rises
		/// at 1,500 per second and takes 0.2 seconds.
		/// </summary>
		private IEnumerator CountScoreUpTo(object parameter, HOSMediator mediator, bool isTimeBonus)
		{
			CountScoreData countScoreData = (CountScoreData)parameter;

			// EndScore is divided by a float, so the division is not integer division. A zero
			// duration gives an infinite rate, and the clamp reaches EndScore on the first frame.
			float scorePerSecond = countScoreData.EndScore / countScoreData.DurationInSeconds;
			
			// When skipped, there are no particles and no started event; only the final label set
			// below runs.
			if(m_backgroundClicked == false)
			{
				object[] parameters = new object[] { mediator, isTimeBonus, 0.1f, 0.5f }; // TimePerScoreParticle, TimeToReachEndMarker

				// Started by name so that the StopCoroutine by name below can end its endless
				// loop.
				StartCoroutine("SendScoreParticles", parameters);
				
				// This lead-in matches the 0.5 second particle move time passed above.
				yield return new WaitForSeconds(0.5f);

				if (isTimeBonus == false)
				{
					m_controller.SendGameEvent (HOSGameEvent.GivingScoreStarted);
				}
				else // Is time bonus...
				{
					m_controller.SendGameEvent (HOSGameEvent.GivingTimeBonusStarted);
				}
				
				float score = countScoreData.StartScore;
				while (score < countScoreData.EndScore)
				{
					if(m_backgroundClicked == true)
					{
						break;
					}
					
					score += scorePerSecond * Time.deltaTime;
					
					if (score > countScoreData.EndScore)
					{
						score = countScoreData.EndScore;
					}
					
					if (m_scoreLabel != null)
					{
						// The cast truncates, so 1,499.7 shows as "1,499".
						int intScore = (int)score;
						m_scoreLabel.text = intScore.ToString("#,0");
					}
					
					yield return null;
				}
				
				StopCoroutine("SendScoreParticles");
			}

			// Always writes the exact end value, whether counting finished, was skipped, or never
			// ran.
			float finalScore = countScoreData.EndScore;
			if (m_scoreLabel != null)
			{
				int intScore = (int)finalScore;
				m_scoreLabel.text = intScore.ToString("#,0");
			}
		}

		/// <summary>
		/// Target object, duration and direction for FadeObjectInOrOut; FadeIn defaults to false.
		/// </summary>
		private class FadeObjectParameters
		{
			public GameObject ObjectToFade;
			public float Duration;
			public bool FadeIn;
		}
		
		/// <summary>
		/// Fades by alpha using a UIPanel if the object has one, otherwise a UIWidget on the object
		/// or the first one found in its children. With the skip flag set, a fade-in only activates
		/// the object and a fade-out only hides it.
		/// </summary>
		private IEnumerator FadeObjectInOrOut(object parameter)
		{
			FadeObjectParameters fadeObjectParameters = (FadeObjectParameters)parameter;
			
			float beginAlpha = 1.0f;
			float endAlpha = 0.0f;
			
			if (fadeObjectParameters.FadeIn == true)
			{
				beginAlpha = 0.0f;
				endAlpha = 1.0f;
			}

			UIWidget widget = null;
			UIPanel panel = fadeObjectParameters.ObjectToFade.GetComponent<UIPanel>();
			if (panel == null)
			{
				widget = fadeObjectParameters.ObjectToFade.GetComponent<UIWidget>();
				if (widget == null)
				{
					widget = fadeObjectParameters.ObjectToFade.GetComponentInChildren<UIWidget>();
				}
			}
			
			if (m_backgroundClicked == false)
			{
				if (panel == null)
				{
					if (widget != null)
					{
						widget.alpha = beginAlpha;
					}
				}
				else
				{
					panel.alpha = beginAlpha;
				}
				
				if(fadeObjectParameters.ObjectToFade.activeInHierarchy == false)
				{
					fadeObjectParameters.ObjectToFade.SetActive(true);
				}
				
				// Disabling the tween on a click freezes alpha where it is; the loop exits on the
				// next frame.
				TweenAlpha tween = TweenAlpha.Begin(fadeObjectParameters.ObjectToFade, fadeObjectParameters.Duration, endAlpha);
				
				while (tween.enabled == true)
				{
					if(m_backgroundClicked == true)
					{
						tween.enabled = false;
					}
					
					yield return null;
				}
			}
			else if (fadeObjectParameters.FadeIn == true)
			{
				if (fadeObjectParameters.ObjectToFade.activeInHierarchy == false)
				{
					fadeObjectParameters.ObjectToFade.SetActive (true);
				}
			}
			
			// After a fade-out the object is hidden and its alpha is restored to 1, so it is
			// opaque the next time it is shown.
			if (fadeObjectParameters.FadeIn == false)
			{
				fadeObjectParameters.ObjectToFade.SetActive(false);

				if (panel == null)
				{
					if (widget != null)
					{
						widget.alpha = beginAlpha;
					}
				}
				else
				{
					panel.alpha = beginAlpha;
				}
			}
		}
		
		#endregion // Animation Helpers

		//--------------------------------------------------
		#region Button Events
		
		public void OnShareButtonPressed()
		{
			// Every button handler first sends the generic button event and does nothing at all
			// before Initialise has set m_controller.
			if(m_controller != null)
			{
				m_controller.SendGameEvent (HOSGameEvent.GenericButtonPressed);
				m_controller.OnShareButtonPressed();
			}
		}
		
		public void OnConnectFBButtonPressed()
		{
			if(m_controller != null)
			{
				m_controller.SendGameEvent (HOSGameEvent.GenericButtonPressed);
				m_controller.OnConnectFBButtonPressed();
			}
		}
		
		public void OnInviteFriendsButtonPressed()
		{
			if(m_controller != null)
			{
				m_controller.SendGameEvent (HOSGameEvent.GenericButtonPressed);
				m_controller.OnInviteFriendsButtonPressed();
			}
		}

		public void OnSkipButtonPressed()
		{
			if(m_controller != null)
			{
				m_controller.SendGameEvent (HOSGameEvent.GenericButtonPressed);
				m_controller.OnSkipButtonPressed();
			}
		}
		
		public void OnReplayButtonPressed()
		{
			if(m_controller != null)
			{
				m_controller.SendGameEvent (HOSGameEvent.GenericButtonPressed);
				m_controller.OnReplayButtonPressed();
			}
		}

		/// <summary>
		/// Clears only the friend challenge button wait.
		/// </summary>
		public void OnFriendChallengeOKButtonClicked()
		{
			if(m_controller != null)
			{
				m_controller.SendGameEvent (HOSGameEvent.GenericButtonPressed);
				m_waitingForFriendChallengeButtonPress = false;
			}
		}

		/// <summary>
		/// Clears both the friend and character waits, because the results popup is shared by both
		/// flows.
		/// </summary>
		public void OnFriendOrCharacterChallengeContinueButtonClicked()
		{
			if(m_controller != null)
			{
				m_controller.SendGameEvent (HOSGameEvent.GenericButtonPressed);
				m_waitingForFriendChallengeButtonPress = false;
				m_waitingForCharacterChallengeButtonPress = false;
			}
		}
		
		/// <summary>
		/// Sets the outcome flag before the failed-request coroutine wakes, so it can choose to
		/// retry.
		/// </summary>
		public void OnErrorDialogTryAgainPressed()
		{
			if(m_controller != null)
			{
				m_controller.SendGameEvent (HOSGameEvent.GenericButtonPressed);
				m_waitingForFriendChallengeButtonPress = false;
				m_errorDialogTryAgainPressed = true;
			}
		}
		
		/// <summary>
		/// The failed-request coroutine reads this after its wait and releases DoScoreSequence.
		/// </summary>
		public void OnErrorDialogCancelPressed()
		{
			if(m_controller != null)
			{
				m_controller.SendGameEvent (HOSGameEvent.GenericButtonPressed);
				m_waitingForFriendChallengeButtonPress = false;
				m_errorDialogCancelPressed = true;
			}
		}

		#endregion // Button Events
		
		#endregion // Methods
	}
}
