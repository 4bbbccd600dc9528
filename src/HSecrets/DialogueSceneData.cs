namespace HSecrets
{
	using System;
	using System.Collections.Generic;
	using Belviro;
	using Belviro.Core;
	using Belviro.GameEvents;
	using Belviro.Localisation;
	using UnityEngine;

	/// <summary>
	/// Dialogue scene data class.
	/// </summary>
	public class DialogueSceneData : ScriptableObject
	{
		/// <summary>
		/// A character.
		/// </summary>
		[Serializable]
		public class Character
		{
			/// <summary>
			/// The character prefab.
			/// </summary>
			public GameObject CharacterPrefab;

			/// <summary>
			/// The character position
			/// </summary>
			public CharacterPosition CharacterPosition;
		}

		/// <summary>
		/// A dialogue line.
		/// </summary>
		[Serializable]
		public class DialogueLine
		{
			/// <summary>
			/// The identifier of the character to speak line for option A.
			/// </summary>
			public CharacterIdentifier CharacterIdentifierOptionA;

			/// <summary>
			/// The identifier of the character to speak line for option B.
			/// </summary>
			public CharacterIdentifier CharacterIdentifierOptionB;

			/// <summary>
			/// The characters to show.
			/// </summary>
			public CharacterIdentifier[] CharactersToShow;

			/// <summary>
			/// The characters to hide.
			/// </summary>
			public CharacterIdentifier[] CharactersToHide;
		}

		/// <summary>
		/// Characters that have been instantiated and are in the scene.
		/// </summary>
		private class InstantiatedCharacter
		{
			/// <summary>
			/// The character data.
			/// </summary>
			public DialogueSceneCharacterData CharacterData;

			/// <summary>
			/// The character's position.
			/// </summary>
			public CharacterPosition CharacterPosition;
		}

		/// <summary>
		/// The dialogue scene identifier.
		/// </summary>
		[SerializeField] private string m_sceneIdentifier = string.Empty;

		/// <summary>
		/// An array of characters used by this scene.
		/// </summary>
		[SerializeField] private Character[] m_characters;

		/// <summary>
		/// An array of dialogue lines in this scene.
		/// </summary>
		[SerializeField] private DialogueLine[] m_dialogueLines;

		/// <summary>
		/// The index of the current dialogue line.
		/// </summary>
		private int m_currentDialogueLineIndex;

		/// <summary>
		/// The index of the last character to show.
		/// </summary>
		private int m_lastCharacterToShow;

		/// <summary>
		/// The text of the current line for option A.
		/// </summary>
		private string m_currentFullDialogueStringA = string.Empty;

		/// <summary>
		/// The text of the current line for option B.
		/// </summary>
		private string m_currentFullDialogueStringB = string.Empty;

		/// <summary>
		/// A list of characters that are instantiated and in the scene.
		/// </summary>
		private List<InstantiatedCharacter> m_instantiatedCharacters = new List<InstantiatedCharacter>();

		/// <summary>
		/// The character currently speaking.
		/// </summary>
		private InstantiatedCharacter m_currentCharacter;

		/// <summary>
		/// Whether the dialogue is finished.
		/// </summary>
		private bool m_isFinished;

		/// <summary>
		/// Whether Option B was chosen.
		/// </summary>
		private bool m_choseOptionB;

		/// <summary>
		/// Whether Option B is being shown.
		/// </summary>
		private bool m_showingOptionB;

		/// <summary>
		/// Whether all of the current dialogue line is visible.
		/// </summary>
		private bool m_isAllOfLineShown;

		/// <summary>
		/// Gets the scene identifier.
		/// </summary>
		/// <value>The scene identifier.</value>
		public string SceneIdentifier
		{
			get
			{
				return this.m_sceneIdentifier;
			}
		}

		/// <summary>
		/// Gets the index of the current dialogue line.
		/// </summary>
		/// <value>The index of the current dialogue line.</value>
		public int CurrentLineIndex
		{
			get
			{
				return this.m_currentDialogueLineIndex;
			}
		}

		/// <summary>
		/// Gets a value indicating whether Option B was chosen.
		/// </summary>
		/// <value><c>true</c> if choose option B; otherwise, <c>false</c>.</value>
		public bool ChoseOptionB
		{
			get
			{
				return this.m_choseOptionB;
			}
		}

		/// <summary>
		/// Restart the instance.
		/// </summary>
		/// <param name="mediator">Mediator.</param>
		public void Restart(DialogueSceneMediator mediator)
		{
			this.m_isFinished = false;
			this.m_choseOptionB = false;

			// The start event is sent before line 0 sets up its own line event. Both are sent
			// while the line index is still whatever it was before the restart.
			this.SendGameEvent(DialogueSceneGameEvent.DialogueSceneStarted, mediator);

			this.InstantiateCharacters(mediator);
			this.SetDialogueLineIndex(0, mediator);
		}

		/// <summary>
		/// Called when the dialogue scene is finished.
		/// </summary>
		/// <param name="mediator">Mediator.</param>
		public void OnFinished(DialogueSceneMediator mediator)
		{
			// The button sound is sent before the finished event.
			this.SendGameEvent(DialogueSceneGameEvent.ToadButtonPressed, mediator);
			this.SendGameEvent(DialogueSceneGameEvent.DialogueSceneFinished, mediator);
		}

		/// <summary>
		/// Determines whether this instance is showing player options.
		/// </summary>
		/// <returns><c>true</c> if this instance is showing player options; otherwise, <c>false</c>.</returns>
		public bool IsShowingPlayerOptions()
		{
			// When no speaker is found, the identifier is None, so a missing character never
			// counts as the player.
			var characterIsPlayer = this.GetCurrentCharacterIdentifier() == CharacterIdentifier.Player;
			var isBranchingDialogue = this.m_dialogueLines[this.m_currentDialogueLineIndex].CharacterIdentifierOptionB != CharacterIdentifier.None;

			return characterIsPlayer && isBranchingDialogue;
		}

		/// <summary>
		/// Choose option A.
		/// </summary>
		/// <param name="mediator">Mediator.</param>
		public void ChooseOptionA(DialogueSceneMediator mediator)
		{
			this.m_choseOptionB = false;
			// The choice is stored before advancing, because SetDialogueLineIndex reads
			// m_choseOptionB to pick the next line's variant.
			this.ShowNextLine(mediator);

			this.SendGameEvent(DialogueSceneGameEvent.ToadButtonPressed, mediator);
		}

		/// <summary>
		/// Choose option B.
		/// </summary>
		/// <param name="mediator">Mediator.</param>
		public void ChooseOptionB(DialogueSceneMediator mediator)
		{
			this.m_choseOptionB = true;
			this.ShowNextLine(mediator);

			this.SendGameEvent(DialogueSceneGameEvent.ToadButtonPressed, mediator);
		}

		/// <summary>
		/// Determines whether the dialogue is finished.
		/// </summary>
		/// <returns><c>true</c> if this instance is finished; otherwise, <c>false</c>.</returns>
		public bool IsFinished()
		{
			return this.m_isFinished;
		}

		/// <summary>
		/// Reveal a new character of the current line.
		/// </summary>
		/// <param name="mediator">Mediator.</param>
		public void RevealNextCharacter(DialogueSceneMediator mediator)
		{
			if (this.m_isAllOfLineShown == true)
			{
				return;
			}

			// The reveal starts at index 0, which SetDialogueLineIndex shows at once. So the first
			// call reveals the second character.
			this.m_lastCharacterToShow++;

			// Only make dialogue sounds if it's the player speaking
			if (this.GetCurrentCharacterPosition() == CharacterPosition.Middle)
			{
				this.SendGameEvent(DialogueSceneGameEvent.PlayerDialogueCharacterTyped, mediator);
			}

			// Lengths are last valid indexes, so an empty string gives -1. The line ends only once
			// the reveal has passed the end of both strings.
			var lengthA = this.m_currentFullDialogueStringA.Length - 1;
			var lengthB = this.m_currentFullDialogueStringB.Length - 1;

			if (this.m_lastCharacterToShow >= lengthA && this.m_lastCharacterToShow >= lengthB)
			{
				// The index is clamped to the longer string, so GetDialogueText never reads past
				// the shown text. GetTextOptionA and GetTextOptionB clamp the shorter one
				// themselves.
				this.m_lastCharacterToShow = lengthA;
				if (lengthB > lengthA)
				{
					this.m_lastCharacterToShow = lengthB;
				}

				this.OnLineFinished(mediator);
			}
		}

		/// <summary>
		/// Skips the reveal of characters and shows the full line.
		/// </summary>
		/// <param name="mediator">Mediator.</param>
		public void SkipReveal(DialogueSceneMediator mediator)
		{
			var lengthA = this.m_currentFullDialogueStringA.Length - 1;
			var lengthB = this.m_currentFullDialogueStringB.Length - 1;

			this.m_lastCharacterToShow = lengthA;
			if (lengthB > lengthA)
			{
				this.m_lastCharacterToShow = lengthB;
			}

			this.OnLineFinished(mediator);
		}

		/// <summary>
		/// Moves to the next line.
		/// </summary>
		/// <param name="mediator">Mediator.</param>
		/// <param name="soundToad">Whether to play the toad sound.</param>
		public void MoveToNextLine(DialogueSceneMediator mediator, bool soundToad)
		{
			if (soundToad)
			{
				this.SendGameEvent(DialogueSceneGameEvent.ToadButtonPressed, mediator);
			}

			this.SendGameEvent(DialogueSceneGameEvent.NextLineBegins, mediator);
			this.ShowNextLine(mediator);
		}

		/// <summary>
		/// Determines whether all of the current line is shown.
		/// </summary>
		/// <returns><c>true</c> if all of the current line is shown; otherwise, <c>false</c>.</returns>
		public bool IsAllOfLineShown()
		{
			return this.m_isAllOfLineShown;
		}

		/// <summary>
		/// Gets the dialogue text to show.
		/// </summary>
		/// <returns>The dialogue string.</returns>
		public string GetDialogueText()
		{
			if (this.IsShowingPlayerOptions() == false)
			{
				// m_lastCharacterToShow is a zero-based inclusive index, so Substring needs +1. A
				// string of length 0 gives Substring(0, 1) and throws.
				return this.m_showingOptionB ? this.m_currentFullDialogueStringB.Substring(0, this.m_lastCharacterToShow + 1) : this.m_currentFullDialogueStringA.Substring(0, this.m_lastCharacterToShow + 1);
			}

			var line = string.Empty;

			return line;
		}

		/// <summary>
		/// Gets the text for option A.
		/// </summary>
		/// <returns>The text option a.</returns>
		public string GetTextOptionA()
		{
			// The index is capped to this string's length because the shared reveal index follows
			// the longer of the two replies.
			var lastChar = this.m_lastCharacterToShow;
			var maxLength = this.m_currentFullDialogueStringA.Length - 1;
			if (maxLength < lastChar)
			{
				lastChar = maxLength;
			}

			return this.m_currentFullDialogueStringA.Substring(0, lastChar + 1);
		}

		/// <summary>
		/// Gets the text for option B.
		/// </summary>
		/// <returns>The text option b.</returns>
		public string GetTextOptionB()
		{
			var lastChar = this.m_lastCharacterToShow;
			var maxLength = this.m_currentFullDialogueStringB.Length - 1;
			if (maxLength < lastChar)
			{
				lastChar = maxLength;
			}

			return this.m_currentFullDialogueStringB.Substring(0, lastChar + 1);
		}

		/// <summary>
		/// Gets the position of the current character.
		/// </summary>
		/// <returns>The character position.</returns>
		public CharacterPosition GetCurrentCharacterPosition()
		{
			var currentCharacter = this.GetCurrentCharacter();
			if (currentCharacter == null)
			{
				return CharacterPosition.Unknown;
			}

			return currentCharacter.CharacterPosition;
		}

		/// <summary>
		/// Gets the name of the current character.
		/// </summary>
		/// <returns>The current character name.</returns>
		public string GetCurrentCharacterName()
		{
			var currentCharacter = this.GetCurrentCharacter();
			if (currentCharacter == null)
			{
				return "UNKNOWN";
			}

			return this.GetLocalisedText(currentCharacter.CharacterData.NameKey);
		}

		/// <summary>
		/// Gets the localised text for a key.
		/// </summary>
		/// <param name="textKey">Text key.</param>
		/// <returns>The localised text.</returns>
		private string GetLocalisedText(string textKey)
		{
			var localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			return localisationBehaviour.GetText(textKey);
		}

		/// <summary>
		/// Instantiates all the characters.
		/// </summary>
		/// <param name="mediator">Mediator.</param>
		private void InstantiateCharacters(DialogueSceneMediator mediator)
		{
			foreach (var character in this.m_characters)
			{
				GameObject instantiatedCharacter = null;

				switch (character.CharacterPosition)
				{
					case CharacterPosition.Left:
						instantiatedCharacter = mediator.InstantiateCharacterLeft(character.CharacterPrefab);
						break;
					case CharacterPosition.Right:
						instantiatedCharacter = mediator.InstantiateCharacterRight(character.CharacterPrefab);
						break;
					case CharacterPosition.LeftMiddle:
						instantiatedCharacter = mediator.InstantiateCharacterLeftMiddle(character.CharacterPrefab);
						break;
					case CharacterPosition.RightMiddle:
						instantiatedCharacter = mediator.InstantiateCharacterRightMiddle(character.CharacterPrefab);
						break;
					case CharacterPosition.Middle:
						instantiatedCharacter = mediator.InstantiateCharacterMiddle(character.CharacterPrefab);
						break;
				}

				var instantiatedData = new InstantiatedCharacter();
				instantiatedData.CharacterPosition = character.CharacterPosition;
				// The prefab must have a DialogueSceneCharacterData in its children. A position
				// with no case in the switch leaves instantiatedCharacter null, and the next lines
				// throw.
				instantiatedData.CharacterData = instantiatedCharacter.GetComponentInChildren<DialogueSceneCharacterData>();
				instantiatedData.CharacterData.Initialise();

				// Characters are only added here, so Restart without DestroyInstantiatedCharacters
				// leaves duplicates in the list. SetCurrentCharacter then picks the first match.
				this.m_instantiatedCharacters.Add(instantiatedData);
			}
		}

		/// <summary>
		/// Destroys the instantiated characters.
		/// </summary>
		/// <param name="mediator">Mediator.</param>
		public void DestroyInstantiatedCharacters(DialogueSceneMediator mediator)
		{
			// Each character's object is handed to the mediator, then its reference is cleared
			// before the list is emptied.
			foreach (var instantiatedCharacter in this.m_instantiatedCharacters)
			{
				mediator.DestroyInstantiatedCharacter(instantiatedCharacter.CharacterData.gameObject);
				instantiatedCharacter.CharacterData = null;
			}

			this.m_instantiatedCharacters.Clear();
		}

		/// <summary>
		/// Sets the index of the dialogue line to start showing.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="mediator">Mediator.</param>
		private void SetDialogueLineIndex(int index, DialogueSceneMediator mediator)
		{
			// After the last line, every advance does nothing, so ShowNextLine cannot index past
			// m_dialogueLines.
			if (this.m_isFinished == true)
			{
				return;
			}

			this.m_currentDialogueLineIndex = index;
			this.m_lastCharacterToShow = 0;
			this.m_isAllOfLineShown = false;

			// Option B is used only while the B choice is active and this line has a B speaker.
			// Otherwise the line falls back to option A, even if B was chosen.
			if (this.m_choseOptionB == true && this.m_dialogueLines[this.m_currentDialogueLineIndex].CharacterIdentifierOptionB != CharacterIdentifier.None)
			{
				this.SetCurrentCharacter(this.m_dialogueLines[this.m_currentDialogueLineIndex].CharacterIdentifierOptionB);

				this.m_currentFullDialogueStringA = string.Empty;
				this.m_currentFullDialogueStringB = this.GetLocalisedText(this.GetTextKey(false));
				this.m_showingOptionB = true;

				this.SendGameEvent(this.GetGameEventToTrigger(false), mediator);

				// Revert to option A unless the previous option B line was the player's or by the same speaker
				var lastIndex = index - 1;
				// When index is 0 this reads index -1 and throws. Only line 0 stays out of this
				// branch, because Restart clears m_choseOptionB before SetDialogueLineIndex(0).
				var lastIdentifier = this.m_dialogueLines[lastIndex].CharacterIdentifierOptionB;
				if (lastIdentifier != CharacterIdentifier.Player && lastIdentifier != this.m_dialogueLines[this.m_currentDialogueLineIndex].CharacterIdentifierOptionB)
				{
					this.m_choseOptionB = false;
				}
			}
			else
			{
				this.SetCurrentCharacter(this.m_dialogueLines[this.m_currentDialogueLineIndex].CharacterIdentifierOptionA);

				this.m_currentFullDialogueStringA = this.GetLocalisedText(this.GetTextKey(true));
				this.m_currentFullDialogueStringB = string.Empty;
				this.m_showingOptionB = false;

				this.SendGameEvent(this.GetGameEventToTrigger(true), mediator);
			}

			// A branching player line fills both strings so both replies can be revealed side by
			// side. This overwrites the single string set just above.
			if (this.IsShowingPlayerOptions() == true)
			{
				this.m_currentFullDialogueStringA = this.GetLocalisedText(this.GetTextKey(true));
				this.m_currentFullDialogueStringB = this.GetLocalisedText(this.GetTextKey(false));
			}

			this.ShowCharactersToShow();
			this.HideCharactersToHide();
			this.HighlightSpeakingCharacter();
		}

		/// <summary>
		/// Shows the characters to show.
		/// </summary>
		private void ShowCharactersToShow()
		{
			foreach (var characterIdToShow in this.m_dialogueLines[this.m_currentDialogueLineIndex].CharactersToShow)
			{
				foreach (var instantiatedCharacter in this.m_instantiatedCharacters)
				{
					if (instantiatedCharacter.CharacterData.CharacterIdentifier == characterIdToShow)
					{
						instantiatedCharacter.CharacterData.ShowCharacter();
					}
				}
			}
		}

		/// <summary>
		/// Hides the characters to hide.
		/// </summary>
		private void HideCharactersToHide()
		{
			foreach (var characterIdToHide in this.m_dialogueLines[this.m_currentDialogueLineIndex].CharactersToHide)
			{
				foreach (var instantiatedCharacter in this.m_instantiatedCharacters)
				{
					if (instantiatedCharacter.CharacterData.CharacterIdentifier == characterIdToHide)
					{
						instantiatedCharacter.CharacterData.HideCharacter();
					}
				}
			}
		}

		/// <summary>
		/// Highlights the speaking character.
		/// </summary>
		private void HighlightSpeakingCharacter()
		{
			foreach (var instantiatedCharacter in this.m_instantiatedCharacters)
			{
				if (instantiatedCharacter == this.m_currentCharacter)
				{
					instantiatedCharacter.CharacterData.BringCharacterToFront();
					instantiatedCharacter.CharacterData.StartSpeaking();
				}
				else
				{
					// Only characters at LeftMiddle and RightMiddle are flagged when pushed back.
					var isMiddleCharacter = instantiatedCharacter.CharacterPosition == CharacterPosition.LeftMiddle || instantiatedCharacter.CharacterPosition == CharacterPosition.RightMiddle;

					instantiatedCharacter.CharacterData.PushCharacterToBack(isMiddleCharacter);
					instantiatedCharacter.CharacterData.StopSpeaking();
				}
			}
		}

		/// <summary>
		/// Gets the text key for the current dialogue line.
		/// </summary>
		/// <returns>The text key.</returns>
		/// <param name="isOptionA">Whether this is option A.</param>
		private string GetTextKey(bool isOptionA)
		{
			// Handle the bug caused by replaying the tutorial (wrong scene loaded)
			if (this.m_sceneIdentifier == "ENG_Intro_Replay" && this.m_currentDialogueLineIndex == 0)
			{
				return "SUB_Tutorial_Intro_LN01_A";
			}
			else if (this.m_sceneIdentifier == "ENG_Intro_Replay")
			{
				var correctSceneIndentifier = "Tutorial_TrainStation_SC01";
				return string.Format("SUB_{0}_LN{1:00}_{2}", correctSceneIndentifier, this.m_currentDialogueLineIndex + 1, isOptionA == true ? "A" : "B");
			}

			// Keys are built from one-based, two-digit line numbers. For scene "X", index 0 and
			// option B give "SUB_X_LN01_B".
			return string.Format("SUB_{0}_LN{1:00}_{2}", this.m_sceneIdentifier, this.m_currentDialogueLineIndex + 1, isOptionA == true ? "A" : "B");
		}

		/// <summary>
		/// Gets the game event to trigger for the current line.
		/// </summary>
		/// <returns>The game event to trigger.</returns>
		/// <param name="isOptionA">Whether this option is option A or B.</param>
		private DialogueSceneGameEvent GetGameEventToTrigger(bool isOptionA)
		{
			// Each line owns two consecutive event values, starting at 5: line 0 gives 5 (A) and 6
			// (B), line 3 gives 11 (A) and 12 (B). The DialogueSceneGameEvent enum must keep this
			// layout for every line a scene can reach.
			var lineAEvent = ((int)DialogueSceneGameEvent.DialogueLine_01_A + (2 * this.m_currentDialogueLineIndex));
			var optionOffset = 0;
			if (isOptionA == false)
			{
				optionOffset = 1;
			}

			var eventToTrigger = (DialogueSceneGameEvent)(lineAEvent + optionOffset);
			return eventToTrigger;
		}

		/// <summary>
		/// Called when the line has finished.
		/// </summary>
		/// <param name="mediator">Mediator.</param>
		private void OnLineFinished(DialogueSceneMediator mediator)
		{
			// If there is no next line, mark as finished
			if (this.m_currentDialogueLineIndex >= this.m_dialogueLines.Length - 1)
			{
				this.m_isFinished = true;
			}

			this.m_isAllOfLineShown = true;

			// Only signal the end of the text if it's the player speaking
			if (this.GetCurrentCharacterPosition() == CharacterPosition.Middle)
			{
				this.SendGameEvent(DialogueSceneGameEvent.PlayerDialogueEndOfText, mediator);
			}
		}

		/// <summary>
		/// Shows the next line.
		/// </summary>
		/// <param name="mediator">Mediator.</param>
		private void ShowNextLine(DialogueSceneMediator mediator)
		{
			this.SetDialogueLineIndex(this.m_currentDialogueLineIndex + 1, mediator);
		}

		/// <summary>
		/// Sets the character that is speaking.
		/// </summary>
		/// <param name="characterIdentifier">The identifier of the character who is speaking.</param>
		private void SetCurrentCharacter(CharacterIdentifier characterIdentifier)
		{
			foreach (var instantiatedCharacter in this.m_instantiatedCharacters)
			{
				if (instantiatedCharacter.CharacterData.CharacterIdentifier == characterIdentifier)
				{
					this.m_currentCharacter = instantiatedCharacter;
					return;
				}
			}

			// With no matching identifier there is no current speaker, so every character is
			// pushed back and position lookups return Unknown.
			this.m_currentCharacter = null;
		}

		/// <summary>
		/// Gets the current character.
		/// </summary>
		/// <returns>The current character.</returns>
		private InstantiatedCharacter GetCurrentCharacter()
		{
			return this.m_currentCharacter;
		}

		/// <summary>
		/// Gets the identifier of the current character.
		/// </summary>
		/// <returns>The current character identifier.</returns>
		private CharacterIdentifier GetCurrentCharacterIdentifier()
		{
			var currentCharacter = this.GetCurrentCharacter();
			if (currentCharacter == null)
			{
				return CharacterIdentifier.None;
			}

			return currentCharacter.CharacterData.CharacterIdentifier;
		}

		/// <summary>
		/// Sends an event to a trigger box in the scene so that the Game Message Fabric can react.
		/// </summary>
		/// <param name="eventType">Event type.</param>
		/// <param name="mediator">Mediator.</param>
		private void SendGameEvent(Enum eventType, DialogueSceneMediator mediator)
		{
			// If the router is not ready, the event is dropped and only an assertion reports it,
			// so no reaction and no auto-advance follow.
			if (SingletonManager.IsReady<GameEventRouter>())
			{
				// The line index is captured when the event is sent, so FabricFinished can ignore
				// reactions that arrive after the dialogue has moved on.
				var lineIndex = this.m_currentDialogueLineIndex;

				SingletonManager.Get<GameEventRouter>().SendEvent(
					eventType,
					mediator.gameObject,
					new GameEventReceiver.ReactionFinishedHandler((double time) =>
					{
						// The reaction can arrive after the mediator has been destroyed, and
						// Unity's null check on the destroyed object stops the callback then.
						if (mediator != null && mediator.gameObject != null)
						{
							this.FabricFinished(time, eventType, lineIndex, mediator);
						}
					}),
					new object[0]
				);
			}
			else
			{
				DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
			}
		}

		/// <summary>
		/// Event called when Fabric reaction finished.
		/// </summary>
		/// <param name="time">Time at which the reaction occurred.</param>
		/// <param name="eventType">Event type.</param>
		/// <param name="lineIndex">Line index.</param>
		/// <param name="mediator">Mediator.</param>
		private void FabricFinished(double time, Enum eventType, int lineIndex, DialogueSceneMediator mediator)
		{
			var eventName = eventType.ToString();
			// The button sound's reaction must never stop speech or trigger auto-advance.
			if (eventName == "ToadButtonPressed")
			{
				return;
			}

			// A reaction from an earlier line must not stop the current speaker or skip the
			// current line.
			if (this.m_currentDialogueLineIndex != lineIndex)
			{
				return;
			}

			if (this.m_currentCharacter != null)
			{
				this.m_currentCharacter.CharacterData.StopSpeaking();
			}

			// Auto go to the next line if auto-scroll is enabled and the player can hear the voice over
			if (SingletonManager.Get<SettingData>().AllowDialogueAutoScroll && SingletonManager.Get<HardwareVolumeMeter>().CanPlayerHearVoiceOver())
			{
				mediator.AutomaticallyGoToNextLine();
			}
		}
	}
}
