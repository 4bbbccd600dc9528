/*
 * Signs the player into Twitter through the Prime31 Android plugin, then fills the inherited
 * profile map with the player's own entry, profile picture and mutual followers, and posts status
 * updates or direct messages. Every performRequest call goes through one queue. Callers add a
 * RequestCallParams with AddAndWaitForRequestCoroutine and poll until PerformRequestsCoroutine has
 * sent it, paired it with the next requestDidFinish or requestDidFail event, written the result
 * back into the same object and removed it. The result events carry no request identity, so only
 * one request is in flight at a time and results are matched by order. Initialise must run first,
 * because it subscribes the plugin events and starts the queue loop.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31;
using Belviro.Core;
using Belviro.Network.Analytics;
using Belviro.Social.Common;
using UnityEngine;
using CoreBehaviour.SharedDllSourceCode.CoreBehaviour;
using System;

namespace Belviro.Social.Twitter.Providers
{
    public class P31TwitterProvider : TwitterProviderBase
    {
        /// <summary>
        /// Set once the TwitterManager events are subscribed, so repeated Initialise calls add no
        /// duplicate handlers and OnDestroy removes only what was added.
        /// </summary>
        private bool m_connectedToEvents;

        /// <summary>
        /// Pending caller of Login. OnLoginCallback invokes it at most once and then clears it, so
        /// login outcomes that arrive without a new Login call are not reported to anyone.
        /// </summary>
        private SocialProviderDelegate m_loginCallback;
        /// <summary>
        /// Identity of the logged-in player, filled by VerifyCredentialsCoroutine and cleared by
        /// Logout. An empty m_userId makes RefreshInfoCoroutine and GetFriendsCoroutine stop early.
        /// </summary>
        private string m_screenName = string.Empty;
        private string m_name = string.Empty;
        private string m_userId = string.Empty;

        /// <summary>
        /// Guards every read and write of m_requests made by the enqueue coroutine and the queue
        /// loop.
        /// </summary>
        private object m_lock = new object();

        private bool m_shouldRun = true;

        /// <summary>
        /// Keeps Initialise from starting a second PerformRequestsCoroutine, which would send
        /// another request while the first still waits for its result.
        /// </summary>
        private bool m_requestLoopStarted;

        /// <summary>
        /// First-in, first-out queue of calls. The head stays in the list while it is in flight,
        /// and its removal is the signal that AddAndWaitForRequestCoroutine polls for.
        /// </summary>
        private List<RequestCallParams> m_requests = new List<RequestCallParams>();

        /// <summary>
        /// Result of the in-flight request, written by the plugin event handlers. A null
        /// m_lastResult means no answer has arrived yet; true comes paired with m_lastResultObject;
        /// false means the request failed.
        /// </summary>
        private object m_lastResultObject;
        private bool? m_lastResult;

        /// <summary>
        /// Inspector-set values, passed to TwitterAndroid.init on every Initialise.
        /// </summary>
        [SerializeField]
        private string m_urlScheme = "enigmaexpress-twitter";
        [SerializeField]
        private string m_oAuthConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
        [SerializeField]
        private string m_oAuthConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";

        protected override string ProviderName { get { return "P31Twitter"; } }

        /// <summary>
        /// Asks the plugin on every read instead of caching the answer, so it reflects sessions
        /// started or ended outside this class.
        /// </summary>
        public override bool IsLoggedIn { get { return TwitterAndroid.isLoggedIn(); } }

        public override string UserId { get { return m_userId; } }

        /// <summary>
        /// Display name. It falls back to the screen name when the profile name is empty.
        /// </summary>
        public override string Username { get { return (string.IsNullOrEmpty(m_name)) ? m_screenName : m_name; } }

        /// <summary>
        /// May be called more than once. The plugin init runs on every call, but the event
        /// subscription and the queue loop are each guarded by their flag. IsInitialised is set as
        /// soon as init has been called.
        /// </summary>
        public override void Initialise(SingletonBehaviour.WaitingFor waitingFor)
        {
            Logging.Log("P31Twitter: Initialise ProviderType=" + ( (UnityEngine.Object)this ).ToString() + ", OAuthConsumerKey=" + m_oAuthConsumerKey + ", urlScheme=" + m_urlScheme);
            base.Initialise(waitingFor);

            if (!m_connectedToEvents)
            {
                TwitterManager.loginSucceededEvent += TwitterManager_loginSucceededEvent;
                TwitterManager.loginFailedEvent += TwitterManager_loginFailedEvent;

                TwitterManager.requestDidFinishEvent += TwitterManager_requestDidFinishEvent;
                TwitterManager.requestDidFailEvent += TwitterManager_requestDidFailEvent;

                TwitterManager.tweetSheetCompletedEvent += TwitterManager_tweetSheetCompletedEvent;

                m_connectedToEvents = true;
            }
            TwitterAndroid.init(m_oAuthConsumerKey, m_oAuthConsumerSecret, m_urlScheme);
            if (!m_requestLoopStarted)
            {
                m_requestLoopStarted = true;
                StartCoroutine(PerformRequestsCoroutine());
            }
            IsInitialised = true;
        }


        /// <summary>
        /// The TwitterManager events are static, so without this the handlers would stay subscribed
        /// after the component is destroyed and would keep being called.
        /// </summary>
        void OnDestroy()
        {
            if (m_connectedToEvents)
            {
                TwitterManager.loginSucceededEvent -= TwitterManager_loginSucceededEvent;
                TwitterManager.loginFailedEvent -= TwitterManager_loginFailedEvent;

                TwitterManager.requestDidFinishEvent -= TwitterManager_requestDidFinishEvent;
                TwitterManager.requestDidFailEvent -= TwitterManager_requestDidFailEvent;

                TwitterManager.tweetSheetCompletedEvent -= TwitterManager_tweetSheetCompletedEvent;
                m_connectedToEvents = false;
            }
        }

        private void TwitterManager_tweetSheetCompletedEvent(bool didSucceed)
        {
            Logging.Log("P31Twitter: tweetSheetCompletedEvent: didSucceed=" + didSucceed);
        }

        /// <summary>
        /// Any failure event completes the current queued request as failed; the error text is only
        /// logged.
        /// </summary>
        private void TwitterManager_requestDidFailEvent(string error)
        {
            m_lastResult = false;
            Logging.LogError("P31Twitter: requestDidFailEvent: " + error);

        }

        /// <summary>
        /// Completes the current queued request. Once PerformRequestsCoroutine sees m_lastResult
        /// set to true, it copies this payload into that request.
        /// </summary>
        private void TwitterManager_requestDidFinishEvent(object result)
        {
            m_lastResultObject = result;
            m_lastResult = true;
            if (result != null)
            {
                // The payload is re-encoded to JSON only for the log line.
                Logging.Log("P31Twitter: requestDidFinishEvent: " + Prime31.Json.encode(result));
            }
            else
            {
                Logging.Log("P31Twitter: requestDidFinishEvent: null");
            }
        }

        private void TwitterManager_loginFailedEvent(string error)
        {
            Logging.LogError("P31Twitter: login failed: " + error);
            // A failure carrying the text "twitterInitialized" is treated as the plugin's ready
            // signal, not as a failed login, so no login callback runs for it.
            if (error == "twitterInitialized")
            {
                IsInitialised = true;
            }
            else
            {
                OnLoggedIn(false);
            }
        }

        private void TwitterManager_loginSucceededEvent(string username)
        {
            Logging.Log("P31Twitter: Successfully logged in to Twitter: " + username);
            OnLoggedIn(true);
        }



        /// <summary>
        /// Stores the callback for OnLoginCallback. If the plugin already has a session, the
        /// credential check starts at once; otherwise the login dialog is shown and the login
        /// events continue the flow through OnLoggedIn. A second Login before the first finishes
        /// replaces the stored callback, so only the latest caller is answered.
        /// </summary>
        public override void Login(SocialProviderDelegate callback)
        {
            Logging.Log("P31Twitter: Login ");
            m_loginCallback = callback;
            bool noCallbackRequired = false;
            if (TwitterAndroid.isLoggedIn())
            {
                Logging.Log("P31Twitter: Login: isLoggedIn == true ");
                noCallbackRequired = true;
            }
            else
            {
                TwitterAndroid.showLoginDialog(true);
            }

            if (noCallbackRequired)
            {
                Logging.Log("P31Twitter: Login: already logged in");
                OnLoggedIn(true);
            }
        }




        /// <summary>
        /// Clears the cached identity and profiles before logging out of the plugin. Nulling the
        /// callback means a login still in progress finishes without telling its caller.
        /// </summary>
        public override void Logout()
        {
            Logging.Log("P31Twitter: Logout ");
            m_loginCallback = null;
            m_screenName = string.Empty;
            m_name = string.Empty;
            m_userId = string.Empty;
            m_profileInfo.Clear();
            TwitterAndroid.logout();
        }


        /// <summary>
        /// Returns at once and reports true to the callback as soon as the refresh has started. The
        /// picture and friends arrive later through the update events. A false return only means
        /// the player is not logged in.
        /// </summary>
        public override bool RefreshInfo(SocialProviderDelegate callback)
        {
            Logging.Log("P31Twitter: RefreshInfo");
            if (!IsLoggedIn)
            {
                Logging.LogError("P31Twitter: RefreshInfo: not logged in");
                return false;
            }

            StartCoroutine(RefreshInfoCoroutine());

            if (callback != null)
            {
                callback(true);
            }
            return true;
        }



        /// <summary>
        /// Starts the lookup by method name, because the string overload of StartCoroutine is what
        /// carries the single params object. True means only that the lookup was started; the
        /// outcome arrives through the callback.
        /// </summary>
        public override bool GetProfilePicFor(string userId, PictureDownloadedDelegate callback)
        {
            Logging.LogError("P31Twitter: GetProfilePicFor: Not implemented for this platform");
            if (!IsLoggedIn)
            {
                Logging.LogError("P31Twitter: GetProfilePicFor: not logged in");
                return false;
            }

            RequestProfilePicParams requestParams = new RequestProfilePicParams()
            {
                UserId = userId,
                Callback = callback,
            };
            StartCoroutine("GetProfilePicCoroutine", requestParams);
            return true;
        }



        /// <summary>
        /// The reference and properties arguments are not used. The values are handed to
        /// PostShareCoroutine, and true means only that it was started.
        /// </summary>
        public override bool PostShare(string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback)
        {
            Logging.Log("P31Twitter: PostShare");
            if (!IsLoggedIn)
            {
                Logging.LogError("P31Twitter: PostShare: not logged in");
                return false;
            }

            RequestPostShareParams requestParams = new RequestPostShareParams()
            {
                Callback = callback,
                LocalImageDataPath = localImageDataPath,
                PhotoUrl = photoUrl,
                Message = message,
            };
            StartCoroutine("PostShareCoroutine", requestParams);
            return true;
        }



        /// <summary>
        /// Same as the overload above, except that a non-null userIds turns the share into one
        /// direct message per id.
        /// </summary>
        public override bool PostShare(string[] userIds, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback)
        {
            Logging.Log("P31Twitter: PostShare");
            if (!IsLoggedIn)
            {
                Logging.LogError("P31Twitter: PostShare: not logged in");
                return false;
            }

            RequestPostShareParams requestParams = new RequestPostShareParams()
            {
                To = userIds,
                Callback = callback,
                LocalImageDataPath = localImageDataPath,
                PhotoUrl = photoUrl,
                Message = message,
            };
            StartCoroutine("PostShareCoroutine", requestParams);
            return true;
        }




        /// <summary>
        /// Success is not reported yet. The caller is answered only after
        /// VerifyCredentialsCoroutine has loaded and checked the account.
        /// </summary>
        private void OnLoggedIn(bool succeeded)
        {
            if (succeeded)
            {
                StartCoroutine(VerifyCredentialsCoroutine());
            }
            else
            {
                OnLoginCallback(false);
            }
        }



        /// <summary>
        /// Loads the signed-in account. Any failed step reports the login as failed, so a session
        /// without a usable id string counts as not logged in. On success the player's profile
        /// entry is reused or created, the login callback runs, the user-info event fires, and a
        /// refresh starts for the picture and friends.
        /// </summary>
        private IEnumerator VerifyCredentialsCoroutine()
        {
            Logging.Log("P31Twitter: VerifyCredentialsCoroutine: ");

            RequestCallParams requestParams = new RequestCallParams()
            {
                RequestUrl = "/1.1/account/verify_credentials.json",
                MethodType = "get",
                Parameters = new Dictionary<string, string>
                {
                    {"include_user_entities", "false"},
                    {"skip_status", "true"},
                },
            };
            // Goes through the shared queue and resumes only after the queue loop has written the
            // result into requestParams.
            yield return StartCoroutine("AddAndWaitForRequestCoroutine", requestParams);

            if (!requestParams.RequestResult)
            {
                Logging.LogError("P31Twitter: VerifyCredentialsCoroutine: Request failed");
                OnLoginCallback(false);
                yield break;
            }

            var requestResultObject = requestParams.RequestResultObject as Prime31.JsonObject;
            if (requestResultObject == null)
            {
                Logging.LogError("P31Twitter: VerifyCredentialsCoroutine: RequestResultObject is not a Prime31.JsonObject");
                OnLoginCallback(false);
                yield break;
            }

            // A body that holds an errors key counts as a failure even though the request event
            // reported success.
            if (requestResultObject.ContainsKey("errors"))
            {
                Logging.LogError("P31Twitter: VerifyCredentialsCoroutine: RequestResultObject has errors: " + requestResultObject["errors"]);
                OnLoginCallback(false);
                yield break;
            }

            // The JsonObject is turned back into text so the project's own parser can fill a
            // TwitterUserObject from it.
            string requestJSONString = requestResultObject.ToString();
            Logging.Log("P31Twitter: VerifyCredentialsCoroutine: RequestResultObject = " + requestJSONString);

            TwitterUserObject twitterUserObject = JSONSerialiserAlternative.Parse<TwitterUserObject>(requestJSONString);
            if (twitterUserObject == null)
            {
                Logging.LogError("P31Twitter: VerifyCredentialsCoroutine: RequestResultObject failed to deserialise as a 'TwitterUserObject'");
                OnLoginCallback(false);
                yield break;
            }

            m_screenName = twitterUserObject.screen_name;
            m_userId = twitterUserObject.id_str;
            m_name = twitterUserObject.name;

            // An empty id fails the login, because the profile map and all later lookups are keyed
            // by it.
            if (string.IsNullOrEmpty(m_userId))
            {
                Logging.LogError("P31Twitter: VerifyCredentialsCoroutine: userid is empty");
                OnLoginCallback(false);
                yield break;
            }

            UserInfo playerInfo;
            // An entry may already exist, for example one created by a picture lookup, so it is
            // reused and marked as the player instead of being added a second time.
            if (m_profileInfo.ContainsKey(m_userId))
            {
                playerInfo = m_profileInfo[m_userId];
                playerInfo.Id = m_userId;
                playerInfo.IsPlayer = true;
            }
            else
            {
                playerInfo = new UserInfo()
                {
                    Id = m_userId,
                    IsPlayer = true,
                    SocialProviderType = SocialProviderType.Twitter,
                };
                m_profileInfo.Add(m_userId, playerInfo);
            }

            if (!string.IsNullOrEmpty(m_name))
            {
                playerInfo.Name = m_name;
            }
            else
            {
                playerInfo.Name = m_screenName;
            }

            // The callback runs before the user-info event and the refresh, so the caller sees
            // login success with the names already set.
            OnLoginCallback(true);

            FireOnUserInfoUpdated(playerInfo, false);
            StartCoroutine(RefreshInfoCoroutine());
        }




        /// <summary>
        /// Does nothing when no callback is pending, so telemetry is logged only for logins started
        /// through Login. Identity fields are sent only on success.
        /// </summary>
        private void OnLoginCallback(bool succeeded)
        {
            if (m_loginCallback != null)
            {
                TelemetryParams telemetryParams = new TelemetryParams("Authentication", succeeded.ToString());
                if (succeeded)
                {
                    telemetryParams.Add("TwitterUserName", m_screenName);
                    telemetryParams.Add("TwitterName", m_name);
                    telemetryParams.Add("TwitterUserId", m_userId);
                }
                SingletonManager.Get<TelemetryManager>().LogEvent("Twitter", telemetryParams);

                m_loginCallback(succeeded);
                // Cleared after the call so that a second outcome, such as a later failure, cannot
                // answer the same caller twice.
                m_loginCallback = null;
            }
        }







        /// <summary>
        /// Skips the picture download when the player's entry already holds a texture. The friends
        /// step runs only when the UseTwitterFriends setting is on; otherwise profiles are
        /// announced as updated straight away.
        /// </summary>
        private IEnumerator RefreshInfoCoroutine()
        {
            if (string.IsNullOrEmpty(m_userId))
            {
                Logging.LogError("P31Twitter: RefreshPlayerInfoCoroutine: No userid");
                yield break;
            }

            bool getProfilePic = true;
            if (m_profileInfo.ContainsKey(m_userId))
            {
                var userInfo = m_profileInfo[m_userId];
                if (userInfo.ProfilePic != null)
                {
                    getProfilePic = false;
                }
            }

            if (getProfilePic)
            {
                RequestProfilePicParams parameters = new RequestProfilePicParams()
                {
                    UserId = m_userId,
                    Callback = delegate(UserInfo userInfo, bool result)
                    {
                        if (result)
                        {
                            Logging.Log("P31Twitter: RefreshPlayerInfoCoroutine: Player pic downloaded");
                        }
                        else
                        {
                            Logging.LogError("P31Twitter: RefreshPlayerInfoCoroutine: Player pic failed to downloaded");
                        }
                    },
                };
                yield return StartCoroutine("GetProfilePicCoroutine", parameters);
            }

            Logging.Log("P31Twitter: RefreshPlayerInfoCoroutine: Getting friends for " + m_userId);
            if (SingletonManager.Get<HSecrets.SettingData>().UseTwitterFriends)
            {
                yield return StartCoroutine(GetFriendsCoroutine());
            }
            else
            {
                FireOnProfilesUpdated();
            }
        }



        /// <summary>
        /// Takes an object because it is started by name through StartCoroutine's single-argument
        /// overload, and its first yield delays the work by one frame. An entry for the id is found
        /// or created before the request is sent, so the callback always receives a UserInfo, even
        /// on failure.
        /// </summary>
        private IEnumerator GetProfilePicCoroutine(object requestProfilePicParamsObject)
        {
            yield return null;
            RequestProfilePicParams requestProfilePicParams = (RequestProfilePicParams)requestProfilePicParamsObject;

            if (string.IsNullOrEmpty(requestProfilePicParams.UserId))
            {
                Logging.LogError("P31Twitter: GetProfilePicCoroutine: No userId");
                yield break;
            }

            UserInfo userInfo = null;
            if (m_profileInfo.ContainsKey(requestProfilePicParams.UserId))
            {
                userInfo = m_profileInfo[requestProfilePicParams.UserId];
            }
            else
            {
                // The entry counts as the player only when its id matches the logged-in id
                // exactly.
                bool isPlayer = string.Compare(requestProfilePicParams.UserId, m_userId) == 0;
                userInfo = new UserInfo()
                {
                    Id = requestProfilePicParams.UserId,
                    IsPlayer = isPlayer,
                    SocialProviderType = SocialProviderType.Twitter,
                };
                m_profileInfo.Add(requestProfilePicParams.UserId, userInfo);
            }

            Logging.Log("P31Twitter: GetProfilePicCoroutine: Getting pic for " + requestProfilePicParams.UserId);

            RequestCallParams requestParams = new RequestCallParams()
            {
                RequestUrl = "/1.1/users/show.json",
                MethodType = "get",
                Parameters = new Dictionary<string, string>
                {
                    {"user_id", requestProfilePicParams.UserId},
                    {"include_user_entities", "false"},
                    {"skip_status", "true"},
                },
            };
            yield return StartCoroutine("AddAndWaitForRequestCoroutine", requestParams);

            if (!requestParams.RequestResult)
            {
                if (requestProfilePicParams.Callback != null)
                {
                    requestProfilePicParams.Callback(userInfo, false);
                }
                yield break;
            }

            var requestResultObject = requestParams.RequestResultObject as Prime31.JsonObject;
            if (requestResultObject == null)
            {
                Logging.LogError("P31Twitter: GetProfilePicCoroutine: RequestResultObject is not a Prime31.JsonObject");
                if (requestProfilePicParams.Callback != null)
                {
                    requestProfilePicParams.Callback(userInfo, false);
                }
                yield break;
            }

            if (requestResultObject.ContainsKey("errors"))
            {
                Logging.LogError("P31Twitter: GetProfilePicCoroutine: RequestResultObject has errors: " + requestResultObject["errors"]);
                if (requestProfilePicParams.Callback != null)
                {
                    requestProfilePicParams.Callback(userInfo, false);
                }
                yield break;
            }

            string requestJSONString = requestResultObject.ToString();
            Logging.Log("P31Twitter: GetProfilePicCoroutine: RequestResultObject = " + requestJSONString);

            TwitterUserObject twitterUserObject = JSONSerialiserAlternative.Parse<TwitterUserObject>(requestJSONString);
            if (twitterUserObject == null)
            {
                Logging.LogError("P31Twitter: GetProfilePicCoroutine: RequestResultObject failed to deserialise as a 'TwitterUserObject'");
                yield break;
            }

            // The player's name comes from VerifyCredentialsCoroutine. Only other users get their
            // id and name filled here, and only where those are still empty.
            if (!userInfo.IsPlayer)
            {
                if (string.IsNullOrEmpty(userInfo.Id))
                {
                    userInfo.Id = twitterUserObject.id_str;
                }

                if (string.IsNullOrEmpty(userInfo.Name))
                {
                    if (string.IsNullOrEmpty(twitterUserObject.name))
                    {
                        userInfo.Name = twitterUserObject.screen_name;
                    }
                    else
                    {
                        userInfo.Name = twitterUserObject.name;
                    }
                }
            }

            // Prefers the https picture URL and falls back to the plain one.
            string profilePicUrl = twitterUserObject.profile_image_url_https;
            if (string.IsNullOrEmpty(profilePicUrl))
            {
                profilePicUrl = twitterUserObject.profile_image_url;
            }

            if (!string.IsNullOrEmpty(profilePicUrl))
            {
                // Yielding on WWW waits for the download to finish; the using block disposes it
                // after the texture has been taken.
                using (WWW www = new WWW(profilePicUrl))
                {
                    yield return www;
                    if (!string.IsNullOrEmpty(www.error))
                    {
                        Logging.LogError("P31Twitter: GetProfilePicCoroutine: Failed to download user pic: " + www.error);
                    }
                    else
                    {
                        var tex = www.texture;
                        if (tex != null)
                        {
                            userInfo.ProfilePic = tex;
                        }
                        else
                        {
                            Logging.LogError("P31Twitter: GetProfilePicCoroutine: Texture downloaded is null");
                        }
                    }
                }
            }
            else
            {
                Logging.LogError("P31Twitter: GetProfilePicCoroutine: download urls were all null");
            }

            // Reported as success even when the picture download failed or no URL was given, since
            // true means the user lookup succeeded. The entry is still announced through
            // FireOnUserInfoUpdated.
            if (requestProfilePicParams.Callback != null)
            {
                requestProfilePicParams.Callback(userInfo, true);
            }

            FireOnUserInfoUpdated(userInfo, true);
            yield return null;
        }


        /// <summary>
        /// Takes one of three paths. A non-null To sends one direct message per non-empty id, with
        /// the photo URL appended after a space; for example, Message "Got 10" and PhotoUrl u give
        /// "Got 10 u". With no local image path, that same text is posted as a status. With a path,
        /// the file is read and Message is posted with the image, leaving PhotoUrl out.
        /// </summary>
        private IEnumerator PostShareCoroutine(object requestPostShareParamsObject)
        {
            yield return null;
            RequestPostShareParams requestPostShareParams = (RequestPostShareParams)requestPostShareParamsObject;

            if (requestPostShareParams.To != null)
            {
                string message = requestPostShareParams.Message;
                if (!string.IsNullOrEmpty(requestPostShareParams.PhotoUrl))
                {
                    message = message + " " + requestPostShareParams.PhotoUrl;
                }
                foreach (var userId in requestPostShareParams.To)
                {
                    if (string.IsNullOrEmpty(userId))
                    {
                        continue;
                    }

                    RequestCallParams requestParams = new RequestCallParams()
                    {
                        RequestUrl = "/1.1/direct_messages/new.json",
                        MethodType = "post",
                        Parameters = new Dictionary<string, string>
                        {
                            {"user_id", userId},
                            {"text", message },
                        },
                    };
                    // Messages go through the queue one after another. Their results are not
                    // checked, so the callback below reports true whatever each message returned,
                    // including when To is empty.
                    yield return StartCoroutine("AddAndWaitForRequestCoroutine", requestParams);
                }

                if (requestPostShareParams.Callback != null)
                {
                    requestPostShareParams.Callback(true);
                }
                yield break;
            }
            else if (string.IsNullOrEmpty(requestPostShareParams.LocalImageDataPath))
            {
                string message = requestPostShareParams.Message;
                if (!string.IsNullOrEmpty(requestPostShareParams.PhotoUrl))
                {
                    message = message + " " + requestPostShareParams.PhotoUrl;
                }
                // Posted directly through the plugin, outside the request queue, and reported as
                // true without waiting for an outcome.
                TwitterAndroid.postStatusUpdate(message);

                if (requestPostShareParams.Callback != null)
                {
                    requestPostShareParams.Callback(true);
                }
                yield break;
            }
            else if (!string.IsNullOrEmpty(requestPostShareParams.LocalImageDataPath))
            {
                byte[] imageData = FileExtensions.ReadAllBytes(requestPostShareParams.LocalImageDataPath);

                TwitterAndroid.postStatusUpdate(requestPostShareParams.Message, imageData);

                if (requestPostShareParams.Callback != null)
                {
                    requestPostShareParams.Callback(true);
                }
                yield break;
            }
            yield return null;
        }







        /// <summary>
        /// Friends are mutual follows, meaning ids found both in followers/ids and in friends/ids;
        /// for example, followers {a, b, c} and following {b, c, d} give {b, c}. Both lists are
        /// loaded one after the other by GetPagedListOfUserIds, which fills the list it is given.
        /// </summary>
        private IEnumerator GetFriendsCoroutine()
        {
            yield return null;

            if (string.IsNullOrEmpty(m_userId))
            {
                Logging.LogError("P31Twitter: GetFriendsCoroutine: No userId");
                yield break;
            }

            if (!m_profileInfo.ContainsKey(m_userId))
            {
                Logging.LogError("P31Twitter: GetFriendsCoroutine: No userInfo for " + m_userId);
                yield break;
            }

            Logging.Log("P31Twitter: GetFriendsCoroutine: Getting friends for " + m_userId);
            List<string> listOfFollowers = new List<string>();
            RequestPagedUserIdsParams requestFollowersParams = new RequestPagedUserIdsParams()
            {
                RequestUrl = "/1.1/followers/ids.json",
                ListToReturn = listOfFollowers
            };
            yield return StartCoroutine("GetPagedListOfUserIds", requestFollowersParams);

            yield return null;

            List<string> listOfFollowing = new List<string>();
            requestFollowersParams = new RequestPagedUserIdsParams()
            {
                RequestUrl = "/1.1/friends/ids.json",
                ListToReturn = listOfFollowing
            };
            yield return StartCoroutine("GetPagedListOfUserIds", requestFollowersParams);

            yield return null;

            var listOfUserIdsToUseAsFriends = new List<string>();
            foreach (var followerId in listOfFollowers)
            {
                if (string.IsNullOrEmpty(followerId))
                {
                    continue;
                }

                // List.Contains scans listOfFollowing on every check, so the matching costs
                // followers-count times following-count comparisons.
                if (!listOfFollowing.Contains(followerId))
                {
                    continue;
                }

                listOfUserIdsToUseAsFriends.Add(followerId);
            }

            Logging.Log("P31Twitter: GetFriendsCoroutine: friend count = " + listOfUserIdsToUseAsFriends.Count);
            // With no mutual follows the method ends without calling FireOnProfilesUpdated.
            if (listOfUserIdsToUseAsFriends.Count == 0)
            {
                Logging.Log("P31Twitter: GetFriendsCoroutine: listOfUserIdsToUseAsFriends.Count == 0");
                yield break;
            }

            foreach (var friendId in listOfUserIdsToUseAsFriends)
            {
                if (string.IsNullOrEmpty(friendId))
                {
                    Logging.LogError("P31Twitter: GetFriendsCoroutine: (null) friend id while iterating friends");
                    continue;
                }

                if (string.CompareOrdinal(friendId, m_userId) == 0)
                {
                    Logging.LogError("P31Twitter: GetFriendsCoroutine: friend id is same as user id while iterating friends " + m_userId);
                    continue;
                }

                // New friends get an entry with an empty name, which GetProfilePicCoroutine fills
                // if it is later run for that id. Existing entries keep their data; only their id
                // and their non-player flag are set.
                if (!m_profileInfo.ContainsKey(friendId))
                {
                    var newUserprofile = new UserInfo()
                    {
                        Id = friendId,
                        Name = string.Empty,
                        SocialProviderType = SocialProviderType.Twitter,
                    };
                    m_profileInfo.Add(friendId, newUserprofile);
                    continue;
                }

                var existingUserprofile = m_profileInfo[friendId];
                existingUserprofile.Id = friendId;
                existingUserprofile.IsPlayer = false;

            }

            FireOnProfilesUpdated();


            yield return null;

        }



        /// <summary>
        /// Uses Twitter's cursoring: the first page is requested with cursor -1, and each
        /// response's next_cursor_str names the next page, with 0 marking the last. A failed
        /// request, an error body or an unparseable page stops the loop, and ids from earlier pages
        /// stay in the list, so the result may be partial.
        /// </summary>
        private IEnumerator GetPagedListOfUserIds(object requestPagedUserIdsParams)
        {
            RequestPagedUserIdsParams requestPagedUserIds = (RequestPagedUserIdsParams)requestPagedUserIdsParams;
            // A null list is replaced so that AddRange below can run, but the new list reaches
            // callers only through the params object.
            if (requestPagedUserIds.ListToReturn == null)
            {
                requestPagedUserIds.ListToReturn = new List<string>();
            }

            yield return null;

            string cursor = "-1";
            while (true)
            {
                Logging.Log("P31Twitter: GetPagedListOfUserIds: getting page = " + cursor);
                // stringify_ids asks the API to return ids as strings, which suits the
                // List<string> fields of TwitterUserIdListObject.
                RequestCallParams requestParams = new RequestCallParams()
                {
                    RequestUrl = requestPagedUserIds.RequestUrl,
                    MethodType = "get",
                    Parameters = new Dictionary<string, string>
                    {
                        {"user_id", m_userId },
                        {"count", "4000" },
                        {"cursor", cursor },
                        {"stringify_ids", "true" },
                    },
                };
                yield return StartCoroutine("AddAndWaitForRequestCoroutine", requestParams);

                if (!requestParams.RequestResult)
                {
                    break;
                }

                var requestResultObject = requestParams.RequestResultObject as Prime31.JsonObject;
                if (requestResultObject == null)
                {
                    Logging.LogError("P31Twitter: GetPagedListOfUserIds: RequestResultObject is not a Prime31.JsonObject (page = " + cursor + ")");
                    break;
                }

                string requestJSONString = requestResultObject.ToString();
                Logging.Log("P31Twitter: GetPagedListOfUserIds: RequestResultObject = " + requestJSONString);

                if (requestResultObject.ContainsKey("errors"))
                {
                    Logging.LogError("P31Twitter: GetPagedListOfUserIds: RequestResultObject has errors: " + requestJSONString + " (page = " + cursor + ")");
                    break;
                }

                TwitterUserIdListObject twitterUserIdListObject = JSONSerialiserAlternative.Parse<TwitterUserIdListObject>(requestJSONString);
                if (twitterUserIdListObject == null)
                {
                    Logging.LogError("P31Twitter: GetPagedListOfUserIds: RequestResultObject failed to deserialise as a 'TwitterUserIdListObject'  (page = " + cursor + ")");
                    break;
                }

                // Ids are taken from both fields, whichever one the response filled.
                if (twitterUserIdListObject.ids != null && twitterUserIdListObject.ids.Count > 0)
                {
                    requestPagedUserIds.ListToReturn.AddRange(twitterUserIdListObject.ids);
                }
                if (twitterUserIdListObject.ids_str != null && twitterUserIdListObject.ids_str.Count > 0)
                {
                    requestPagedUserIds.ListToReturn.AddRange(twitterUserIdListObject.ids_str);
                }



                cursor = twitterUserIdListObject.next_cursor_str;
                // A zero cursor means there are no more pages.
                if (cursor == "0")
                {
                    break;
                }

            }
            yield return null;

        }

        #region Request queue



        /// <summary>
        /// Enqueues the request and then polls once per frame until the queue loop removes it, by
        /// which point RequestResult and RequestResultObject are set on the same object. Callers
        /// start it by name and yield on it, so they resume only after their request is done.
        /// </summary>
        private IEnumerator AddAndWaitForRequestCoroutine(object requestParamsObject)
        {
            RequestCallParams requestParams = (RequestCallParams)requestParamsObject;

            yield return null;
            lock (m_lock)
            {
                m_requests.Add(requestParams);
            }
            bool shouldKeepWaiting = true;
            while (shouldKeepWaiting)
            {
                yield return null;
                lock (m_lock)
                {
                    shouldKeepWaiting = m_requests.Contains(requestParams);
                }
            }
            yield return null;
        }




        /// <summary>
        /// Sends queued requests one at a time, oldest first. After each performRequest it yields
        /// every frame until a request event sets m_lastResult, copies the result into the request,
        /// then removes it, which releases the caller waiting on it.
        /// </summary>
        private IEnumerator PerformRequestsCoroutine()
        {
            yield return null;

            while (m_shouldRun)
            {
                yield return null;

                bool hasRequests = false;
                lock (m_lock)
                {
                    hasRequests = m_requests.Count > 0;
                }

                if (!hasRequests)
                {
                    continue;
                }

                RequestCallParams nextRequest = null;
                lock (m_lock)
                {
                    // The head is only read here, not removed, so the waiting caller still sees
                    // its request as pending.
                    nextRequest = m_requests[0];
                }

                // Cleared before sending so that a result left over from an earlier request cannot
                // complete this one.
                m_lastResult = null;
                m_lastResultObject = null;

                Logging.Log("P31Twitter: PerformRequestsCoroutine: " + nextRequest.MethodType + " to " + nextRequest.RequestUrl);

                TwitterAndroid.performRequest(nextRequest.MethodType, nextRequest.RequestUrl, nextRequest.Parameters);
                // Both request handlers set m_lastResult, so either outcome ends this wait.
                while (m_lastResult == null)
                {
                    yield return null;
                }

                Logging.Log("P31Twitter: PerformRequestsCoroutine: request complete : result = " + m_lastResult);

                if (m_lastResult == false)
                {
                    nextRequest.RequestResult = false;
                }
                else
                {
                    nextRequest.RequestResult = true;
                    nextRequest.RequestResultObject = m_lastResultObject;
                }

                // Removed only after the result fields are written, so the waiting caller never
                // resumes to find empty results.
                lock (m_lock)
                {
                    m_requests.Remove(nextRequest);
                }
                nextRequest = null;
                m_lastResult = null;
                m_lastResultObject = null;


            }
            yield return null;
        }

        #endregion

    }

}
