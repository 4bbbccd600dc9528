/*
 * Drives the map's friend and character challenge popups for one social request. Start picks a
 * popup from the request type, fills it from the request's challenge data and records which popup
 * is up in m_internalState. Every button, back and Finish handler switches on that state, so a
 * handler that arrives while no popup was shown does nothing. Accepting moves to the hidden-object
 * scene through GameState, declining reports back through SocialRequestManager, and the main
 * button pays premium currency chosen by the win flag that the results popup computes.
 * SetSocialRequest must run before Start, because Start reads m_socialRequest.SocialRequestType
 * with no null check.
 */
namespace HSecrets
{
    using System.Collections.Generic;
    using Belviro;
    using Belviro.Core;
    using Belviro.Network.Analytics;
    using Belviro.Social;
    using Belviro.Social.Data;
    using HSecrets.Shop;

    public class FriendChallengeState : I_MapMediatorState
    {
        /// <summary>
        /// Which popup this state currently owns. None means nothing was shown, and the handlers
        /// that switch on it then take no action.
        /// </summary>
        private enum InternalState
        {
            None = 0,
            ShowingFriendChallengeReceivedPopup,
            ShowingFriendChallengeResultsPopup,
            ShowingCharacterChallengeReceivedPopup
        }

        private InternalState m_internalState = InternalState.None;
        private SocialRequest m_socialRequest = null;
        /// <summary>
        /// Set to true by each handler that hands control elsewhere (navigation, the scene
        /// transition or a decline). Start clears it.
        /// </summary>
        private bool m_isFinished = false;
        /// <summary>
        /// Result of the last results popup: true when A is at least B. It stays false until
        /// ShowFriendChallengeResultsPopup computes it, and OnPopupMainButtonClicked reads it to
        /// pick the reward.
        /// </summary>
        private bool m_challengeWasWon = false;

        public FriendChallengeState()
        {
        }

        /// <summary>
        /// Must be called before Start. The request supplies the type, the sender and the challenge
        /// data for every popup.
        /// </summary>
        public void SetSocialRequest(SocialRequest socialRequest)
        {
            m_socialRequest = socialRequest;
        }

        public override void Start(MapMediator mediator)
        {
            InstantiateAppropriatePopup(mediator);
            m_isFinished = false;
        }

        /// <summary>
        /// A response request is removed from SocialRequestManager before its results are shown.
        /// This state still holds its own reference in m_socialRequest, so the popup can read the
        /// data after the removal.
        /// </summary>
        private void InstantiateAppropriatePopup(MapMediator mediator)
        {
            SocialRequestType socialRequestType = m_socialRequest.SocialRequestType;
            switch (socialRequestType)
            {
                case SocialRequestType.FriendChallengeRequest:
                    ShowFriendChallengeReceivedPopup(mediator);
                    break;

                case SocialRequestType.FriendChallengeResponse:
                {
                    ChallengeRequestData challengeRequestData = m_socialRequest.ChallengeRequestData;
                    // DeclineFriendChallenge writes -1 into B, so a response carrying -1 is a
                    // declined challenge with no result to show.
                    DebugUtils.Assert(challengeRequestData.B != -1,
                        "Shouldn't be trying to show results for a friend challenge that was declined");

                    SocialRequestManager socialRequestManager = SingletonManager.Get<SocialRequestManager>();
                    List<SocialRequest> requestToRemove = new List<SocialRequest>();
                    requestToRemove.Add(m_socialRequest);
                    // RemoveRequests takes a list, so the single request is wrapped in a one-item
                    // list.
                    socialRequestManager.RemoveRequests(requestToRemove);
                    ShowFriendChallengeResultsPopup(mediator);
                }
                break;

                case SocialRequestType.CharacterChallengeRequest:
                    ShowCharacterChallengeReceivedPopup(mediator);
                    break;

                default:
                    // An unknown type leaves m_internalState at None, so no popup exists and the
                    // later handlers fall through their switches.
                    DebugUtils.Assert(false, "Friend Challenge State received a social request that it doesn't know how to deal with");
                    break;
            }
        }

        private void ShowFriendChallengeReceivedPopup(MapMediator mediator)
        {
            // The state is set before anything else so that Finish knows to destroy this popup.
            m_internalState = InternalState.ShowingFriendChallengeReceivedPopup;

            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            mediator.InstantiateFriendChallengeReceivedPopup();
            FriendChallengeReceivedPopup popup = mediator.GetFriendChallengeReceivedPopup();
            ChallengeRequestData challengeRequestData = m_socialRequest.ChallengeRequestData;
            popup.SetTitleTextLocalised("GUI_FriendChallengeReceived_Title");
            popup.SetProfilePicture(m_socialRequest.From);
            popup.SetProfileNameLabelText(m_socialRequest.From.Name);
            // L is used as the location index for both the display name and the energy cost label.
            popup.SetLocationLabelTextLocalised(LocationHelper.GetLocationDisplayNameFromIndex(challengeRequestData.L));
            // "#,0" groups thousands and drops decimals under the current culture: 1234567 shows
            // as 1,234,567 where commas group.
            popup.SetChallengeLabelTextLocalisedWithSubstitution("GUI_FriendChallenge_DescriptionGoalScore",
                                                                 challengeRequestData.A.ToString("#,0"));
            // M is cast to HOSMediator.GameMode to choose the icon. The same cast sets
            // GameState.GameMode when the challenge is accepted.
            popup.SetupGameModeIcon((HOSMediator.GameMode)challengeRequestData.M);
            popup.SetEnergyAmountLabelText(LocationHelper.GetEnergyCostForLocationFromIndex(challengeRequestData.L).ToString());
        }

        private void DestroyFriendChallengeReceivedPopup(MapMediator mediator)
        {
            // The close event pairs with the open event sent when the popup was built.
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
            mediator.DestroyFriendChallengeReceivedPopup();
        }

        private void ShowFriendChallengeResultsPopup(MapMediator mediator)
        {
            // The state must be set before the checks below. OnPopupCloseButtonClicked ignores
            // None, so the early exits only reach navigation because this line has already run.
            m_internalState = InternalState.ShowingFriendChallengeResultsPopup;

            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            mediator.InstantiateFriendChallengeResultsPopup();
            FriendChallengeResultsPopup popup = mediator.GetFriendChallengeResultsPopup();
            ChallengeRequestData challengeRequestData = m_socialRequest.ChallengeRequestData;

            // Each missing piece (challenge data, sender, SocialManager, the player's own profile)
            // closes the popup at once and returns, so nothing below runs with a null.
            if (challengeRequestData == null)
            {
                OnPopupCloseButtonClicked(mediator);
                return;
            }

            if (m_socialRequest.From == null)
            {
                OnPopupCloseButtonClicked(mediator);
                return;
            }

            SocialManager socialManager = SingletonManager.Get<SocialManager>();

            if (socialManager == null)
            {
                OnPopupCloseButtonClicked(mediator);
                return;
            }

            // The player's own profile is looked up by SocialManager.UserId. A fills the player's
            // score label and B the friend's.
            UserProfile userProfile = socialManager.GetUserProfileFor(socialManager.UserId);

            if (userProfile == null)
            {
                OnPopupCloseButtonClicked(mediator);
                return;
            }

            popup.SetUserProfilePicture(userProfile);
            popup.SetUserProfileNameLabelText(userProfile.Name);
            popup.SetUserResultsLabelTextLocalisedWithSubstitution("GUI_ChallengeResults_Score",
                                                                   challengeRequestData.A.ToString("#,0"));

            popup.SetFriendProfilePicture(m_socialRequest.From);
            popup.SetFriendProfileNameLabelText(m_socialRequest.From.Name);
            popup.SetFriendResultsLabelTextLocalisedWithSubstitution("GUI_ChallengeResults_Score",
                                                                     challengeRequestData.B.ToString("#,0"));

            // Ties count as a win. With A = 500 and B = 500 the flag is true, which fires
            // FriendChallengePassed and later pays FriendChallengeCoinsForWin.
            m_challengeWasWon = (challengeRequestData.A >= challengeRequestData.B);
            if (m_challengeWasWon)
            {
                mediator.SendGameEvent(ChallengeGameEvent.FriendChallengePassed);
            }
            else
            {
                mediator.SendGameEvent(ChallengeGameEvent.FriendChallengeFailed);
            }

            popup.ShowYouWinOrLose(m_challengeWasWon);

            string locationName = string.Empty;

            // L is bounds-checked before indexing. With 4 locations, L = 4 or L = -1 leaves
            // locationName empty instead of throwing.
            if (MapMediator.Locations.Count > challengeRequestData.L && challengeRequestData.L >= 0)
            {
                locationName = MapMediator.Locations[challengeRequestData.L];
            }

            // The share data gets the win flag, both scores, the challenge Id, both profiles and
            // the location name, which may be empty.
            popup.SetupShareInformation(m_challengeWasWon, challengeRequestData.A,
                                        challengeRequestData.B, challengeRequestData.Id, userProfile, m_socialRequest.From, locationName);

            // Called only after every label, the win/lose display and the share data are set.
            popup.StartTakeScreenshot();
        }

        private void DestroyFriendChallengeResultsPopup(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
            mediator.DestroyFriendChallengeResultsPopup();
        }

        private void ShowCharacterChallengeReceivedPopup(MapMediator mediator)
        {
            m_internalState = InternalState.ShowingCharacterChallengeReceivedPopup;

            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            // The character challenge reuses the friend received popup with its own title, so
            // Finish destroys it through DestroyFriendChallengeReceivedPopup.
            mediator.InstantiateFriendChallengeReceivedPopup();
            FriendChallengeReceivedPopup popup = mediator.GetFriendChallengeReceivedPopup();
            ChallengeRequestData challengeRequestData = m_socialRequest.ChallengeRequestData;
            popup.SetTitleTextLocalised("GUI_CharacterChallengeReceived_Title");
            popup.SetProfilePicture(m_socialRequest.From);
            popup.SetProfileNameLabelText(m_socialRequest.From.Name);
            popup.SetLocationLabelTextLocalised(LocationHelper.GetLocationDisplayNameFromIndex(challengeRequestData.L));

            // A picks the text key: 0 selects the goal-score description and any other value the
            // goal-collect description. In both cases B supplies the number.
            if (challengeRequestData.A == 0)
            {
                popup.SetChallengeLabelTextLocalisedWithSubstitution("GUI_FriendChallenge_DescriptionGoalScore",
                    challengeRequestData.B.ToString("#,0"));
            }
            else
            {
                popup.SetChallengeLabelTextLocalisedWithSubstitution("GUI_FriendChallenge_DescriptionGoalCollect",
                                                                     challengeRequestData.B.ToString("#,0"));
            }
            popup.SetupGameModeIcon((HOSMediator.GameMode)challengeRequestData.M);
            popup.SetEnergyAmountLabelText(LocationHelper.GetEnergyCostForLocationFromIndex(challengeRequestData.L).ToString());
        }

        private void DestroyCharacterChallengeReceivedPopup(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
            mediator.DestroyFriendChallengeReceivedPopup();
        }

        /// <summary>
        /// Destroys whichever popup m_internalState names. Both received states built theirs with
        /// InstantiateFriendChallengeReceivedPopup, so they share one path. With None nothing is
        /// destroyed.
        /// </summary>
        public override void Finish(MapMediator mediator)
        {
            switch (m_internalState)
            {
                case InternalState.ShowingFriendChallengeReceivedPopup:
                case InternalState.ShowingCharacterChallengeReceivedPopup:
                    DestroyFriendChallengeReceivedPopup(mediator);
                    break;
                case InternalState.ShowingFriendChallengeResultsPopup:
                    DestroyFriendChallengeResultsPopup(mediator);
                    break;
            }
        }

        public override void Update(MapMediator mediator)
        {
        }

        public override void OnLocationClicked(string locationName, MapMediator mediator)
        {
        }

        /// <summary>
        /// Acts only while a popup is showing: it marks the state finished and returns the map to
        /// navigation. Back, the character decline, the friend decline callback and the results
        /// early exits all route here.
        /// </summary>
        public override void OnPopupCloseButtonClicked(MapMediator mediator)
        {
            switch (m_internalState)
            {
                case InternalState.ShowingFriendChallengeReceivedPopup:
                case InternalState.ShowingFriendChallengeResultsPopup:
                case InternalState.ShowingCharacterChallengeReceivedPopup:
                    m_isFinished = true;
                    mediator.StartNavigation();
                    break;
            }
        }

        /// <summary>
        /// Pays from SettingData. When m_challengeWasWon is set it pays FriendChallengeCoinsForWin
        /// and records a win at the current location; otherwise it pays
        /// FriendChallengeCoinsForLose. It then returns to navigation. This handler does not check
        /// m_internalState.
        /// </summary>
        public override void OnPopupMainButtonClicked(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            SettingData settings = SingletonManager.Get<SettingData>();

            if (m_challengeWasWon)
            {
                SaveGame save = SingletonManager.Get<SaveGameBehaviour>().Data;
                save.IncreasePremiumCurrency(settings.FriendChallengeCoinsForWin, false);
                save.SetHasWonFriendChallengeAtCurrentLocation();
            }
            else
            {
                SaveGame save = SingletonManager.Get<SaveGameBehaviour>().Data;
                save.IncreasePremiumCurrency(settings.FriendChallengeCoinsForLose, false);
            }

            mediator.StartNavigation();
            m_isFinished = true;
        }

        public override void OnPopupButton01Clicked(MapMediator mediator)
        {
            switch (m_internalState)
            {
                case InternalState.ShowingFriendChallengeReceivedPopup:
                    ChallengeRequestData challengeRequestData = m_socialRequest.ChallengeRequestData;
                    // Without enough energy for location L, the energy shop opens and the state is
                    // not marked finished.
                    if (InGameCurrencyHelper.PlayerHasEnoughEnergyToPlayLevelFromIndex(challengeRequestData.L) == false)
                    {
                        mediator.StartShopPopup(ShopSection.Energy);
                    }
                    else
                    {
                        // The accepted request is stored in GameState as a FriendChallengeAttempt,
                        // with the game mode cast from M. A friend request stays in
                        // SocialRequestManager here.
                        m_socialRequest.Accepted = true;
                        GameState gameState = SingletonManager.Get<GameState>();
                        gameState.GameMode = (HOSMediator.GameMode)challengeRequestData.M;
                        gameState.SetHOSChallengeType(
                            GameState.HOSChallengeType.FriendChallengeAttempt, null, m_socialRequest);
                        // Clearing CurrentPowerUps before the transition starts the attempt with
                        // none selected.
                        gameState.CurrentPowerUps.Clear();
                        mediator.StartHiddenObjectSceneTransition();
                        m_isFinished = true;
                    }
                    break;

                case InternalState.ShowingCharacterChallengeReceivedPopup:
                    {
                        ChallengeRequestData challengeRequestDataResult = m_socialRequest.ChallengeRequestData;
                        if (InGameCurrencyHelper.PlayerHasEnoughEnergyToPlayLevelFromIndex(challengeRequestDataResult.L) == false)
                        {
                            mediator.StartShopPopup(ShopSection.Energy);
                        }
                        else
                        {
                            // A character request, unlike a friend request, is removed from
                            // SocialRequestManager as soon as it is accepted.
                            m_socialRequest.Accepted = true;
                            SocialRequestManager socialRequestManager = SingletonManager.Get<SocialRequestManager>();
                            List<SocialRequest> requestsToRemove = new List<SocialRequest>();
                            requestsToRemove.Add(m_socialRequest);
                            socialRequestManager.RemoveRequests(requestsToRemove);

                            GameState gameState = SingletonManager.Get<GameState>();
                            gameState.GameMode = (HOSMediator.GameMode)challengeRequestDataResult.M;
                            gameState.SetHOSChallengeType(
                                GameState.HOSChallengeType.CharacterChallengeAttempt, null, m_socialRequest);
                            gameState.CurrentPowerUps.Clear();
                            mediator.StartHiddenObjectSceneTransition();
                            m_isFinished = true;
                        }
                        break;
                    }
            }
        }

        public override void OnPopupButton02Clicked(MapMediator mediator)
        {
            switch (m_internalState)
            {
                // The friend decline sets Accepted and hands off to DeclineFriendChallenge, which
                // closes the popup itself.
                case InternalState.ShowingFriendChallengeReceivedPopup:
                    m_socialRequest.Accepted = true;
                    DeclineFriendChallenge(mediator);
                    break;

                case InternalState.ShowingCharacterChallengeReceivedPopup:
                    m_socialRequest.Accepted = true;
                    ChallengeRequestData challengeRequestData = m_socialRequest.ChallengeRequestData;
                    // Telemetry values use the invariant culture, so they carry no locale
                    // grouping: 1234 is logged as "1234".
                    TelemetryParams parameters = new TelemetryParams("Id", challengeRequestData.Id.ToString(System.Globalization.CultureInfo.InvariantCulture));

                    parameters.Add("A", challengeRequestData.A.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    parameters.Add("B", challengeRequestData.B.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    parameters.Add("L", challengeRequestData.L.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    parameters.Add("M", challengeRequestData.M.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    SingletonManager.Get<TelemetryManager>().LogEvent("CharacterChallengeDeclined", parameters);
                    SocialRequestManager socialRequestManager = SingletonManager.Get<SocialRequestManager>();
                    List<SocialRequest> requestsToRemove = new List<SocialRequest>();
                    requestsToRemove.Add(m_socialRequest);
                    socialRequestManager.RemoveRequests(requestsToRemove);
                    // The request is removed before closing, so it is gone by the time navigation
                    // resumes.
                    OnPopupCloseButtonClicked(mediator);
                    break;
            }
        }

        public override void OnPopupButton03Clicked(MapMediator mediator)
        {
        }

        public override void OnPopupButton04Clicked(MapMediator mediator)
        {
        }

        public override void OnPremiumCurrencyDisplayClicked(MapMediator mediator)
        {
        }

        public override void OnEnergyDisplayClicked(MapMediator mediator)
        {
        }

        /// <summary>
        /// Back acts as the close button while any popup is up. With None it is ignored.
        /// </summary>
        public override void OnBackButtonClicked(MapMediator mediator)
        {
            switch (m_internalState)
            {
                case InternalState.ShowingFriendChallengeReceivedPopup:
                case InternalState.ShowingFriendChallengeResultsPopup:
                case InternalState.ShowingCharacterChallengeReceivedPopup:
                    OnPopupCloseButtonClicked(mediator);
                    break;
            }
        }

        /// <summary>
        /// Writes -1 into B, the value that the response branch of InstantiateAppropriatePopup
        /// asserts against, and sends the response.
        /// </summary>
        private void DeclineFriendChallenge(MapMediator mediator)
        {
            SocialManager socialManager = SingletonManager.Get<SocialManager>();
            SocialRequestManager socialRequestManager = SingletonManager.Get<SocialRequestManager>();
            ChallengeRequestData challengeRequestData = m_socialRequest.ChallengeRequestData;
            challengeRequestData.B = -1;
            m_isFinished = true;

            // If SendFriendChallengeResponse returns false, the popup closes at once. Otherwise
            // the callback closes it when the send completes, whatever its result.
            if (socialRequestManager.SendFriendChallengeResponse(
                    m_socialRequest, challengeRequestData, (result) => OnPopupCloseButtonClicked(mediator)) == false)
            {
                OnPopupCloseButtonClicked(mediator);
            }
        }
    }
}
