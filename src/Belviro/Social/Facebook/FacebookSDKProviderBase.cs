using System;
using System.Collections.Generic;
using UnityEngine;

using Belviro.Social.Common;
using Belviro.Social.Facebook.FacebookSDKData;

namespace Belviro.Social.Facebook
{
    /// <summary>
    /// Base for the Facebook SDK providers. It does the provider work in terms of a few SDK calls
    /// (the FB* hooks) that each subclass makes, and the subclasses hand every SDK answer back to
    /// the matching FB*ResultHandler here as (error, text), an empty error meaning success.
    /// </summary>
    public abstract class FacebookSDKProviderBase : FacebookProviderBase
    {
        /// <summary>
        /// Answer of a permissions query: result is false and permissions null when it failed.
        /// </summary>
        protected delegate void OnPermissionsHandler(bool result, PermissionsResponse permissions);

        private string m_username = string.Empty;

        /// <summary>
        /// RefreshInfo callbacks waiting for the profile answer; each is called once.
        /// </summary>
        private readonly List<SocialProviderDelegate> m_refreshInfoCallbacks = new List<SocialProviderDelegate>();

        /// <summary>
        /// The user-to-user requests from the last app request answer, so AcceptAllRequests can
        /// delete them.
        /// </summary>
        private readonly List<FacebookRequest> m_receivedRequests = new List<FacebookRequest>();

        public override bool IsInitialised { get; protected set; }

        public override string Username
        {
            get { return m_username; }
            protected set { m_username = value; }
        }

        #region SDK hooks

        protected abstract void FBGetPicture(string userId, PictureDownloadedDelegate callback);
        protected abstract void FBRequestInfo();
        protected abstract void FBGetAppRequests();
        protected abstract void FBGetDeepLink();
        protected abstract void FBSendAppRequests(string[] to, string message, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, OnRequestsSentHandler callback);
        protected abstract void FBDeleteAppRequests(List<FacebookRequest> requests);
        protected abstract void FBPermissions(OnPermissionsHandler callback);
        protected abstract void FBSharePost(string[] to, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback);

        #endregion

        #region FacebookProviderBase implementation

        public override void Logout()
        {
            m_username = string.Empty;
            m_receivedRequests.Clear();
            base.Logout();
        }

        /// <summary>
        /// Asks for the player's profile and friends; the callback gets the outcome once the answer
        /// has arrived. Returns false (and calls nothing) when not logged in.
        /// </summary>
        public override bool RefreshInfo(SocialProviderDelegate callback)
        {
            if (!IsInitialised || !IsLoggedIn)
            {
                Logging.LogError(ProviderName + ": RefreshInfo: not logged in");
                return false;
            }

            if (callback != null)
            {
                m_refreshInfoCallbacks.Add(callback);
            }

            FBRequestInfo();
            return true;
        }

        public override void CheckForRequests()
        {
            if (!IsInitialised || !IsLoggedIn)
            {
                Logging.LogError(ProviderName + ": CheckForRequests: not logged in");
                return;
            }

            FBGetAppRequests();
        }

        public override bool GetProfilePicFor(string userId, PictureDownloadedDelegate callback)
        {
            if (!IsInitialised || !IsLoggedIn)
            {
                Logging.LogError(ProviderName + ": GetProfilePicFor: not logged in");
                return false;
            }

            FBGetPicture(userId, callback);
            return true;
        }

        public override bool SendRequest(string[] to, string message, RequestFilters filters, string[] excludeIds, int? maxRecipients, string data, string title, OnRequestsSentHandler callback)
        {
            if (!IsInitialised)
            {
                Logging.LogError(ProviderName + ": SendRequest: not initialised");
                return false;
            }

            FBSendAppRequests(to, message, GetFilterList(filters), excludeIds, maxRecipients, data, title, callback);
            return true;
        }

        /// <summary>
        /// Accepting a request deletes it on Facebook, so it is not received again.
        /// </summary>
        public override void AcceptRequests(List<FacebookRequest> requests)
        {
            if (requests == null || requests.Count == 0)
            {
                return;
            }

            FBDeleteAppRequests(new List<FacebookRequest>(requests));
        }

        public override void AcceptAllRequests()
        {
            AcceptRequests(m_receivedRequests);
        }

        public override bool PostShare(string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback)
        {
            return PostShare(null, message, photoUrl, localImageDataPath, reference, properties, callback);
        }

        public override bool PostShare(string[] userIds, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback)
        {
            if (!IsInitialised)
            {
                Logging.LogError(ProviderName + ": PostShare: not initialised");
                return false;
            }

            FBSharePost(userIds, message, photoUrl, localImageDataPath, reference, properties, callback);
            return true;
        }

        #endregion

        #region Result handlers

        /// <summary>
        /// A login counts only when there is no error and the SDK reports a logged-in user; the
        /// profile is then requested so the player's info and friends follow.
        /// </summary>
        protected void FBLoginResultHandler(string error, SocialProviderDelegate callback)
        {
            bool success = string.IsNullOrEmpty(error) && IsLoggedIn;

            if (success)
            {
                Logging.Log(ProviderName + ": Login succeeded for " + UserId);
                FBRequestInfo();
            }
            else
            {
                Logging.LogError(ProviderName + ": Login failed: " + error);
            }

            if (callback != null)
            {
                callback(success);
            }
        }

        /// <summary>
        /// Stores the picture on the user's profile (an empty id or "me" is the player) and tells
        /// the caller and the OnUserInfoUpdated listeners.
        /// </summary>
        protected void FBGetPictureResultHandler(string userId, string error, Texture2D texture, PictureDownloadedDelegate callback)
        {
            string id = userId;
            if (string.IsNullOrEmpty(id) || string.CompareOrdinal(id, "me") == 0)
            {
                id = UserId;
            }

            UserInfo userInfo = GetOrAddUserInfo(id);
            bool success = string.IsNullOrEmpty(error) && texture != null;

            if (success)
            {
                userInfo.ProfilePic = texture;
            }
            else
            {
                Logging.LogError(ProviderName + ": GetPicture failed for " + id + ": " + error);
            }

            if (callback != null)
            {
                callback(userInfo, success);
            }

            if (success)
            {
                FireOnUserInfoUpdated(userInfo, true);
            }
        }

        /// <summary>
        /// Reads the player's profile and friend list (ProfileRequestResponse) into the profile
        /// cache, then calls the waiting RefreshInfo callbacks.
        /// </summary>
        protected void FBRequestInfoResultHandler(string error, string text)
        {
            bool success = false;

            if (!string.IsNullOrEmpty(error))
            {
                Logging.LogError(ProviderName + ": RequestInfo failed: " + error);
            }
            else
            {
                ProfileRequestResponse response = null;
                try
                {
                    response = JSONSerialiserAlternative.Parse<ProfileRequestResponse>(text);
                }
                catch (Exception e)
                {
                    Logging.LogError(ProviderName + ": RequestInfo: could not read the answer: " + e.Message);
                }

                if (response != null && !string.IsNullOrEmpty(response.id))
                {
                    UserInfo player = GetOrAddUserInfo(response.id);
                    player.IsPlayer = true;
                    player.Name = string.IsNullOrEmpty(response.first_name) ? response.name : response.first_name;
                    player.Gender = response.gender;
                    Username = string.IsNullOrEmpty(response.name) ? player.Name : response.name;

                    if (response.friends != null && response.friends.data != null)
                    {
                        foreach (Person friend in response.friends.data)
                        {
                            if (friend == null || string.IsNullOrEmpty(friend.id))
                            {
                                continue;
                            }

                            UserInfo friendInfo = GetOrAddUserInfo(friend.id);
                            friendInfo.IsPlayer = false;
                            friendInfo.Name = string.IsNullOrEmpty(friend.first_name) ? friend.name : friend.first_name;
                            if (!string.IsNullOrEmpty(friend.gender))
                            {
                                friendInfo.Gender = friend.gender;
                            }
                        }
                    }

                    success = true;
                    FireOnUserInfoUpdated(player, false);
                    FireOnProfilesUpdated();
                }
                else
                {
                    Logging.LogError(ProviderName + ": RequestInfo: no profile in the answer");
                }
            }

            List<SocialProviderDelegate> callbacks = new List<SocialProviderDelegate>(m_refreshInfoCallbacks);
            m_refreshInfoCallbacks.Clear();
            foreach (SocialProviderDelegate callback in callbacks)
            {
                callback(success);
            }
        }

        /// <summary>
        /// Turns the user-to-user app requests into FacebookRequests and hands them to the
        /// OnRequestsReceived listeners; requests with no sender are ignored.
        /// </summary>
        protected void FBGetAppRequestsResultHandler(string error, string text)
        {
            if (!string.IsNullOrEmpty(error))
            {
                Logging.LogError(ProviderName + ": GetAppRequests failed: " + error);
                return;
            }

            AppRequestResponse response = null;
            try
            {
                response = JSONSerialiserAlternative.Parse<AppRequestResponse>(text);
            }
            catch (Exception e)
            {
                Logging.LogError(ProviderName + ": GetAppRequests: could not read the answer: " + e.Message);
            }

            if (response == null || response.data == null)
            {
                return;
            }

            List<FacebookRequest> requests = new List<FacebookRequest>();
            foreach (AppRequest appRequest in response.data)
            {
                if (appRequest == null || !appRequest.IsUserToUserRequest())
                {
                    continue;
                }

                requests.Add(new FacebookRequest
                {
                    Id = appRequest.id,
                    From = new UserInfo
                    {
                        Id = appRequest.from.id,
                        Name = appRequest.from.name,
                        SocialProviderType = SocialProviderType.Facebook
                    },
                    Data = appRequest.data
                });
            }

            m_receivedRequests.Clear();
            m_receivedRequests.AddRange(requests);

            Logging.Log(ProviderName + ": GetAppRequests: " + requests.Count + " requests");

            if (requests.Count > 0)
            {
                FireOnRequestsReceived(requests);
            }
        }

        /// <summary>
        /// The deep link is only logged; an empty one means the game was not started from
        /// Facebook.
        /// </summary>
        protected void FBGetDeepLinkResultHandler(string error, string text)
        {
            if (!string.IsNullOrEmpty(error))
            {
                Logging.LogError(ProviderName + ": GetDeepLink failed: " + error);
                return;
            }

            if (!string.IsNullOrEmpty(text))
            {
                Logging.Log(ProviderName + ": Deep link = " + text);
            }
        }

        /// <summary>
        /// Reports the request id and recipients of a sent request (SendRequestResponse); a failed,
        /// cancelled or unreadable answer reports (false, empty, null).
        /// </summary>
        protected void FBSendAppRequestsResultHandler(string error, string text, OnRequestsSentHandler callback)
        {
            bool success = false;
            string requestId = string.Empty;
            List<string> to = null;

            if (!string.IsNullOrEmpty(error))
            {
                Logging.LogError(ProviderName + ": SendAppRequests failed: " + error);
            }
            else
            {
                SendRequestResponse response = null;
                try
                {
                    if (!string.IsNullOrEmpty(text))
                    {
                        response = JSONSerialiserAlternative.Parse<SendRequestResponse>(text);
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError(ProviderName + ": SendAppRequests: could not read the answer: " + e.Message);
                }

                // An answer without a request id means the player cancelled the dialog; no answer
                // text at all is a plain success.
                if (response == null)
                {
                    success = string.IsNullOrEmpty(text);
                }
                else if (!string.IsNullOrEmpty(response.request))
                {
                    success = true;
                    requestId = response.request;
                    to = response.to;
                }
            }

            if (callback != null)
            {
                callback(success, requestId, to);
            }
        }

        /// <summary>
        /// A deleted request is forgotten; a failed delete is only logged.
        /// </summary>
        protected void FBDeleteAppRequestsResultHandler(string error, string text, FacebookRequest request)
        {
            if (!string.IsNullOrEmpty(error))
            {
                Logging.LogError(ProviderName + ": DeleteAppRequests failed for " + request.Id + ": " + error);
                return;
            }

            m_receivedRequests.Remove(request);
        }

        /// <summary>
        /// Reads the permissions answer; the callback gets null when the query failed or the answer
        /// could not be read.
        /// </summary>
        protected void FBPermissionsResultHandler(string error, string text, Action<PermissionsResponse> callback)
        {
            PermissionsResponse response = null;

            if (!string.IsNullOrEmpty(error))
            {
                Logging.LogError(ProviderName + ": Permissions failed: " + error);
            }
            else
            {
                try
                {
                    response = JSONSerialiserAlternative.Parse<PermissionsResponse>(text);
                }
                catch (Exception e)
                {
                    Logging.LogError(ProviderName + ": Permissions: could not read the answer: " + e.Message);
                }
            }

            if (callback != null)
            {
                callback(response);
            }
        }

        protected void FBFeedResultHandler(string error, string text, OnSharePostedHandler callback)
        {
            bool success = string.IsNullOrEmpty(error);

            if (!success)
            {
                Logging.LogError(ProviderName + ": Feed failed: " + error);
            }

            if (callback != null)
            {
                callback(success);
            }
        }

        #endregion

        private UserInfo GetOrAddUserInfo(string userId)
        {
            UserInfo userInfo;
            if (!m_profileInfo.TryGetValue(userId, out userInfo))
            {
                userInfo = new UserInfo
                {
                    Id = userId,
                    IsPlayer = (string.CompareOrdinal(userId, UserId) == 0),
                    SocialProviderType = SocialProviderType.Facebook
                };
                m_profileInfo.Add(userId, userInfo);
            }
            return userInfo;
        }

        /// <summary>
        /// The SDK's filter list: null lets the player choose anyone (or the given recipients).
        /// </summary>
        private static List<object> GetFilterList(RequestFilters filters)
        {
            switch (filters)
            {
                case RequestFilters.App_Users:
                    return new List<object> { "app_users" };
                case RequestFilters.Non_App_Users:
                    return new List<object> { "app_non_users" };
                default:
                    return null;
            }
        }
    }
}
