/*
 * Implements the Facebook provider on top of the Facebook Unity SDK's static FB API and passes
 * responses to the result handlers inherited from FacebookSDKProviderBase. Initialise must run
 * first: it initialises the SDK once, fetches the deep link and starts the
 * ProcessAsyncFacebookRequests coroutine. Picture, user info, app-request fetch and delete calls
 * are not sent directly. They are appended to m_asyncFBRequests, which that coroutine drains one
 * request at a time, in order. Login, app-request sending and sharing first read the granted
 * permissions from the /me/permissions endpoint and log in again with a wider scope only when
 * something is missing. Sharing hands its arguments to a coroutine that posts to the feed after
 * one frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CoreBehaviour.SharedDllSourceCode.CoreBehaviour;
using Facebook;
using Belviro.Social.Common;
using Belviro.Social.Facebook.FacebookSDKData;
using UnityEngine;

namespace Belviro.Social.Facebook.FacebookUnitySDK
{
    // https://developers.facebook.com/docs/unity/
    public class FacebookSDKProvider : FacebookSDKProviderBase
    {
        /// <summary>
        /// Comma-separated scope used by Login, and by FBSendAppRequests when public_profile or
        /// user_friends has not been granted.
        /// </summary>
        public const string BasicPermissionScope = "public_profile,user_friends";
        /// <summary>
        /// The basic scope plus publish_actions; FBSharePost logs in with this scope when
        /// publish_actions is missing from the granted permissions.
        /// </summary>
        public const string SharePermissionScope = "public_profile,user_friends,publish_actions";

        /// <summary>
        /// FIFO queue shared by the enqueuing methods and ProcessAsyncFacebookRequests. Element 0
        /// is the request in flight and stays in the list until its Handled flag is set. Items
        /// added before Initialise has started the coroutine wait here until it runs.
        /// </summary>
        private readonly List<AsyncFBAPIRequest> m_asyncFBRequests = new List<AsyncFBAPIRequest>();

        /// <summary>
        /// One queued Graph API call: the query path, the HTTP method, the result callback, and a
        /// completion flag that the SDK callback sets and the coroutine polls each frame.
        /// </summary>
        private class AsyncFBAPIRequest
        {
            public string Query;
            public HttpMethod Method;
            public FacebookDelegate Callback;
            /// <summary>
            /// Set from inside the FB.API callback, or when issuing the call throws; the coroutine
            /// keeps yielding until it becomes true.
            /// </summary>
            public bool Handled;
        }

        protected override string ProviderName
        {
            get { return "FacebookSDKProvider"; }
        }

        public override bool IsLoggedIn
        {
            // Reports the SDK's own login state directly; this class does no token check of its
            // own.
            get { return FB.IsLoggedIn; }
        }

        public override string UserId
        {
            get
            {
                // This is what all the example scripts use to check who the user is, 
                // so we'll override that propter of the base class.
                // HOWEVER: it is better to check our own internal IsLoggedIn
                // which, for Facebook, also checkes to see if the auth token is valid
                // rather than assuming that the user is logged in.
                if (FB.IsLoggedIn == false)
                {
                    // An empty string, not null, signals that no user is logged in, so callers
                    // should test with string.IsNullOrEmpty.
                    return string.Empty;
                }

                return FB.UserId;
            }
        }

        /// <summary>
        /// After the base initialiser runs, the SDK setup below happens only while IsInitialised is
        /// false, so later calls after a success do nothing beyond the first two statements.
        /// </summary>
        public override void Initialise(SingletonBehaviour.WaitingFor waitingFor)
        {
            base.Initialise(waitingFor);

            WaitingFor.SetIsWaitingFor<FacebookSDKProvider>();

            if (IsInitialised == false)
            {
                // FB.Init is called at most once per SDK lifetime. When it has already been
                // called, ActivateApp is skipped and only the deep link fetch and the queue
                // coroutine start run here.
                if (FB.HasInitBeenCalled == false)
                {
                    // Everything that needs the SDK runs inside the Init completion callback, so
                    // queued requests are not sent before initialisation has finished.
                    FB.Init(() =>
                    {
                        try
                        {
                            FB.ActivateApp();

                            // Get Facebook's deep link (incase this app was run by it, and this is their first time doing so)
                            FBGetDeepLink();

                            // Start process loop for Async requests sent to facebook (coroutine)
                            // And set the flag to say we're done. CPU price: bugger all.
                            StartCoroutine(ProcessAsyncFacebookRequests());

                            // Set last, so an exception from ActivateApp, the deep link request or
                            // StartCoroutine leaves the provider uninitialised; that exception is
                            // only logged.
                            IsInitialised = true;
                        }
                        catch (Exception e)
                        {
                            Logging.LogError("FacebookSDKProvider: Initialise: Exception: " + e.ToString());
                        }
                    });
                }
                else
                {
                    // Get Facebook's deep link (incase this app was run by it, and this is their first time doing so)
                    FBGetDeepLink();

                    // Start process loop for Async requests sent to facebook (coroutine)
                    // And set the flag to say we're done. CPU price: bugger all.
                    StartCoroutine(ProcessAsyncFacebookRequests());

                    // Same order as in the Init callback, but run synchronously because the SDK is
                    // already initialised.
                    IsInitialised = true;
                }
            }
        }

        /// <summary>
        /// The result always goes through FBLoginResultHandler. It gets an empty error when the
        /// current session already holds both basic permissions, and otherwise the error from a
        /// fresh FB.Login.
        /// </summary>
        public override void Login(SocialProviderDelegate callback)
        {
            string permissionsScope = BasicPermissionScope;

            // If we are already logged in...
            if (FB.IsLoggedIn)
            {
                Logging.LogWarning("FacebookSDKProvider: Login: Already logged in. Checking permissions.");
                // A logged-in session can still lack permissions, so they are fetched before
                // deciding whether to log in again.
                GetPermissions((result, permissions) =>
                {
                    bool hasCorrectPermission = false;

                    // When result is false, permissions is null, so result must be tested first to
                    // short-circuit the HasPermission calls.
                    if (result && permissions.HasPermission("public_profile") && permissions.HasPermission("user_friends"))
                    {
                        hasCorrectPermission = true;
                    }

                    if (hasCorrectPermission == false)
                    {
                        Logging.LogWarning("FacebookSDKProvider: Login: Permission check failed.");
                        InternalLogin(permissionsScope, callback);
                    }
                    else
                    {
                        Logging.Log("FacebookSDKProvider: Login: Permission check ok.");
                        // An empty error string reports the existing session to the base handler
                        // without calling FB.Login.
                        FBLoginResultHandler(string.Empty, callback);
                    }
                });
            }
            else
            {
                // Not logged in, so the permission fetch is skipped and the basic scope is
                // requested straight away.
                InternalLogin(permissionsScope, callback);
            }
        }

        /// <summary>
        /// Runs FB.Login with the given scope and funnels every outcome into FBLoginResultHandler
        /// with an error string. This covers a null result object and an exception while handling
        /// it, so each path ends in that handler.
        /// </summary>
        private void InternalLogin(string permissionsScope, SocialProviderDelegate callback)
        {
            FB.Login(permissionsScope, loginResult =>
            {
                try
                {
                    if (loginResult != null)
                    {
                        FBLoginResultHandler(loginResult.Error, callback);
                    }
                    else
                    {
                        Logging.LogError("FacebookSDKProvider: FBGetPicture: loginResult == null");
                        FBLoginResultHandler("Did not receive a valid object form facebook plugin", callback);
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: Login: Exception: " + e.ToString());
                    FBLoginResultHandler("exception while handling fb login result", callback);
                }
            });
        }

        /// <summary>
        /// The FB calls are guarded by HasInitBeenCalled, so they are skipped when the SDK was
        /// never initialised; base.Logout runs in both cases. A null callback is handed to
        /// GetDeepLink before FB.Logout.
        /// </summary>
        public override void Logout()
        {
            if (FB.HasInitBeenCalled)
            {
                FB.GetDeepLink(null);
                FB.Logout();
            }
            base.Logout();
        }

        /// <summary>
        /// Unity message run when the component is destroyed; it repeats the null GetDeepLink call
        /// from Logout under the same init guard.
        /// </summary>
        private void OnDestroy()
        {
            if (FB.HasInitBeenCalled)
            {
                FB.GetDeepLink(null);
            }
        }

        /// <summary>
        /// Queues a 128x128 picture request instead of calling the API directly. The id is "me"
        /// when userId is empty, when the SDK has no user id, or when userId is the logged-in user;
        /// otherwise the friend's id is used. The handler still receives the original userId.
        /// Example: userId "42" while FB.UserId is "42" gives
        /// "/v2.0/me/picture?g&amp;width=128&amp;height=128", and the handler gets "42".
        /// </summary>
        protected override void FBGetPicture(string userId, PictureDownloadedDelegate callback)
        {
            string requestUserId = userId;

            // No user id to search for, or user id is for ourself?
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(FB.UserId))
            {
                requestUserId = "me";
            }
            else if (string.CompareOrdinal(FB.UserId, userId) == 0)
            {
                requestUserId = "me";
            }

            AsyncFBAPIRequest currentRequest = new AsyncFBAPIRequest();
            currentRequest.Query = GetPictureURL(requestUserId, 128, 128);
            currentRequest.Method = HttpMethod.GET;
            // Runs later, from the coroutine. A null result is only logged, and callback is not
            // reached in that case.
            currentRequest.Callback = friendPictureResult =>
            {
                try
                {
                    if (friendPictureResult != null)
                    {
                        FBGetPictureResultHandler(userId, friendPictureResult.Error, friendPictureResult.Texture, callback);
                    }
                    else
                    {
                        Logging.LogError("FacebookSDKProvider: FBGetPicture: null result");
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: FBGetPicture: Exception: " + e.ToString());
                }
            };

            // Process thgru coroutine
            m_asyncFBRequests.Add(currentRequest);
        }

        /// <summary>
        /// Queues a request for the user's id, names, gender, and friends' first names and ids.
        /// Once the coroutine has sent it, the error and raw JSON text go to
        /// FBRequestInfoResultHandler.
        /// </summary>
        protected override void FBRequestInfo()
        {
            AsyncFBAPIRequest currentRequest = new AsyncFBAPIRequest();
            currentRequest.Query = "/v2.0/me?fields=id,name,first_name,gender,friends.fields(first_name,id)";
            currentRequest.Method = HttpMethod.GET;
            currentRequest.Callback = result =>
            {
                try
                {
                    if (result != null)
                    {
                        FBRequestInfoResultHandler(result.Error, result.Text);
                    }
                    else
                    {
                        Logging.LogError("FacebookSDKProvider: FBRequestInfo: null result");
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: FBRequestInfo: Exception: " + e.ToString());
                }
            };

            // Process thgru coroutine
            m_asyncFBRequests.Add(currentRequest);
        }

        /// <summary>
        /// Queues a GET of the user's pending app requests. The response text goes to
        /// FBGetAppRequestsResultHandler, and a null result is only logged.
        /// </summary>
        protected override void FBGetAppRequests()
        {
            AsyncFBAPIRequest currentRequest = new AsyncFBAPIRequest();
            currentRequest.Query = "/v2.0/me/apprequests";
            currentRequest.Method = HttpMethod.GET;
            currentRequest.Callback = result =>
            {
                try
                {
                    if (result != null)
                    {
                        FBGetAppRequestsResultHandler(result.Error, result.Text);
                    }
                    else
                    {
                        Logging.LogError("FacebookSDKProvider: FBGetAppRequests: null result");
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: FBGetAppRequests: Exception: " + e.ToString());
                }
            };

            // Process thgru coroutine
            m_asyncFBRequests.Add(currentRequest);
        }

        /// <summary>
        /// Unlike the Graph calls, the deep link is requested directly through the SDK rather than
        /// through the queue, so it does not wait behind queued requests.
        /// </summary>
        protected override void FBGetDeepLink()
        {
            // From 'Deep linking' on: https://developers.facebook.com/docs/unity/reference/current/FB.GetDeepLink
            FB.GetDeepLink(result =>
            {
                try
                {
                    if (result != null)
                    {
                        FBGetDeepLinkResultHandler(result.Error, result.Text);
                    }
                    else
                    {
                        Logging.LogError("FacebookSDKProvider: FBGetDeepLink: null result");
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: FBGetDeepLink: Exception: " + e.ToString());
                }
           });
        }

        /// <summary>
        /// Fetches the granted permissions directly, not through the queue, and reduces each
        /// outcome to callback(bool, PermissionsResponse). It reports true only when the parsed
        /// response has a non-empty data list. A null SDK result, a null parsed response, null or
        /// empty data, or an exception all report false with null permissions, so callers must
        /// check the bool before touching permissions.
        /// </summary>
        private void GetPermissions(PermissionsCallbackHandler callback)
        {
            FB.API("/v2.0/me/permissions", HttpMethod.GET, resultRequestPermissions =>
            {
                try
                {
                    if (resultRequestPermissions != null)
                    {
                        // FBPermissionsResultHandler parses the text and calls back with a
                        // response object, which the code below checks for null.
                        FBPermissionsResultHandler(resultRequestPermissions.Error, resultRequestPermissions.Text, response =>
                        {
                            try
                            {
                                if (response == null)
                                {
                                    Logging.LogError("FacebookSDKProvider: CheckPermissions: response == null");

                                    if (callback != null)
                                    {
                                        callback.Invoke(false, null);
                                    }

                                    return;
                                }

                                if (response.data == null)
                                {
                                    Logging.LogError("FacebookSDKProvider: CheckPermissions: response.data == null");

                                    if (callback != null)
                                    {
                                        callback.Invoke(false, null);
                                    }

                                    return;
                                }

                                // An empty data list counts as failure, so a successful callback
                                // always carries at least one permission entry.
                                if (response.data.Count == 0)
                                {
                                    Logging.LogError("FacebookSDKProvider: CheckPermissions: response count == 0");

                                    if (callback != null)
                                    {
                                        callback.Invoke(false, null);
                                    }

                                    return;
                                }

                                callback(true, response);
                            }
                            catch (Exception e)
                            {
                                Logging.LogError("FacebookSDKProvider: FBSendAppRequests: Exception: " + e.ToString());

                                if (callback != null)
                                {
                                    callback.Invoke(false, null);
                                }
                            }
                        });
                    }
                    else
                    {
                        Logging.LogError("FacebookSDKProvider: CheckPermissions: null result");

                        if (callback != null)
                        {
                            callback.Invoke(false, null);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: FBSendAppRequests: Exception: " + e.ToString());

                    if (callback != null)
                    {
                        callback.Invoke(false, null);
                    }
                }
            });
        }

        /// <summary>
        /// Sends app requests only when public_profile and user_friends are granted. Otherwise it
        /// first logs in with the basic scope and sends only after FBLoginResultHandler reports
        /// success. Each failure before sending, including a null login result and any exception,
        /// calls callback with false, an empty string and null.
        /// </summary>
        protected override void FBSendAppRequests(
            string[] to,
            string message,
            List<object> filters,
            string[] excludeIds,
            int? maxRecipients,
            string data,
            string title,
            OnRequestsSentHandler callback)
        {
            GetPermissions((resultRequestPermissions, permissions) =>
            {
                try
                {
                    bool hasCorrectPermission = false;

                    // permissions is null when this flag is false, so the HasPermission checks are
                    // nested inside it.
                    if (resultRequestPermissions)
                    {
                        // Check confirmation of permissions grant
                        if (permissions.HasPermission("public_profile") && permissions.HasPermission("user_friends"))
                        {
                            hasCorrectPermission = true;
                        }
                    }

                    if (hasCorrectPermission == false)
                    {
                        // The re-login asks for the whole basic scope again, not only the missing
                        // permission.
                        FB.Login(BasicPermissionScope, loginResult =>
                        {
                            try
                            {
                                if (loginResult == null)
                                {
                                    Logging.LogError("FacebookSDKProvider: FBSendAppRequests: loginResult == null");

                                    if (callback != null)
                                    {
                                        callback(false, string.Empty, null);
                                    }

                                    return;
                                }
                                else
                                {
                                    // The lambda receives whether the login succeeded, and the
                                    // requests are sent only on true.
                                    FBLoginResultHandler(loginResult.Error, loggedInOk =>
                                    {
                                        try
                                        {
                                            if (loggedInOk)
                                            {
                                                CallbackForFBSendAppRequests(to, message, filters, excludeIds, maxRecipients, data, title, callback);
                                            }
                                            else
                                            {
                                                if (callback != null)
                                                {
                                                    callback(false, string.Empty, null);
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Logging.LogError("FacebookSDKProvider: FBSendAppRequests: Exception: " + e.ToString());

                                            if (callback != null)
                                            {
                                                callback(false, string.Empty, null);
                                            }
                                        }
                                    });
                                }
                            }
                            catch (Exception e)
                            {
                                Logging.LogError("FacebookSDKProvider: FBSendAppRequests: Exception: " + e.ToString());

                                if (callback != null)
                                {
                                    callback(false, string.Empty, null);
                                }
                            }
                        });
                    }
                    else
                    {
                        CallbackForFBSendAppRequests(to, message, filters, excludeIds, maxRecipients, data, title, callback);
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: FBSendAppRequests: Exception: " + e.ToString());

                    if (callback != null)
                    {
                        callback(false, string.Empty, null);
                    }
                }
            });
        }

        /// <summary>
        /// Shares a post after making sure publish_actions is granted, logging in with
        /// SharePermissionScope when it is not. The local image file, if any, is read synchronously
        /// before the permission check, so the bytes are ready when the post runs. Before posting,
        /// callback receives false on each failure path; afterwards it receives the post result.
        /// </summary>
        protected override void FBSharePost(string[] to, 
            string message, 
            string photoUrl,
            string localImageDataPath, 
            string reference, 
            Dictionary<string, string[]> properties, 
            OnSharePostedHandler callback)
        {
            byte[] imageData = null;

            // A null or empty path, or a file that does not exist, leaves imageData null rather
            // than throwing.
            if (string.IsNullOrEmpty(localImageDataPath) == false && File.Exists(localImageDataPath))
            {
                imageData = FileExtensions.ReadAllBytes(localImageDataPath);
            }

            // Capture these for the delegate
            string[] toCapture = to;
            string messageCapture = message;

            GetPermissions((resultRequestPermissions, permissions) =>
            {
                try
                {
                    bool hasCorrectPermission = false;

                    // Only publish_actions is checked here; if a login is needed, the basic
                    // permissions are requested again anyway because SharePermissionScope contains
                    // them.
                    if (resultRequestPermissions)
                    {
                        // Check confirmation of permissions grant
                        if (permissions.HasPermission("publish_actions"))
                        {
                            hasCorrectPermission = true;
                        }
                    }

                    if (hasCorrectPermission == false)
                    {
                        // Logs in with the full share scope; the post goes ahead only if
                        // FBLoginResultHandler then reports success, otherwise callback gets
                        // false.
                        FB.Login(SharePermissionScope, loginResult =>
                        {
                            try
                            {
                                if (loginResult == null)
                                {
                                    Logging.LogError("FacebookSDKProvider: FBSharePost: loginResult == null");

                                    if (callback != null)
                                    {
                                        callback(false);
                                    }

                                    return;
                                }
                                else
                                {
                                    FBLoginResultHandler(loginResult.Error, loggedInOk =>
                                    {
                                        // If we get to here we may or may NOT be logged in.
                                        // We need to make sure we are logged in here.
                                        try
                                        {
                                            if (loggedInOk)
                                            {
                                                CallbackForFBSharePost(
                                                    toCapture,
                                                    messageCapture,
                                                    photoUrl,
                                                    imageData,
                                                    reference,
                                                    properties,
                                                    callback);
                                            }
                                            else
                                            {
                                                // The login has already been dealt with if we get this far.
                                                // However, we need to fire the callback to say we've done!
                                                // (We'd be about to post, but login failed, thus this condition)
                                                if (callback != null)
                                                {
                                                    callback(false);
                                                }
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Logging.LogError("FacebookSDKProvider: FBSharePost: Exception: " + e.ToString());
                                            if (callback != null)
                                            {
                                                callback(false);
                                            }
                                        }
                                    });
                                }
                            }
                            catch (Exception e)
                            {
                                Logging.LogError("FacebookSDKProvider: FBSharePost: Exception: " + e.ToString());
                                if (callback != null)
                                {
                                    callback(false);
                                }
                            }
                        });
                    }
                    else
                    {
                        // Permission is already granted, so the post runs without logging in
                        // again.
                        CallbackForFBSharePost(
                            toCapture,
                            messageCapture,
                            photoUrl,
                            imageData,
                            reference,
                            properties,
                            callback);
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: FBSharePost: Exception: " + e.ToString());
                    if (callback != null)
                    {
                        callback(false);
                    }
                }
            });
        }

        /// <summary>
        /// Public permission query with the same validation as GetPermissions: a null result, null
        /// response, or null or empty data all report false with null. The success call is also
        /// guarded, so a null callback is allowed on every path.
        /// </summary>
        protected override void FBPermissions(OnPermissionsHandler callback)
        {
            FB.API("/v2.0/me/permissions", HttpMethod.GET, requestPermissionsResult =>
            {
                try
                {
                    if (requestPermissionsResult == null)
                    {
                        Logging.LogError("FacebookSDKProvider: FBPermissions: result == null");

                        if (callback != null)
                        {
                            callback(false, null);
                        }

                        return;
                    }

                    FBPermissionsResultHandler(requestPermissionsResult.Error, requestPermissionsResult.Text, response =>
                    {
                        try
                        {
                            if (response == null)
                            {
                                Logging.LogError("FacebookSDKProvider: FBPermissions: response == null");

                                if (callback != null)
                                {
                                    callback(false, null);
                                }

                                return;
                            }

                            if (response.data == null)
                            {
                                Logging.LogError("FacebookSDKProvider: FBPermissions: response.data == null");

                                if (callback != null)
                                {
                                    callback(false, null);
                                }

                                return;
                            }

                            if (response.data.Count == 0)
                            {
                                Logging.LogError("FacebookSDKProvider: FBPermissions: response count == 0");

                                if (callback != null)
                                {
                                    callback(false, null);
                                }

                                return;
                            }

                            if (callback != null)
                            {
                                callback(true, response);
                            }
                        }
                        catch (Exception e)
                        {
                            Logging.LogError("FacebookSDKProvider: FBPermissionsResultHandler: Exception: " + e.ToString());
                            if (callback != null)
                            {
                                callback(false, null);
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: FBPermissions: Exception: " + e.ToString());
                    if (callback != null)
                    {
                        callback(false, null);
                    }
                }
            });
        }

        /// <summary>
        /// Queues one DELETE per request id. The coroutine sends each one separately in list order,
        /// and a failure on one does not stop the others. requests must not be null; an empty list
        /// queues nothing.
        /// </summary>
        protected override void FBDeleteAppRequests(List<FacebookRequest> requests)
        {
            // Delete all of the requests sent (but it is not guaranteed it will work)
            foreach (FacebookRequest request in requests)
            {
                AsyncFBAPIRequest currentRequest;

                {
                    // Capture this object for the delegate
                    FacebookRequest requestSent = request;

                    // Each callback closes over the block-local requestSent, so it reports the
                    // request it deleted even though it runs after the loop has finished.
                    currentRequest = new AsyncFBAPIRequest();
                    // Example: a request whose Id is "123_456" gives the query "/v2.0/123_456".
                    currentRequest.Query = "/v2.0/" + request.Id;
                    currentRequest.Method = HttpMethod.DELETE;
                    currentRequest.Callback = result =>
                    {
                        try
                        {
                            if (result != null)
                            {
                                // Callback
                                FBDeleteAppRequestsResultHandler(result.Error, result.Text, requestSent);
                            }
                            else
                            {
                                Logging.LogError("FacebookSDKProvider: FBDeleteAppRequests: null loginResult");
                            }
                        }
                        catch (Exception e)
                        {
                            Logging.LogError("FacebookSDKProvider: FBDeleteAppRequests: Exception: " + e.ToString());
                        }
                    };
                }

                // Process thgru coroutine
                m_asyncFBRequests.Add(currentRequest);
            }
        }

        /// <summary>
        /// Loops forever once Initialise has started it. After one frame it takes the head of the
        /// queue each frame, issues it through FB.API, and yields until the callback marks it
        /// Handled before removing it. So at most one queued request is in flight, and callbacks
        /// run in enqueue order. An exception while issuing the call also marks the request
        /// handled, so a throwing request does not block the queue.
        /// </summary>
        private IEnumerator ProcessAsyncFacebookRequests()
        {
            yield return null;

            while (true)
            {
                if (m_asyncFBRequests.Count > 0)
                {
                    AsyncFBAPIRequest currentRequest = m_asyncFBRequests[0];

                    try
                    {
                        Logging.Log("ProcessAsyncFacebookRequests: Processing " + currentRequest.Query);

                        // The SDK can invoke this on a later frame. Handled is set after the user
                        // callback even when that callback throws, which is what lets the loop
                        // move on.
                        FB.API(currentRequest.Query, currentRequest.Method, result =>
                        {
                            try
                            {
                                if (currentRequest.Callback != null)
                                {
                                    currentRequest.Callback(result);
                                }
                            }
                            catch (Exception e)
                            {
                                Logging.LogError("ProcessAsyncFacebookRequests: Exception while handling result: " + e.ToString());
                            }

                            currentRequest.Handled = true;
                        });
                    }
                    catch (Exception e)
                    {
                        Logging.LogError("ProcessAsyncFacebookRequests: Exception while making call: " + e.ToString());
                        currentRequest.Handled = true;
                    }

                    // Polls once per frame; requests added meanwhile wait behind this one.
                    while (currentRequest.Handled == false)
                    {
                        yield return null;
                    }

                    Logging.Log("ProcessAsyncFacebookRequests: Finished " + currentRequest.Query);
                    // Removed by reference and only after completion, so items appended during the
                    // wait do not change which entry is removed.
                    m_asyncFBRequests.Remove(currentRequest);
                }

                // Yields on every iteration, so an empty queue costs one check per frame and at
                // most one request is started per frame.
                yield return null;
            }
        }

        /// <summary>
        /// Callback shape used by GetPermissions: a success flag plus the parsed permissions, which
        /// are null whenever the flag is false.
        /// </summary>
        delegate void PermissionsCallbackHandler(bool result, PermissionsResponse permissions);

        delegate void FBSendAppRequestsCallback(
            string[] to,
            string message,
            string filters,
            string[] excludeIds,
            int? maxRecipients,
            string data,
            string title);

        /// <summary>
        /// Final send step of FBSendAppRequests, reached only after the permission check or the
        /// re-login has succeeded. It calls FB.AppRequest directly rather than through the queue.
        /// Only a non-null result reaches FBSendAppRequestsResultHandler together with the caller's
        /// callback; a null result or an exception is only logged.
        /// </summary>
        private void CallbackForFBSendAppRequests(
            string[] to,
            string message,
            List<object> filters,
            string[] excludeIds,
            int? maxRecipients,
            string data,
            string title,
            OnRequestsSentHandler callback)
        {
            FB.AppRequest(message, to, filters, excludeIds, maxRecipients, data, title, result =>
            {
                try
                {
                    if (result != null)
                    {
                        FBSendAppRequestsResultHandler(result.Error, result.Text, callback);
                    }
                    else
                    {
                        Logging.LogError("FacebookSDKProvider: CallbackForFBSendAppRequests: null result");
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: CallbackForFBSendAppRequests: Exception: " + e.ToString());
                }
            });
        }

        /// <summary>
        /// Packs the arguments into one FBSharePostParams because starting a coroutine by method
        /// name accepts a single object argument; the coroutine casts it back. Starting by name
        /// also lets the coroutine be stopped by that name.
        /// </summary>
        private void CallbackForFBSharePost(
            string[] to,
            string message,
            string photoUrl,
            byte[] imageData,
            string reference,
            Dictionary<string, string[]> properties,
            OnSharePostedHandler callback)
        {
            // START Wrapper handling 'private/protected' user data constraint for permissions
            FBSharePostParams fbSharePostParams = new FBSharePostParams
            {
                To = to,
                Message = message,
                ImageData = imageData,
                PhotoUrl = photoUrl,
                Properties = properties,
                Reference = reference,
                Callback = callback
            };

            // And keep track of the wrapper coroutine
            StartCoroutine("CallbackForFBSharePostCoroutine", fbSharePostParams);
            // END Wrapper handling 'private/protected' user data constraint for permissions
        }

        // Using 'Ad hoc permissions' (from @ https://developers.facebook.com/docs/games/services/requests/v2.3#permissions )
        // Trying to directly post to me/feed
        private IEnumerator CallbackForFBSharePostCoroutine(object fbSharePostParamsObject)
        {
            // The cast expects an FBSharePostParams; the yield after it defers the post by one
            // frame.
            FBSharePostParams fbSharePostParams = (FBSharePostParams)fbSharePostParamsObject;
            yield return null;

            // Fixed link passed to FB.Feed for every post made by this path.
            string shortFacebookUrl = "https://play.example/game";

            // PhotoUrl is only logged here; it is still passed to FB.Feed below as the picture
            // argument.
            if (string.IsNullOrEmpty(fbSharePostParams.PhotoUrl) == false)
            {
                // Because of:
                // Using image URL to upload is unsuported due to the contect: https://developers.facebook.com/bugs/698341893612067/ < !!!!!!!!!!!!
                Logging.Log("FacebookSDKProvider: CallbackForFBSharePostCoroutine: photoUrl = " + fbSharePostParams.PhotoUrl);
            }

            // The reference has spaces, parentheses and colons removed and is then cut to 15
            // characters. Example: "Daily Challenge: Day 12" becomes "DailyChallengeDay12" (19
            // characters) and then "DailyChallengeD". "Level 3 (Hard)" becomes "Level3Hard" and
            // stays whole.
            string trimmedRef = fbSharePostParams.Reference;

            // Trim the reference to make sure it is acceptable by Facebook
            // If it is not trimmed correctly, the feed bit of the share graphic will be missing (due to null ref)
            trimmedRef = trimmedRef.Replace(" ", string.Empty);
            trimmedRef = trimmedRef.Replace("(", string.Empty);
            trimmedRef = trimmedRef.Replace(")", string.Empty);
            trimmedRef = trimmedRef.Replace(":", string.Empty);

            // Substring is only reached when the cleaned text is longer than 15 characters, so
            // shorter or empty references pass through unchanged.
            if (string.IsNullOrEmpty(trimmedRef) == false && trimmedRef.Length > 15)
            {
                trimmedRef = trimmedRef.Substring(0, 15);
            }

            // Success means a non-null result with an empty Error. Any other outcome, including an
            // exception in this handler, reports false to the caller's callback if one was given.
            FacebookDelegate feedCallback = result =>
            {
                try
                {
                    if (result != null)
                    {
                        if (string.IsNullOrEmpty(result.Error))
                        {
                            Logging.LogError("FacebookSDKProvider: CallbackForFBSharePostCoroutine: Successfully posted to Facebook " + result.Text);

                            if (fbSharePostParams.Callback != null)
                            {
                                fbSharePostParams.Callback(true);
                            }
                        }
                        else
                        {
                            Logging.LogError("FacebookSDKProvider: CallbackForFBSharePostCoroutine: error = " + result.Error);

                            if (fbSharePostParams.Callback != null)
                            {
                                fbSharePostParams.Callback(false);
                            }
                        }
                    }
                    else
                    {
                        Logging.LogError("FacebookSDKProvider: CallbackForFBSharePostCoroutine: null result");

                        if (fbSharePostParams.Callback != null)
                        {
                            fbSharePostParams.Callback(false);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: CallbackForFBSharePostCoroutine: Exception: " + e.ToString());
                    if (fbSharePostParams.Callback != null)
                    {
                        fbSharePostParams.Callback(false);
                    }
                }
            };

            // Only Message, PhotoUrl and the trimmed reference come from the params; the To list,
            // ImageData and Properties are not used by this call.
            FB.Feed(
                string.Empty, 
                shortFacebookUrl, 
                "Enigma Express", 
                "Enigma Express", 
                fbSharePostParams.Message, 
                fbSharePostParams.PhotoUrl,  // Facebook will want an image? This seems to work? Works on iOS...
                string.Empty, 
                string.Empty, 
                string.Empty, 
                trimmedRef, 
                null, 
                feedCallback);
        }

        // Using 'Ad hoc permissions' (from @ https://developers.facebook.com/docs/games/services/requests/v2.3#permissions )
        // Workaround: this is not the way we want to share what we are using now as we want to post to a page NOT a personal feed
        private IEnumerator CallbackForFBSharePostAsPictureUploadCoroutine(object fbSharePostParamsObject)
        {
            // Alternative share path that uploads a photo to the user's photos with a multipart
            // POST instead of using the feed call. It needs either PhotoUrl or ImageData and
            // otherwise reports false at once. It waits frame by frame for the API callback. It
            // reports true only when there is no error and the response parses with a non-empty
            // id.
            FBSharePostParams fbSharePostParams = (FBSharePostParams)fbSharePostParamsObject;
            yield return null;

            if (string.IsNullOrEmpty(fbSharePostParams.PhotoUrl) && (fbSharePostParams.ImageData == null))
            {
                // Cannot upload picture without valid data
                Logging.LogError("FacebookSDKProvider: CallbackForFBSharePost: Cannot share without a photo");

                if (fbSharePostParams.Callback != null)
                {
                    fbSharePostParams.Callback(false);
                }

                yield break;
            }

            // Locals written by the FB.API callback and read by the coroutine after the wait loop;
            // hasCompleted is the hand-off flag between them.
            string resultOfPicUploadError = null;
            string resultOfPicUploadText = null;
            bool hasCompleted = false;

            // The image bytes are used only when PhotoUrl is empty; when both are present, the URL
            // wins and goes into the url field.
            WWWForm wwwForm = new WWWForm();

            // Is it an image?
            if (string.IsNullOrEmpty(fbSharePostParams.PhotoUrl) && (fbSharePostParams.ImageData != null))
            {
                // Is ok for bytes[], according to https://developers.facebook.com/stories/62.share_image_files_through_the_graph_api
                wwwForm.AddBinaryData("source", fbSharePostParams.ImageData, "EnigmaExpressScreenshot.png");
            }
            else
            {
                wwwForm.AddField("url", fbSharePostParams.PhotoUrl);  // Only for string url, not for bytes[]
            }

            // The message field is added in both cases.
            wwwForm.AddField("message", fbSharePostParams.Message);

            // Note: /me/photos will post to personal feed NOT a page!
            FB.API("me/photos", HttpMethod.POST, result =>
            {
                resultOfPicUploadError = result.Error;
                resultOfPicUploadText = result.Text;
                hasCompleted = true;
            }, wwwForm);

            // Yields one frame at a time until the callback has run; there is no timeout.
            while (hasCompleted == false)
            {
                yield return null;
            }

            // From docs: "When sharing the Image files via the graph API a post will be 
            // added to your feed and your friends news feed. The image will be 
            // uploaded as 960px by 960px. "

            if (string.IsNullOrEmpty(resultOfPicUploadError) == false)
            {
                Logging.LogError("FacebookSDKProvider: CallbackForFBSharePost: Failed to upload picture: " + resultOfPicUploadError);
                if (fbSharePostParams.Callback != null)
                {
                    fbSharePostParams.Callback(false);
                }

                yield break;
            }

            {
                Logging.Log("FacebookSDKProvider: CallbackForFBSharePost: text = " + resultOfPicUploadText);

                // A successful upload is confirmed by parsing the text and requiring a non-empty
                // id; a parse failure or an empty id reports false.
                PicuteUploadedResponse response = JSONSerialiserAlternative.Parse<PicuteUploadedResponse>(resultOfPicUploadText);
                if (response == null)
                {
                    Logging.LogError("FacebookSDKProvider: CallbackForFBSharePost: Failed to parse JSON: " + resultOfPicUploadText);

                    if (fbSharePostParams.Callback != null)
                    {
                        fbSharePostParams.Callback(false);
                    }

                    yield break;
                }
                else if (string.IsNullOrEmpty(response.id))
                {
                    Logging.LogError("FacebookSDKProvider: CallbackForFBSharePost: response id for uploaded photo is empty : " + resultOfPicUploadText);

                    if (fbSharePostParams.Callback != null)
                    {
                        fbSharePostParams.Callback(false);
                    }

                    yield break;
                }
                else
                {
                    // The 'me/feed' upoad does return an 'id'
                    Logging.LogError("FacebookSDKProvider: CallbackForFBSharePost: Successfully posted to Facebook (id=" + response.id + ")");

                    if (fbSharePostParams.Callback != null)
                    {
                        fbSharePostParams.Callback(true);
                    }

                    yield break;
                }
            }
        }

        /// <summary>
        /// Only logs the visibility flag it receives.
        /// </summary>
        private void OnHideUnity(bool isGameShown)
        {
            Logging.Log("FacebookSDKProvider: OnHideUnity: Is game showing? " + isGameShown);
        }

        /// <summary>
        /// Builds a Graph picture path for facebookID. Each supplied option is appended as
        /// "&amp;name=value", and the query is attached after "?g" only when at least one option
        /// was given. Examples: ("me", 128, 128) gives
        /// "/v2.0/me/picture?g&amp;width=128&amp;height=128"; ("42") with no options gives
        /// "/v2.0/42/picture".
        /// </summary>
        private string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
        {
            string url = string.Format("/v2.0/{0}/picture", facebookID);
            string query = width.HasValue ? "&width=" + width.ToString() : string.Empty;
            query += height.HasValue ? "&height=" + height.ToString() : string.Empty;
            query += type != null ? "&type=" + type : string.Empty;

            if (query != string.Empty)
            {
                url = url + "?g" + query;
            }

            return url;
        }
    }
}
