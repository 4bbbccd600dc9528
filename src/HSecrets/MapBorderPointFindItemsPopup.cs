/*
 * Drives the border point popup in which items are found, one per slot. Each slot has an image, a
 * count label, a find button, and a stamp shown once the item is found. Slots are addressed by
 * index 1 to 3, and every per-slot setter ignores any other index. The lets go and finish now
 * buttons are toggled as a pair. Finish now spends premium currency to unlock the location
 * outright, or opens the shop when the balance is too low. Other presses go to the map mediator
 * that Initialise stores.
 */
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using System.Globalization;
using UnityEngine;
using HSecrets.Shop;
using Belviro.Network.Analytics;

namespace HSecrets
{
	public class MapBorderPointFindItemsPopup : MonoBehaviour
	{
		#region Serialized Data

		[SerializeField]
		private UILabel m_messageLabel;

		[SerializeField]
		private UILabel m_itemCount01Label;

		[SerializeField]
		private UILabel m_itemCount02Label;

		[SerializeField]
		private UILabel m_itemCount03Label;

		[SerializeField]
		private UILabel m_findButton01Label;

		[SerializeField]
		private UILabel m_findButton02Label;

		[SerializeField]
		private UILabel m_findButton03Label;

		[SerializeField]
		private UISprite m_findStamp01;

		[SerializeField]
		private UISprite m_findStamp02;

		[SerializeField]
		private UISprite m_findStamp03;

		[SerializeField]
		private GameObject m_findButton01;

		[SerializeField]
		private GameObject m_findButton02;

		[SerializeField]
		private GameObject m_findButton03;

		[SerializeField]
		private GameObject m_letsGoButton;

		[SerializeField]
		private GameObject m_finishNowButton;

		[SerializeField]
		private UILabel m_finishNowButtonLabel;

		[SerializeField]
		private UISprite m_itemImage01;

		[SerializeField]
		private UISprite m_itemImage02;

		[SerializeField]
		private UISprite m_itemImage03;

		#endregion // Serialized Data

		#region Fields

		private MapMediator m_mediator;

		#endregion // Fields

		#region Public Methods

		public void Initialise(MapMediator mediator)
		{
			m_mediator = mediator;

			// The finish now label is filled here, with the cost from InGameCurrencyHelper
			// formatted into the localised text.
			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			if (m_finishNowButtonLabel != null)
			{
				string text = localisationBehaviour.GetFormattedText("MAP_BorderPremiumCurrencyButton", 
					InGameCurrencyHelper.GetPGCNeededToAutoCompleteBorderPoint());
				m_finishNowButtonLabel.text = text;
			}
		}

		/// <summary>
		/// Fetches the localisation singleton on every call and replaces the label's text with the
		/// text for the key.
		/// </summary>
		private void SetLocalisedText(UILabel label, string textKey)
		{
			LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
			label.text = localisationBehaviour.GetText(textKey);
		}

		public void SetMessageTextLocalised(string textKey)
		{
			SetLocalisedText(m_messageLabel, textKey);
		}

		private void SetSpriteName(UISprite sprite, string spriteName)
		{
			//This is a fix for a mis named border item that was fixed in the art but not published to live APKs with the initial rel release build.
			//This is a work around until the next release build is submitted to our stores. In that build, both the art and script files can be fixed at the same time.
			if (spriteName == "GUI_borderItem_pearlnecklace")
			{
				// The alternative capitalisation is used only when the lower-case name is missing
				// from the atlas, so an atlas that holds the lower-case name keeps it.
				UISpriteData spriteData = sprite.atlas.GetSprite(spriteName);
				if (spriteData == null)
				{
					spriteName = "GUI_borderItem_pearlNecklace";
				}
			}

			if (spriteName == "GUI_borderItem_shoefemale")
			{
				UISpriteData spriteData = sprite.atlas.GetSprite(spriteName);
				if (spriteData == null)
				{
					spriteName = "GUI_borderItem_shoeFemale";
				}
			}

			// After any substitution, the name is checked against the sprite's atlas. The
			// assertion reports the final name if it is missing, and the name is assigned either
			// way.
			DebugUtils.Assert(sprite.atlas.GetSprite(spriteName) != null, string.Format("Border item sprite wasn't found: {0}", spriteName));
			sprite.spriteName = spriteName;
		}

		/// <summary>
		/// Index 1 to 3 picks the item image slot. Any other index leaves every image unchanged.
		/// </summary>
		public void SetItemImage(int index, string spriteName)
		{
			switch (index)
			{
				case 1:
					SetSpriteName(m_itemImage01, spriteName);
					break;

				case 2:
					SetSpriteName(m_itemImage02, spriteName);
					break;

				case 3:
					SetSpriteName(m_itemImage03, spriteName);
					break;
			}
		}

		/// <summary>
		/// Sets the count text of slot 1, 2 or 3. Other indexes change nothing.
		/// </summary>
		public void SetItemCountText(int index, string text)
		{
			switch (index)
			{
				case 1:
					m_itemCount01Label.text = text;
					break;

				case 2:
					m_itemCount02Label.text = text;
					break;

				case 3:
					m_itemCount03Label.text = text;
					break;
			}
		}

		/// <summary>
		/// Marks a slot as found: its find button is hidden and its stamp is shown.
		/// </summary>
		public void HideFindButton(int index)
		{
			switch (index)
			{
				case 1:
					m_findButton01.SetActive(false);
					m_findStamp01.gameObject.SetActive(true);
					break;

				case 2:
					m_findButton02.SetActive(false);
					m_findStamp02.gameObject.SetActive(true);
					break;

				case 3:
					m_findButton03.SetActive(false);
					m_findStamp03.gameObject.SetActive(true);
					break;
			}
		}

		/// <summary>
		/// Undoes HideFindButton for the slot and relabels its button from the localised key.
		/// </summary>
		public void ShowFindButton(int index, string textKey)
		{
			switch (index)
			{
				case 1:
					m_findButton01.SetActive(true);
					m_findStamp01.gameObject.SetActive(false);
					SetLocalisedText(m_findButton01Label, textKey);
					break;

				case 2:
					m_findButton02.SetActive(true);
					m_findStamp02.gameObject.SetActive(false);
					SetLocalisedText(m_findButton02Label, textKey);
					break;

				case 3:
					m_findButton03.SetActive(true);
					m_findStamp03.gameObject.SetActive(false);
					SetLocalisedText(m_findButton03Label, textKey);
					break;
			}
		}

		/// <summary>
		/// Lets go and finish now are always set to opposite states, so exactly one of them is
		/// visible after either call.
		/// </summary>
		public void HideLetsGoButton()
		{
			m_letsGoButton.SetActive(false);
			m_finishNowButton.SetActive(true);
		}

		public void ShowLetsGoButton()
		{
			m_letsGoButton.SetActive(true);
			m_finishNowButton.SetActive(false);
		}

		public void OnCloseButtonClicked()
		{
			m_mediator.OnPopupCloseButtonClicked();
		}

		public void OnMainButtonClicked()
		{
			m_mediator.OnPopupMainButtonClicked();
		}

		/// <summary>
		/// The generic button event is sent first, whatever happens next.
		/// </summary>
		public void OnUnlockNowButtonClicked()
		{
			m_mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

			// PGC unlock
			// Check we have enough PGC first, if not take them alternative option.
			if (!InGameCurrencyHelper.PlayerHasEnoughPGCToAutoCompleteBorderPoint())
			{
				m_mediator.StartShopPopup(ShopSection.PremiumGameCurrency);
			}
			else
			{
				// The cost is read once and used for both the telemetry value and the deduction,
				// so the two always match.
				int pgcToDecrease = InGameCurrencyHelper.GetPGCNeededToAutoCompleteBorderPoint();

				SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
				TelemetryParams telemetryParamsUnlock = new TelemetryParams("CurrentLocation", LocationHelper.GetCurrentLocationName());
				telemetryParamsUnlock.Add("PGCNeeded", pgcToDecrease.ToString(CultureInfo.InvariantCulture));
				// Logged before DecreasePremiumCurrency runs, so it records the balance before
				// spending.
				telemetryParamsUnlock.Add("PGCBalanceBefore", saveGame.PremiumCurrency.ToString(CultureInfo.InvariantCulture));
				telemetryParamsUnlock.Add("Context", "AskFriendsPopup");
				SingletonManager.Get<TelemetryManager>().LogEvent("BuyBorderPointUnlockNow", telemetryParamsUnlock);

				// Currency is deducted before the mediator unlocks the location.
				InGameCurrencyHelper.DecreasePremiumCurrency(pgcToDecrease);
				m_mediator.FullyUnlockLocationViaBorderPoint();
			}
		}

		/// <summary>
		/// The numbered buttons forward to the mediator's matching handlers unchanged.
		/// </summary>
		public void OnPopupButton01Clicked()
		{
			m_mediator.OnPopupButton01Clicked();
		}

		public void OnPopupButton02Clicked()
		{
			m_mediator.OnPopupButton02Clicked();
		}

		public void OnPopupButton03Clicked()
		{
			m_mediator.OnPopupButton03Clicked();
		}

		#endregion // Public Methods
	}
}
