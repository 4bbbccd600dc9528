/*
 * Shows the popup for reaching a border point and picks which one from the player's progress.
 * Start sorts the situation into m_internalState and logs BorderPointReached with that state and
 * the currency levels. It then builds the matching popup or, when a border task is already done,
 * returns to navigation and opens the challenges or ask-friends popup instead. Finish uses the
 * same state to destroy only a popup this state built, and the button handlers branch on it to
 * open the challenges, ask-friends or unlock-now popups.
 */
namespace HSecrets
{
    using HSecrets.Shop;
    using Belviro;
    using Belviro.Core;
    using Belviro.Localisation;
    using Belviro.Network.Analytics;
    using Belviro.Social;
    using Belviro.Social.Data;

    public class MapUnlockedBorderPointPopupState : I_MapMediatorState
    {
        /// <summary>
        /// Set by UpdateLocationStatus. The names are logged through ToString, so renaming a member
        /// changes the telemetry value.
        /// </summary>
        private enum InternalState
        {
            Unknown = 0,
            TaskIsNotComplete = 1,
            ChallengesTaskIsCompleted = 2,
            AskFriendsTaskIsCompleted = 3,
            TaskIsComplete = 4,
            IsAtLastLocation = 5
        }

        private InternalState m_internalState = InternalState.Unknown;
        /// <summary>
        /// Guards SendBorderMessageGameEvent so that at most one border message event goes out per
        /// Start.
        /// </summary>
        private bool m_hasSentBorderMessageGameEvent = false;

        public MapUnlockedBorderPointPopupState()
        {
        }

        public override void Start(MapMediator mediator)
        {
            m_hasSentBorderMessageGameEvent = false;
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            TelemetryParams parameters = new TelemetryParams();
            parameters.Add("CurrentLocation", LocationHelper.GetCurrentLocationName());

            // Runs before State is added so the log records the state just chosen. It also adds
            // IsNextLocationLocked, and the task helpers receive the same parameters.
            UpdateLocationStatus(mediator, parameters);
            parameters.Add("State", m_internalState.ToString());
            SaveGame save = SingletonManager.Get<SaveGameBehaviour>().Data;
            SettingData settings = SingletonManager.Get<SettingData>();
            HSecretsTelemetry.AddCurrentInGameCurrencyLevels(parameters, save, settings);
            SingletonManager.Get<TelemetryManager>().LogEvent("BorderPointReached", parameters);

            InitialisePopupState(mediator);
        }

        /// <summary>
        /// The last location takes priority, then an unlocked next location. Completed tasks hand
        /// off to other popups without building one here, while Unknown and TaskIsNotComplete build
        /// the standard popup.
        /// </summary>
        private void InitialisePopupState(MapMediator mediator)
        {
            if (m_internalState == InternalState.IsAtLastLocation)
            {
                mediator.InstantiateComingSoonBorderPointPopup();
            }
            else if (m_internalState == InternalState.TaskIsComplete)
            {
                mediator.InstantiateBorderPointCompletePopup();
            }
            else if (m_internalState == InternalState.ChallengesTaskIsCompleted)
            {
                mediator.StartNavigation();
                mediator.StartBorderPointChallengesPopup();
            }
            else if (m_internalState == InternalState.AskFriendsTaskIsCompleted)
            {
                mediator.StartNavigation();
                mediator.StartBorderPointAskFriendsPopup();
            }
            else
            {
                mediator.InstantiateUnlockedBorderPointPopup();
                SetPopupText(mediator);
            }
        }

        /// <summary>
        /// At the last location the state is IsAtLastLocation and IsNextLocationLocked is not
        /// logged. Otherwise an unlocked next location gives TaskIsComplete, and a locked one
        /// defers to the border task checks.
        /// </summary>
        private void UpdateLocationStatus(MapMediator mediator, TelemetryParams telemeteryParameters)
        {
            if (LocationHelper.IsAtLastLocation() == true)
            {
                m_internalState = InternalState.IsAtLastLocation;
            }
            else
            {
                bool isNextLocationLocked = LocationHelper.IsNextLocationLocked();
                telemeteryParameters.Add("IsNextLocationLocked", isNextLocationLocked.ToString());

                if (isNextLocationLocked == false)
                {
                    m_internalState = InternalState.TaskIsComplete;
                }
                else
                {
                    CheckOrInitialiseBorderTask(mediator, telemeteryParameters);
                }
            }
        }

        /// <summary>
        /// Ask-friends completion is read before the challenges task is initialised, and challenges
        /// completion after it, so a first visit creates the challenges task before checking it.
        /// </summary>
        private void CheckOrInitialiseBorderTask(MapMediator mediator, TelemetryParams telemeteryParameters)
        {
            bool hasAskFriendsTaskBeenCompleted = BorderPointHelper.HasAskFriendsTaskBeenCompleted(telemeteryParameters);
            if (!BorderPointHelper.HasBorderPointChallengesTaskBeenInitialised())
            {
                BorderPointHelper.InitialiseBorderPointChallengesTask();
            }

            bool hasBorderPointChallengesTask = BorderPointHelper.HasBorderPointChallengesTaskBeenCompleted(telemeteryParameters);
            // When both tasks are done, ask-friends takes priority over challenges.
            if (hasAskFriendsTaskBeenCompleted)
            {
                m_internalState = InternalState.AskFriendsTaskIsCompleted;
            }
            else if (hasBorderPointChallengesTask)
            {
                m_internalState = InternalState.ChallengesTaskIsCompleted;
            }
            else
            {
                m_internalState = InternalState.TaskIsNotComplete;
            }
        }

        /// <summary>
        /// The flag is set before the switch, so a key that matches no case also uses up the single
        /// send.
        /// </summary>
        private void SendBorderMessageGameEvent(MapMediator mediator, string messageKey)
        {
            if (m_hasSentBorderMessageGameEvent == true)
            {
                return;
            }

            m_hasSentBorderMessageGameEvent = true;
            switch (messageKey)
            {
                case "MAP_BorderMessage_ENG":
                    mediator.SendGameEvent(MapGameEvent.MAP_BorderMessage_ENG);
                    break;

                case "MAP_BorderMessage_FRA":
                    mediator.SendGameEvent(MapGameEvent.MAP_BorderMessage_FRA);
                    break;

                case "MAP_BorderMessage_MOR":
                    mediator.SendGameEvent(MapGameEvent.MAP_BorderMessage_MOR);
                    break;

                case "MAP_BorderMessage_SPA":
                    mediator.SendGameEvent(MapGameEvent.MAP_BorderMessage_SPA);
                    break;
            }
        }

        private string GetLocalisedText(string textKey)
        {
            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            return localisationBehaviour.GetText(textKey);
        }

        /// <summary>
        /// Fills the localised generic message's {0} with the next country's localised name: a
        /// template "Travel on to {0}" with "France" gives "Travel on to France".
        /// </summary>
        private string GetTaskNotCompleteText(MapMediator mediator)
        {
            string messageKey = "MAP_BorderMessage_Generic";
            string nextCountryKey = BorderPointHelper.GetNextCountryTextKey();
            string messageLocalisedText = GetLocalisedText(messageKey);
            string nextCountryLocalisedText = GetLocalisedText(nextCountryKey);

            return string.Format(messageLocalisedText, nextCountryLocalisedText);
        }

        /// <summary>
        /// Returns the same cost the unlock-now popup shows, in the default integer format.
        /// </summary>
        private string GetCompleteNowText(MapMediator mediator)
        {
            return InGameCurrencyHelper.GetPGCNeededToAutoCompleteBorderPoint().ToString();
        }

        /// <summary>
        /// Only TaskIsNotComplete fills the message, the friend label and the skip amount. Unknown
        /// leaves the popup's own text.
        /// </summary>
        private void SetPopupText(MapMediator mediator)
        {
            if (m_internalState == InternalState.IsAtLastLocation)
            {
            }
            else
            {
                MapUnlockedBorderPointPopup popup = mediator.GetUnlockedBorderPointPopup();
                switch (m_internalState)
                {
                    case InternalState.IsAtLastLocation:
                    case InternalState.TaskIsComplete:
                        break;
                    case InternalState.TaskIsNotComplete:
                        popup.SetMessageText(GetTaskNotCompleteText(mediator));
                        popup.UpdateFriendLabel();
                        popup.SetSkipAmountText(GetCompleteNowText(mediator));
                        break;
                }
            }
        }

        /// <summary>
        /// Stops the border message before sending the close event, then destroys the popup that
        /// matches the state. The challenges and ask-friends states built no popup here, so nothing
        /// is destroyed for them.
        /// </summary>
        public override void Finish(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.StopBorderPointMessage);
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);

            if (m_internalState == InternalState.IsAtLastLocation)
            {
                mediator.DestroyComingSoonBorderPointPopup();
            }
            else if (m_internalState == InternalState.TaskIsComplete)
            {
                mediator.DestroyBorderPointCompletePopup();
            }
            else if (m_internalState != InternalState.ChallengesTaskIsCompleted &&
                m_internalState != InternalState.AskFriendsTaskIsCompleted)
            {
                mediator.DestroyUnlockedBorderPointPopup();
            }
        }

        public override void Update(MapMediator mediator)
        {
        }

        public override void OnLocationClicked(string locationName, MapMediator mediator)
        {
        }

        /// <summary>
        /// Close goes straight to navigation rather than back to a previous state.
        /// </summary>
        public override void OnPopupCloseButtonClicked(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.DialogCloseButtonPressed);
            mediator.StartNavigation();
        }

        public override void OnPopupMainButtonClicked(MapMediator mediator)
        {
        }

        /// <summary>
        /// Only TaskIsNotComplete opens the challenges popup. In other states the button just sends
        /// its press event.
        /// </summary>
        public override void OnPopupButton01Clicked(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);

            switch (m_internalState)
            {
                case InternalState.TaskIsNotComplete:
                    mediator.StartBorderPointChallengesPopup();
                    break;
            }

            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
        }

        /// <summary>
        /// Asking friends needs the network; without it the connection error dialog shows instead.
        /// This handler does not branch on m_internalState.
        /// </summary>
        public override void OnPopupButton02Clicked(MapMediator mediator)
        {
            if (SetupNetworking.IsNetworkReady)
            {
                mediator.StartBorderPointAskFriendsPopup();
            }
            else
            {
                SingletonManager.Get<SetupNetworking>().ShowConnectionErrorDialog();
            }
        }

        /// <summary>
        /// Unlock-now is offered only while the task is incomplete. Any other state returns to
        /// navigation.
        /// </summary>
        public override void OnPopupButton03Clicked(MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            switch (m_internalState)
            {
                case InternalState.TaskIsNotComplete:
                    mediator.StartBorderPointUnlockNowPopup();
                    break;
                default:
                    mediator.StartNavigation();
                    break;
            }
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
        /// Back behaves exactly like the close button.
        /// </summary>
        public override void OnBackButtonClicked(MapMediator mediator)
        {
            OnPopupCloseButtonClicked(mediator);
        }
    }
}
