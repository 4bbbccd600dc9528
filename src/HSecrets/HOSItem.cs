/*
 * A clickable hidden-object item that tracks its on-screen state, its reward and the times it
 * became active and was found. SetState shows or hides the GameObject, switches its collider and
 * stamps Time.time. OnClick records the find time and hands the item to the mediator, so
 * SetMediator must be called before any click. The reward category comes from a priority chain:
 * premium currency, then nonzero base score, then time boost, then combo boost. The sprite,
 * colour, text-key and floating-text methods all test the categories in that order.
 */
using UnityEngine;

namespace HSecrets
{
	public class HOSItem : MonoBehaviour
	{
		/// <summary>
		/// Hidden states deactivate the GameObject, and both shown states activate it. Only
		/// ShownAndActive also enables the collider.
		/// </summary>
		public enum State
		{
			HiddenAndUnused = 0,
			HiddenAndFound,
			ShownButInactive,
			ShownAndActive,
		}
		
		/// <summary>
		/// IsScoreItem goes by the base score, not by this type, so a NotScoreItem with a nonzero
		/// base score still counts as a score item.
		/// </summary>
		public enum ScoreType
		{
			NotScoreItem = 0,
			Score,
			BigScore,
			SuperScore,
			PremiumCurrency,
		}

		public bool IsToadLogo
		{
			set
			{
				m_isToadLogo = value;
			}
			get
			{
				return m_isToadLogo;
			}
		}
		
		public int ItemNumber
		{
			get {
				return m_itemNumber;
			}
		}
		
		public int ItemNumberInChain
		{
			get {
				return m_itemNumberInChain;
			}
		}
		
		public HOSNarratorLine NarratorLine
		{
			set {
				m_narratorLine = value;
			}
			get {
				return m_narratorLine;
			}
		}
		
		/// <summary>
		/// Empty means the name has not been worked out yet, and GetUniqueName fills it on first
		/// use.
		/// </summary>
		private string m_uniqueName = string.Empty;
		
		private HOSMediator m_mediator = null;
		
		private State m_state = State.HiddenAndUnused;
		
		/// <summary>
		/// Zero means the time was never recorded, and GetDurationForItemFind returns 0 in that
		/// case.
		/// </summary>
		private float m_itemActiveAt = 0.0f;
		private float m_itemFoundAt = 0.0f;

		/// <summary>
		/// -1 marks a number that has not been assigned.
		/// </summary>
		private int m_itemNumber = -1;
		private int m_itemNumberInChain = -1;
		/// <summary>
		/// For premium currency items this holds the currency amount rather than a score, so
		/// GetBaseScore returns 0 for them.
		/// </summary>
		private int m_baseScore = 0;
		private int m_timeBoost = 0;
		private int m_comboBoost = 0;
		
		private HOSNarratorLine m_narratorLine = null;
		
		private bool m_isToadLogo = false;
		private ScoreType m_scoreType = ScoreType.NotScoreItem;
		
		public void SetMediator(HOSMediator mediator) {
			m_mediator = mediator;
		}
		
		public void SetBaseScore(int baseScore, ScoreType scoreType) {
			m_baseScore = baseScore;
			m_scoreType = scoreType;
		}
		
		public bool IsBigScoreItem() {
			return (m_scoreType == ScoreType.BigScore);
		}
		
		public bool IsSuperScoreItem() {
			return (m_scoreType == ScoreType.SuperScore);
		}
		
		public bool IsPremiumCurrencyItem() {
			return (m_scoreType == ScoreType.PremiumCurrency);
		}
		
		public int GetBaseScore() {
			if (IsPremiumCurrencyItem()) {
				return 0;
			}
			return m_baseScore;
		}
		
		public int GetPremiumCurrencyAmount() {
			if (IsPremiumCurrencyItem()) {
				return m_baseScore;
			}
			return 0;
		}
		
		public void SetTimeBoost(int timeBoost) {
			m_timeBoost = timeBoost;
		}
		
		public int GetTimeBoost() {
			return m_timeBoost;
		}
		
		public void SetComboBoost(int comboBoost) {
			m_comboBoost = comboBoost;
		}
		
		public int GetComboBoost() {
			return m_comboBoost;
		}
		
		/// <summary>
		/// Each case sets visibility and collision together, so the item can only be clicked while
		/// it is ShownAndActive.
		/// </summary>
		public void SetState(State state)
		{
			m_state = state;

			switch (m_state)
			{
				case State.HiddenAndUnused:
				{
					Hide();
					EnableCollision(false);
				}
				break;
				
				case State.HiddenAndFound:
				{
					Hide();
					EnableCollision(false);
					
					// This overwrites any find time that OnClick already set.
					m_itemFoundAt = Time.time;
				}
				break;
				
				case State.ShownButInactive:
				{
					Show();
					EnableCollision(false);
					
					// Clearing the activation time means a find without reactivation gives a
					// duration of 0.
					m_itemActiveAt = 0.0f;
				}
				break;
				
				case State.ShownAndActive:
				{
					Show();
					EnableCollision(true);
					
					m_itemActiveAt = Time.time;
				}
				break;
			}
		}

		public void SetItemNumber(int itemNumber) {
			m_itemNumber = itemNumber;
		}
		
		public void SetItemNumberInChain(int itemNumber) {
			m_itemNumberInChain = itemNumber;
		}
		
		public bool IsFound() {
			return (m_state == State.HiddenAndFound);
		}
		
		public bool IsActive() {
			return (m_state == State.ShownAndActive);
		}
		
		private void Hide()
		{
			gameObject.SetActive(false);
		}

		private void Show()
		{
			gameObject.SetActive(true);
		}
		
		private void EnableCollision(bool enabled)
		{
			// Uses the GameObject's collider component, so the item needs one attached.
			gameObject.collider.enabled = enabled;
		}

		/// <summary>
		/// m_mediator stays null until SetMediator is called.
		/// </summary>
		private void OnClick()
		{
			m_itemFoundAt = Time.time;
			m_mediator.OnItemClicked(this, false);
		}
		
		/// <summary>
		/// Example: active at 10.0 and found at 13.5 returns 3.5. If either time is still 0, the
		/// result is 0.
		/// </summary>
		public float GetDurationForItemFind() {
			if (m_itemFoundAt > 0.0f && m_itemActiveAt > 0.0f) {
				return (m_itemFoundAt - m_itemActiveAt);
			}
			
			return 0.0f;
		}
		
		public float GetTimeItemWasFoundInSeconds()
		{
			return m_itemFoundAt;
		}
		
		public string GetUniqueName() {
			if (string.IsNullOrEmpty(m_uniqueName)) {						
				m_uniqueName = FastGUIHelper.WorkOutUniqueName(gameObject.name);
			}
			return m_uniqueName;
		}
		
		public string GetItemDisplaySpriteName() {
			// Premium is tested first, so a premium item with a nonzero base score gets yellow,
			// not blue.
			if (IsPremiumCurrencyItem()) {
				return "GUI_HOS_panelSelection_yellow";
			}
			else if (IsSuperScoreItem()) {
				return "GUI_HOS_panelSelection_white";
			}
			else if (IsBigScoreItem()) {
				return "GUI_HOS_panelSelection_purple";
			}
			else if (IsScoreItem()) {
				return "GUI_HOS_panelSelection_blue";
			}
			else if (IsTimeBoostItem()) {
				return "GUI_HOS_panelSelection_green";
			}
			else if (IsComboBoostItem()) {
				return "GUI_HOS_panelSelection_orange";
			}
			return string.Empty;
		}
		
		public Color GetItemDisplayTextColour() {
			if (IsPremiumCurrencyItem()) {
				// Channels are given as 0–255 and divided by 255 because Color takes values from 0
				// to 1.
				return new Color(159.0f / 255.0f, 108.0f / 255.0f, 11.0f / 255.0f, 1.0f); // selectionTextColoursYellow
			}
			else if (IsSuperScoreItem()) {
				return new Color(43.0f / 255.0f, 43.0f / 255.0f, 43.0f / 255.0f, 1.0f); // selectionTextColoursWhite
			}
			else if (IsBigScoreItem()) {
				return new Color(149.0f / 255.0f, 0.0f / 255.0f, 167.0f / 255.0f, 1.0f); // selectionTextColoursPurple
			}
			else if (IsScoreItem()) {
				return new Color(13.0f / 255.0f, 112.0f / 255.0f, 153.0f / 255.0f, 1.0f); // selectionTextColoursBlue
			}
			else if (IsTimeBoostItem()) {
				return new Color(32.0f / 255.0f, 109.0f / 255.0f, 55.0f / 255.0f, 1.0f); // selectionTextColoursGreen
			}
			else if (IsComboBoostItem()) {
				return new Color(188.0f / 255.0f, 68.0f / 255.0f, 2.0f / 255.0f, 1.0f); // selectionTextColoursOrange
			}
			// Items with no reward get white text, while the sprite and key methods return an
			// empty string.
			return Color.white;
		}
		
		public string GetItemDisplayTextKey() {
			if (IsPremiumCurrencyItem()) {
				return "HOS_SelectionPremiumCurrency";
			}
			else if (IsSuperScoreItem()) {
				return "HOS_SelectionSuperScore";
			}
			else if (IsBigScoreItem()) {
				return "HOS_SelectionBigScore";
			}
			else if (IsScoreItem()) {
				return "HOS_SelectionScore";
			}
			else if (IsTimeBoostItem()) {
				return "HOS_SelectionTime";
			}
			else if (IsComboBoostItem()) {
				return "HOS_SelectionMulti";
			}
			return string.Empty;
		}
		
		/// <summary>
		/// Premium items are excluded because their base score field holds the currency amount.
		/// </summary>
		public bool IsScoreItem() {
			if (IsPremiumCurrencyItem()) {
				return false;
			}
			else if (m_baseScore != 0) {
				return true;
			}
			return false;
		}
		
		public bool IsTimeBoostItem() {
			if (IsPremiumCurrencyItem()) {
				return false;
			}
			else if (IsScoreItem()) {
				return false;
			}
			else if (m_timeBoost != 0) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// The toad-logo check is only here, so a toad logo with a time boost still counts as a
		/// time boost item.
		/// </summary>
		public bool IsComboBoostItem() {
			if (IsToadLogo) {
				return false;
			}
			else if (IsPremiumCurrencyItem()) {
				return false;
			}
			else if (IsScoreItem()) {
				return false;
			}
			else if (IsTimeBoostItem()) {
				return false;
			}
			else if (m_comboBoost != 0) {
				return true;
			}
			return false;
		}
		
		public int GetRoundScore(int comboMultiplier, int comboScore) {
			if (IsPremiumCurrencyItem()) {
				return 0;
			}
			else if (IsToadLogo) {
				return 0;
			}
			// Example: base 100, combo score 20 and multiplier 3 give 100 + 60 = 160.
			var roundScore = GetBaseScore() + (comboScore * comboMultiplier);
			return roundScore;
		}
		
		public bool ShouldShowCoin() {
			if (IsPremiumCurrencyItem()) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Writes the colour through textColour only when it returns text. For toad logos and items
		/// with no reward, the caller's colour stays unchanged.
		/// </summary>
		public string GetClickedPositionText(ref Color textColour, int comboMultiplier, int comboLimit, int comboScore, HOSGUISettings guiSettings) {
			if (IsToadLogo) {
				return string.Empty;
			}
			
			var positiveText = string.Empty;
			if (IsPremiumCurrencyItem()) {
				// "#,0" adds group separators, so 1500 shows as "+1,500" under a culture that uses
				// commas.
				positiveText += "+" + m_baseScore.ToString("#,0");
				textColour = guiSettings.ScoreGUISettings.CoinDisplayTextColour;
				return positiveText;
			}
			else if (m_baseScore != 0) {
				positiveText += "+" + GetRoundScore(comboMultiplier, comboScore).ToString("#,0");
				textColour = guiSettings.ScoreGUISettings.ScoreDisplayTextColour;
				return positiveText;
			}
			
			if (m_timeBoost != 0) {
				positiveText += "+" + m_timeBoost + "s";
				textColour = guiSettings.ScoreGUISettings.RoundTimerTextColour;
				return positiveText;
			}
			else if (m_comboBoost != 0) {
				// Shows the multiplier after the boost, capped at the limit. Example: multiplier
				// 4, boost 3 and limit 5 show "x5".
				int comboDisplay = comboMultiplier + m_comboBoost;
				if (comboDisplay > comboLimit)
				{
					comboDisplay = comboLimit;
				}
				
				positiveText += "x" + comboDisplay;
				textColour = guiSettings.ScoreGUISettings.ComboBarTextColour;
				return positiveText;
			}

			return positiveText;
		}
	}
}
