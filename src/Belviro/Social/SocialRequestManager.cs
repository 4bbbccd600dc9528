/*
 * Keeps the requests friends send each other over Facebook and sends new ones. Initialisation
 * waits for player prefs and the SocialManager, loads the request data store and subscribes to
 * FacebookManager's incoming requests. Incoming requests are parsed, de-duplicated by id and added
 * to an in-memory list, and every change is announced through OnSocialRequestsUpdated. Replying
 * walks the chosen requests one by one, sending a response or granting a reward, then removes them
 * locally and on Facebook. All outgoing requests go through SendRequests, which checks the login
 * and recipients and then starts a coroutine that waits for Facebook's answer, logs telemetry and
 * calls the caller's callback once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Belviro.Core;
using Belviro.Localisation;
using Belviro.Network.Analytics;
using Belviro.Social.Common;
using Belviro.Social.Data;
using Belviro.Social.Facebook;
using HSecrets;

namespace Belviro.Social
{
    /// <summary>
    /// The requests friends send each other (help at a border, energy, gifts, challenges, invites).
    /// They travel as Facebook app requests whose data is a SocialRequestData: RT is the
    /// SocialRequestType and C its context (a country code, an amount, or a ChallengeRequestData
    /// as JSON). Received requests are kept until the player replies to them or they are removed;
    /// replying grants what a response or gift brings and answers a help request.
    /// </summary>
    public class SocialRequestManager : SingletonBehaviour
    {
        /// <summary>
        /// Raised whenever the list of received requests changes: after new ones arrive or after
        /// any removal, including a removal that matched nothing.
        /// </summary>
        public event OnSocialRequestsUpdatedHandler OnSocialRequestsUpdated;

        /// <summary>
        /// Key handed to SocialRequestDataStore when the store is created during initialisation; it
        /// is set in the inspector.
        /// </summary>
        [SerializeField]
        private string m_dataStoreKey;

        /// <summary>
        /// Stays null until CoroutineInitialise creates it; SendFriendChallengeRequest adds its
        /// challenge records here and saves straight away.
        /// </summary>
        private SocialRequestDataStore m_dataStore;

        /// <summary>
        /// Received requests in the order they arrived.
        /// </summary>
        private readonly List<SocialRequest> m_socialRequests = new List<SocialRequest>();

        /// <summary>
        /// True only while this object is subscribed to FacebookManager.OnRequestsReceived, so
        /// OnDestroy unsubscribes only what was subscribed.
        /// </summary>
        private bool m_connectedToFacebook;

        /// <summary>
        /// The requests not yet replied to.
        /// </summary>
        public int NumberOfSocialRequests
        {
            get
            {
                // Counts only requests still waiting for a reply. A request is marked Accepted
                // when its reply starts and leaves the list only after the whole batch is done, so
                // the count drops before the list shrinks.
                int count = 0;
                foreach (SocialRequest request in m_socialRequests)
                {
                    if (!request.Accepted)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        #region Initialisation

        /// <summary>
        /// Waits one frame at a time for each dependency in turn, recording on WaitingFor what it
        /// is blocked on. If loading the data store throws, the exception is logged and the
        /// coroutine ends without setting IsReady, so the manager never becomes ready.
        /// </summary>
        public override IEnumerator CoroutineInitialise()
        {
            WaitingFor.SetIsWaitingFor<IPlayerPrefsManager>();
            while (!SingletonManager.IsReadyFromInterface<IPlayerPrefsManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<SocialManager>();
            while (!SingletonManager.IsReady<SocialManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<SocialRequestManager>();
            m_dataStore = new SocialRequestDataStore(m_dataStoreKey);
            try
            {
                m_dataStore.Load();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                yield break;
            }

            // Without a FacebookManager no requests are ever received, but the manager still
            // becomes ready.
            FacebookManager facebookManager = SingletonManager.Get<FacebookManager>();
            if (facebookManager != null)
            {
                facebookManager.OnRequestsReceived += FacebookManager_OnRequestsReceived;
                m_connectedToFacebook = true;
            }

            IsReady = true;
        }

        protected override void OnDestroy()
        {
            // Looks the FacebookManager up again because no reference is kept; the flag is cleared
            // either way so the unsubscribe cannot run twice.
            if (m_connectedToFacebook)
            {
                FacebookManager facebookManager = SingletonManager.Get<FacebookManager>();
                if (facebookManager != null)
                {
                    facebookManager.OnRequestsReceived -= FacebookManager_OnRequestsReceived;
                }
                m_connectedToFacebook = false;
            }
            base.OnDestroy();
        }

        #endregion

        #region Received requests

        public void IterateSocialRequests(Action<SocialRequest> handler)
        {
            // Iterates over a copy, so the handler may call RemoveRequests or otherwise change the
            // list without breaking the enumeration.
            foreach (SocialRequest request in new List<SocialRequest>(m_socialRequests))
            {
                handler(request);
            }
        }

        /// <summary>
        /// Asks Facebook for pending requests; they arrive through OnSocialRequestsUpdated.
        /// </summary>
        public void CheckForRequests()
        {
            FacebookManager facebookManager = SingletonManager.Get<FacebookManager>();
            if (facebookManager != null && facebookManager.IsLoggedIn)
            {
                facebookManager.CheckForRequests();
            }
        }

        /// <summary>
        /// Forgets the requests and deletes those Facebook sent on Facebook, so they do not come back.
        /// </summary>
        public void RemoveRequests(List<SocialRequest> requests)
        {
            // A null or empty list returns early and raises no update event.
            if (requests == null || requests.Count == 0)
            {
                return;
            }

            List<FacebookRequest> facebookRequests = new List<FacebookRequest>();
            foreach (SocialRequest request in requests)
            {
                if (request == null)
                {
                    continue;
                }

                // Drops the entry from the local list first; a request that is not in the list is
                // skipped here but can still be deleted on Facebook.
                m_socialRequests.Remove(request);
                // Only requests with an id whose sender is not an NPC are deleted on Facebook; a
                // missing sender counts as not an NPC. NPC requests are only dropped from the
                // local list.
                if (!string.IsNullOrEmpty(request.UniqueId) && (request.From == null || !request.From.IsNPC))
                {
                    facebookRequests.Add(new FacebookRequest { Id = request.UniqueId });
                }
            }

            FacebookManager facebookManager = SingletonManager.Get<FacebookManager>();
            if (facebookManager != null && facebookRequests.Count > 0)
            {
                // One call carries all the ids gathered above, so Facebook is asked once per
                // batch.
                facebookManager.AcceptRequests(facebookRequests);
            }

            FireOnSocialRequestsUpdated();
        }

        /// <summary>
        /// Replies to each request in turn: a help or energy request is answered to its sender, a
        /// border response, energy response or gift gives the player what it brings. After each
        /// one processedCallback is called and waited for; then the requests are removed and
        /// finishedCallback gets whether every answer was sent.
        /// </summary>
        public void ReplyToSocialRequestsAsync(List<SocialRequest> requests, OnSocialRequestProcessedHandler processedCallback, OnSocialRequestsSentHandler finishedCallback)
        {
            AcceptSocialRequestsCoroutineParameters parameters = new AcceptSocialRequestsCoroutineParameters();
            // The list is copied so the caller may change its own list while the coroutine is
            // still running.
            parameters.Requests = new List<SocialRequest>(requests);
            parameters.ProcessedCallback = processedCallback;
            parameters.FinishedCallback = finishedCallback;

            StartCoroutine(ReplyToSocialRequestsCoroutine(parameters));
        }

        private IEnumerator ReplyToSocialRequestsCoroutine(AcceptSocialRequestsCoroutineParameters parameters)
        {
            bool allSent = true;

            foreach (SocialRequest request in parameters.Requests)
            {
                if (request == null)
                {
                    continue;
                }

                // Marked accepted before any reply is sent, so NumberOfSocialRequests leaves it
                // out even if the reply then fails.
                request.Accepted = true;

                SocialRequestType replyType;
                if (GetReplyType(request.SocialRequestType, out replyType))
                {
                    // Stays null until the send finishes. If SendRequests returns false it never
                    // calls the callback, so the value is set here instead; otherwise the loop
                    // below waits a frame at a time for the callback.
                    bool? sent = null;
                    List<UserProfile> recipients = new List<UserProfile>();
                    recipients.Add(request.From);
                    // The reply goes back to the sender only and carries the request's own context
                    // unchanged, for example the country code of a border help request. A sender
                    // with no Facebook id makes SendRequests return false, which counts as not
                    // sent.
                    if (!SendRequests(recipients, replyType, request.Context, string.Empty, (result) => { sent = result; }))
                    {
                        sent = false;
                    }
                    while (sent == null)
                    {
                        yield return null;
                    }
                    // One failed reply makes allSent false for the whole batch, but the rest of
                    // the requests are still processed.
                    allSent &= sent.Value;
                }
                else
                {
                    // Types with no reply (responses, gifts and anything else) go to GrantReward,
                    // which ignores types it does not handle.
                    GrantReward(request);
                }

                if (parameters.ProcessedCallback != null)
                {
                    bool processed = false;
                    // The caller receives a completion action and must invoke it; until then the
                    // coroutine waits and the next request is not processed.
                    parameters.ProcessedCallback(request, () => { processed = true; });
                    while (!processed)
                    {
                        yield return null;
                    }
                }
            }

            // Every request in the batch is removed, including those whose reply failed, so a
            // failed reply is not offered again.
            RemoveRequests(parameters.Requests);

            if (parameters.FinishedCallback != null)
            {
                parameters.FinishedCallback(allSent);
            }
        }

        /// <summary>
        /// A help or energy request is answered with the matching response.
        /// </summary>
        private static bool GetReplyType(SocialRequestType requestType, out SocialRequestType replyType)
        {
            // Only the two request types have a reply; for every other type replyType is set to
            // the input and false tells the caller to grant a reward instead.
            switch (requestType)
            {
                case SocialRequestType.CountryCrossingHelpRequest:
                    replyType = SocialRequestType.CountryCrossingHelpResponse;
                    return true;
                case SocialRequestType.AskForEnergyRequest:
                    replyType = SocialRequestType.AskForEnergyResponse;
                    return true;
            }
            replyType = requestType;
            return false;
        }

        /// <summary>
        /// Amounts come from the game data; only an NPC sender's context may name its own amount.
        /// </summary>
        private static void GrantReward(SocialRequest request)
        {
            SettingData settingData = SingletonManager.Get<SettingData>();
            int amount;

            switch (request.SocialRequestType)
            {
                case SocialRequestType.CountryCrossingHelpResponse:
                    // Records the sender as a helper at the border named by the context country; a
                    // response with no sender or an empty user id grants nothing.
                    if (request.From != null && request.From.UserId != Guid.Empty)
                    {
                        SingletonManager.Get<SaveGameBehaviour>().Data.UpdateFriendsHelpingAtBorder(request.Context, request.From.UserId);
                    }
                    break;

                case SocialRequestType.AskForEnergyResponse:
                    amount = settingData.EnergyGiftAmount;
                    // Only an NPC sender's context is parsed. Example: context "25" gives 25;
                    // context "abc" makes TryParse fail and set amount to 0, so the setting amount
                    // is restored. Any other sender always gets EnergyGiftAmount.
                    if (request.From != null && request.From.IsNPC && !int.TryParse(request.Context, out amount))
                    {
                        amount = settingData.EnergyGiftAmount;
                    }
                    InGameCurrencyHelper.BuyEnergy(amount);
                    break;

                case SocialRequestType.PremiumCurrencyGift:
                    amount = settingData.DetectiveBonusRewardPGCAmount;
                    // Same rule as energy: a failed parse would leave 0, so the
                    // DetectiveBonusRewardPGCAmount setting is put back.
                    if (request.From != null && request.From.IsNPC && !int.TryParse(request.Context, out amount))
                    {
                        amount = settingData.DetectiveBonusRewardPGCAmount;
                    }
                    InGameCurrencyHelper.IncreasePremiumCurrency(amount);
                    break;
            }
        }

        /// <summary>
        /// Requests with data this game can read become SocialRequests (each one once); the sender
        /// is the friend with that Facebook id, or a new profile when the sender is not known yet.
        /// </summary>
        private void FacebookManager_OnRequestsReceived(List<FacebookRequest> requests)
        {
            // Tracks whether anything was added, so a batch of duplicates or unreadable requests
            // raises no update event.
            bool added = false;

            foreach (FacebookRequest facebookRequest in requests)
            {
                // Skips null requests, requests without an id and ids already held, so a request
                // delivered again by CheckForRequests is added only once.
                if (facebookRequest == null || string.IsNullOrEmpty(facebookRequest.Id) || FindRequest(facebookRequest.Id) != null)
                {
                    continue;
                }

                SocialRequestData requestData = null;
                ChallengeRequestData challengeRequestData = null;
                try
                {
                    requestData = SocialRequestFactory.ParseRequestData(facebookRequest.Data);
                    // A challenge carries its ChallengeRequestData as the context.
                    if (requestData != null && (requestData.RT == (int)SocialRequestType.FriendChallengeRequest || requestData.RT == (int)SocialRequestType.FriendChallengeResponse))
                    {
                        // An empty context or one that parses to null makes the whole request
                        // unreadable, so it is dropped below.
                        challengeRequestData = string.IsNullOrEmpty(requestData.C) ? null : JSONSerialiserAlternative.Parse<ChallengeRequestData>(requestData.C);
                        if (challengeRequestData == null)
                        {
                            // Challenge types need their data; clearing requestData sends the
                            // request to the skip below.
                            requestData = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A parse failure is logged and only that request is skipped; the rest of the
                    // batch is still read.
                    Logging.LogError("SocialRequestManager: could not read the data of request " + facebookRequest.Id + ": " + ex.Message);
                    requestData = null;
                }
                // RT arrives as a plain int, so values outside SocialRequestType are skipped
                // before the cast below.
                if (requestData == null || !Enum.IsDefined(typeof(SocialRequestType), requestData.RT))
                {
                    continue;
                }

                SocialRequest request = new SocialRequest();
                request.UniqueId = facebookRequest.Id;
                request.From = GetSenderProfile(facebookRequest.From);
                request.SocialRequestType = (SocialRequestType)requestData.RT;
                request.Context = requestData.C;
                request.ChallengeRequestData = challengeRequestData;

                m_socialRequests.Add(request);
                added = true;
            }

            if (added)
            {
                FireOnSocialRequestsUpdated();
            }
        }

        /// <summary>
        /// Linear search with an ordinal comparison, so ids must match exactly, case included.
        /// </summary>
        private SocialRequest FindRequest(string uniqueId)
        {
            foreach (SocialRequest request in m_socialRequests)
            {
                if (string.CompareOrdinal(request.UniqueId, uniqueId) == 0)
                {
                    return request;
                }
            }
            return null;
        }

        /// <summary>
        /// A missing sender becomes a profile with an empty name that is not the player, so callers
        /// never get a null From from here.
        /// </summary>
        private static UserProfile GetSenderProfile(UserInfo from)
        {
            UserProfile sender = null;
            if (from == null)
            {
                return new UserProfile(string.Empty, false);
            }

            // Checks every known profile but keeps only the first non-player whose Facebook id
            // matches; the player's own profile is never taken as the sender.
            SingletonManager.Get<SocialManager>().IterateUserProfiles((userProfile) =>
            {
                if (sender == null && !userProfile.IsPlayer && string.CompareOrdinal(userProfile.FacebookId, from.Id) == 0)
                {
                    sender = userProfile;
                }
            });

            if (sender == null)
            {
                // An unknown sender gets a new profile built from the Facebook name and id only;
                // it is not added to SocialManager here.
                sender = new UserProfile(from.Name, false);
                sender.FacebookId = from.Id;
                sender.FacebookName = from.Name;
            }
            return sender;
        }

        #endregion

        #region Sending

        /// <summary>
        /// Asks the friends for help at the border of the location's country.
        /// </summary>
        public void SendCountryCrossingRequests(List<UserProfile> recipients, string locationName, string trackerId, OnSocialRequestsSentHandler callback)
        {
            // The context is the country of the location. An empty country fails at once and calls
            // the callback with false, like every failure before sending starts.
            string country = MapMediator.GetCountryForLocation(locationName);
            if (string.IsNullOrEmpty(country) || !SendRequests(recipients, SocialRequestType.CountryCrossingHelpRequest, country, trackerId, callback))
            {
                if (callback != null)
                {
                    callback(false);
                }
            }
        }

        public void SendAskForEnergyRequests(List<UserProfile> recipients, int requestAmount, OnSocialRequestsSentHandler callback)
        {
            // The amount travels as its decimal string in the context, for example 5 becomes "5".
            if (!SendRequests(recipients, SocialRequestType.AskForEnergyRequest, requestAmount.ToString(), string.Empty, callback))
            {
                if (callback != null)
                {
                    callback(false);
                }
            }
        }

        /// <summary>
        /// Gives the friends the premium currency bonus earned at the location.
        /// </summary>
        public void SendPremiumCurrencyGiftRequests(List<UserProfile> recipients, string locationName, string trackerId, int premiumCurrency, OnSocialRequestsSentHandler callback)
        {
            // Sent gifts are logged with the amount and location; the location is not part of the
            // request itself.
            Logging.Log("SocialRequestManager: SendPremiumCurrencyGiftRequests: " + premiumCurrency + " from " + locationName);
            if (!SendRequests(recipients, SocialRequestType.PremiumCurrencyGift, premiumCurrency.ToString(), trackerId, callback))
            {
                if (callback != null)
                {
                    callback(false);
                }
            }
        }

        /// <summary>
        /// Lets the player pick friends who do not play yet and invites them on Facebook.
        /// </summary>
        public void SendFacebookInviteRequests(string context, string trackerId, OnSocialRequestsSentHandler callback)
        {
            // No recipient list: the recipients are picked in Facebook's dialog, limited to
            // friends who are not users of the app by the filter below.
            SendRequestsCoroutineParameters parameters = CreateParameters(null, SocialRequestType.FacebookInvite, context, trackerId, callback);
            parameters.RequestFilters = RequestFilters.Non_App_Users;
            // The invite text is the same share text used elsewhere, not one of the request
            // messages from GetMessage.
            parameters.Message = new PassiveInviteFriends().GetShareText(SocialProviderType.Facebook);

            // Checked after the parameters are built, so a failed check only costs their
            // construction; the callback then gets false and nothing is started.
            if (!CanSendFacebookRequests())
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            StartCoroutine(SendRequestsCoroutine(parameters));
        }

        /// <summary>
        /// Challenges the friend to beat the score in the data. Returns false when it can not be
        /// sent; otherwise the callback gets the outcome.
        /// </summary>
        public bool SendFriendChallengeRequest(UserProfile recipient, ChallengeRequestData challengeRequestData, OnSocialRequestsSentHandler callback)
        {
            if (recipient == null || challengeRequestData == null)
            {
                return false;
            }

            List<UserProfile> recipients = new List<UserProfile>();
            recipients.Add(recipient);
            // The challenge data is serialised as JSON into the context, the form
            // FacebookManager_OnRequestsReceived parses back into ChallengeRequestData.
            string context = JSONSerialiserAlternative.AsString(challengeRequestData);
            if (!SendRequests(recipients, SocialRequestType.FriendChallengeRequest, context, string.Empty, callback))
            {
                return false;
            }

            // The local record is stored as soon as sending has started, before Facebook reports
            // the outcome, so a failed send still leaves a saved challenge.
            FriendChallengeData friendChallengeData = new FriendChallengeData();
            friendChallengeData.From = SingletonManager.Get<SocialManager>().UserId;
            friendChallengeData.To = recipient.UserId;
            friendChallengeData.RequestData = challengeRequestData;
            // Stamped with the UTC time at which sending started.
            friendChallengeData.CreatedTimestampParsedTime = DateTime.UtcNow;
            m_dataStore.Data.FriendChallenges.Add(friendChallengeData);
            m_dataStore.Save();
            return true;
        }

        /// <summary>
        /// Answers a received challenge with the player's result (B, -1 when declined); the
        /// challenge is removed once the answer has gone. Returns false when it can not be sent.
        /// </summary>
        public bool SendFriendChallengeResponse(SocialRequest request, ChallengeRequestData challengeRequestData, OnSocialRequestsSentHandler callback)
        {
            if (request == null || request.From == null || challengeRequestData == null)
            {
                return false;
            }

            List<UserProfile> recipients = new List<UserProfile>();
            recipients.Add(request.From);
            string context = JSONSerialiserAlternative.AsString(challengeRequestData);
            // Returns whether sending started; the received challenge is removed only after a
            // successful send, and the caller's callback runs after that removal.
            return SendRequests(recipients, SocialRequestType.FriendChallengeResponse, context, string.Empty, (result) =>
            {
                if (result)
                {
                    List<SocialRequest> answered = new List<SocialRequest>();
                    answered.Add(request);
                    RemoveRequests(answered);
                }
                if (callback != null)
                {
                    callback(result);
                }
            });
        }

        /// <summary>
        /// Starts sending to the recipients with a Facebook id. Returns false (and calls nothing)
        /// when Facebook is not logged in or no recipient can be reached.
        /// </summary>
        private bool SendRequests(List<UserProfile> recipients, SocialRequestType requestType, string context, string trackerId, OnSocialRequestsSentHandler callback)
        {
            // A null list fails here; an empty list, or one whose entries are all null or lack a
            // Facebook id, fails in the check below. Either way the callback is not called.
            if (!CanSendFacebookRequests() || recipients == null)
            {
                return false;
            }

            SendRequestsCoroutineParameters parameters = CreateParameters(recipients, requestType, context, trackerId, callback);
            parameters.RequestFilters = RequestFilters.Specified;
            // The message is built with the player's name for the localised text of this request
            // type.
            parameters.Message = GetMessage(requestType, context);

            bool hasRecipient = false;
            foreach (UserProfile recipient in recipients)
            {
                // One reachable recipient is enough; those without a Facebook id are skipped later
                // in SendRequestsCoroutine.
                if (recipient != null && !string.IsNullOrEmpty(recipient.FacebookId))
                {
                    hasRecipient = true;
                }
            }
            if (!hasRecipient)
            {
                Logging.LogError("SocialRequestManager: " + requestType + ": no recipient has a Facebook id");
                return false;
            }

            StartCoroutine(SendRequestsCoroutine(parameters));
            return true;
        }

        private SendRequestsCoroutineParameters CreateParameters(List<UserProfile> recipients, SocialRequestType requestType, string context, string trackerId, OnSocialRequestsSentHandler callback)
        {
            SendRequestsCoroutineParameters parameters = new SendRequestsCoroutineParameters();
            parameters.Callback = callback;
            // No title: Facebook shows the game's name on the request dialog.
            parameters.Title = string.Empty;
            parameters.RecipientList = recipients;
            parameters.SocialRequestType = requestType;
            parameters.TrackerId = trackerId;
            // Filled by SendRequestsCoroutine with one record per distinct recipient; here its
            // count is used in the log line.
            parameters.NewRequests = new List<ServerSocialRequest>();
            parameters.SocialRequestData = new SocialRequestData();
            // RT and C are the whole payload the recipient reads back, the enum stored as its int
            // value.
            parameters.SocialRequestData.RT = (int)requestType;
            parameters.SocialRequestData.C = context;
            return parameters;
        }

        private IEnumerator SendRequestsCoroutine(SendRequestsCoroutineParameters parameters)
        {
            Guid playerId = SingletonManager.Get<SocialManager>().UserId;
            List<string> to = null;
            // A null list (the invite case) leaves to null, so no recipient ids are passed and the
            // recipients come from the dialog.
            if (parameters.RecipientList != null)
            {
                to = new List<string>();
                foreach (UserProfile recipient in parameters.RecipientList)
                {
                    // Duplicate Facebook ids are sent once. Example: profiles with ids a, b and a
                    // give to = [a, b] and two records in NewRequests.
                    if (recipient == null || string.IsNullOrEmpty(recipient.FacebookId) || to.Contains(recipient.FacebookId))
                    {
                        continue;
                    }

                    to.Add(recipient.FacebookId);

                    ServerSocialRequest newRequest = new ServerSocialRequest();
                    // Each record gets a fresh id, from the player to the recipient's user id,
                    // holding the type and context.
                    newRequest.Id = Guid.NewGuid();
                    newRequest.From = playerId;
                    newRequest.To = recipient.UserId;
                    newRequest.SocialRequestType = parameters.SocialRequestType;
                    newRequest.Context = parameters.SocialRequestData.C;
                    parameters.NewRequests.Add(newRequest);
                }
            }

            bool? sent = null;
            FacebookManager facebookManager = SingletonManager.Get<FacebookManager>();
            // The data argument is the serialised SocialRequestData; the callback only records the
            // result, ignoring the request id and recipient ids.
            bool started = facebookManager.SendRequest(
                (to == null) ? null : to.ToArray(),
                parameters.Message,
                parameters.RequestFilters,
                null,
                null,
                JSONSerialiserAlternative.AsString(parameters.SocialRequestData),
                parameters.Title,
                (result, requestId, recipientIds) => { sent = result; });
            // If Facebook could not start the request no callback will come, so false is set here
            // to keep the wait below from running for ever.
            if (!started)
            {
                sent = false;
            }

            // Waits a frame at a time until the Facebook callback has set the result.
            while (sent == null)
            {
                yield return null;
            }

            Logging.Log("SocialRequestManager: " + parameters.SocialRequestType + " sent=" + sent.Value + " to " + parameters.NewRequests.Count + " recipients");

            TelemetryManager telemetryManager = SingletonManager.Get<TelemetryManager>();
            if (telemetryManager != null)
            {
                // One telemetry event per send with the type and result; the tracker id is added
                // only when given, so requests without one log just these two.
                TelemetryParams telemetryParams = new TelemetryParams("RequestType", parameters.SocialRequestType.ToString());
                telemetryParams.Add("Result", sent.Value.ToString());
                if (!string.IsNullOrEmpty(parameters.TrackerId))
                {
                    telemetryParams.Add("TrackerId", parameters.TrackerId);
                }
                telemetryManager.LogEvent("SocialRequestSent", telemetryParams);
            }

            // The caller's callback runs last, after logging and telemetry, with the same result.
            if (parameters.Callback != null)
            {
                parameters.Callback(sent.Value);
            }
        }

        private static bool CanSendFacebookRequests()
        {
            // Logs an error each time it fails, so every send attempt while logged out is logged.
            FacebookManager facebookManager = SingletonManager.Get<FacebookManager>();
            if (facebookManager == null || !facebookManager.IsLoggedIn)
            {
                Logging.LogError("SocialRequestManager: Facebook is not logged in");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The text the friend sees, the same the game shows for the request, with the player as
        /// the sender.
        /// </summary>
        private static string GetMessage(SocialRequestType requestType, string context)
        {
            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            string playerName = SingletonManager.Get<SocialManager>().PlayerName;
            SettingData settingData = SingletonManager.Get<SettingData>();

            switch (requestType)
            {
                case SocialRequestType.CountryCrossingHelpRequest:
                    // The localisation key is built from the context country. Example: context
                    // "FR" gives the key GUI_Social_BorderRequestFR_Message.
                    return localisationBehaviour.GetFormattedText("GUI_Social_BorderRequest" + context + "_Message", playerName);
                case SocialRequestType.CountryCrossingHelpResponse:
                    return localisationBehaviour.GetFormattedText("GUI_Social_BorderRequestAck" + context + "_Message", playerName);
                case SocialRequestType.AskForEnergyRequest:
                    // Both energy messages show the EnergyGiftAmount setting, not the amount
                    // carried in the context.
                    return localisationBehaviour.GetFormattedText("GUI_Social_EnergyGiftRequest_Message", playerName, settingData.EnergyGiftAmount);
                case SocialRequestType.AskForEnergyResponse:
                    return localisationBehaviour.GetFormattedText("GUI_Social_EnergyGiftResponse_Message", playerName, settingData.EnergyGiftAmount);
                case SocialRequestType.PremiumCurrencyGift:
                    return localisationBehaviour.GetFormattedText("GUI_Social_PremiumCurrencyGift_Message", playerName, settingData.DetectiveBonusRewardPGCAmount);
                case SocialRequestType.FriendChallengeRequest:
                    return localisationBehaviour.GetFormattedText("GUI_Social_FriendChallengeRequest_Message", playerName);
                case SocialRequestType.FriendChallengeResponse:
                    return localisationBehaviour.GetFormattedText("GUI_Social_FriendChallengeResponse_Message", playerName);
            }
            // FacebookInvite and any type not listed above use the invite share text.
            return new PassiveInviteFriends().GetShareText(SocialProviderType.Facebook);
        }

        #endregion

        private void FireOnSocialRequestsUpdated()
        {
            // Checked for null because an event with no subscribers is null and invoking it would
            // throw.
            if (OnSocialRequestsUpdated != null)
            {
                OnSocialRequestsUpdated();
            }
        }
    }
}
