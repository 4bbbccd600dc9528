/*
 * Implements a social provider on top of the Facebook Unity SDK's static FB API and passes the
 * error and text of each SDK reply to the base class's result handlers. Picture, profile-info and
 * app-request reads and deletes are not sent at once. They are appended to a shared list, and a
 * coroutine started by Initialise sends them in order, with one Graph call in flight at a time.
 * Permission reads, deep links, logins and app-request dialogs call FB directly instead. Login and
 * sending app requests first read /me/permissions and log in again with a wider scope when the
 * needed permission is not granted.
 */
using Facebook;
using Belviro.Social.Common;
using Belviro.Social.Facebook;
using Belviro.Social.Facebook.FacebookSDKData;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Belviro.Social.Facebook
{
    /// <summary>
    /// Supplies the SDK-specific side of the FB* operations declared by FacebookSDKProviderBase;
    /// replies are handed to that class's *ResultHandler methods rather than interpreted here.
    /// </summary>
    public class FacebookSDKProvider : FacebookSDKProviderBase
    {
        #region Static
        #endregion

        #region Fields
        /// <summary>
        /// Pending Graph requests in arrival order. The element at index 0 is the one being sent,
        /// and it is removed only after its result arrives, so requests queued in the meantime stay
        /// behind it.
        /// </summary>
        private List<AsyncFBAPIRequest> m_asyncFBRequests = new List<AsyncFBAPIRequest>();
        #endregion

        #region API Request
        /// <summary>
        /// One queued Graph call: the path to request, the HTTP method, the handler for its result,
        /// and a flag the processing coroutine waits on.
        /// </summary>
        private class AsyncFBAPIRequest
        {
            public string Query;
            public HttpMethod Method;
            public FacebookDelegate Callback;
            /// <summary>
            /// Set to true by ProcessAsyncFacebookRequests once the reply has been handled or the
            /// call failed to start; the coroutine polls it each frame before moving on.
            /// </summary>
            public bool Handled;
        }
        #endregion

        #region Public methods
        public FacebookSDKProvider()
        {

        }
        #endregion

        #region Base class overrides
        protected override string ProviderName
        {
            get
            {
                return "FacebookSDKProvider";
            }
        }

        public override bool IsLoggedIn
        {
            get
            {
                return FB.IsLoggedIn;
            }
        }

        public override string UserId
        {
            get
            {
                // While logged out an empty string is returned instead of asking the SDK for an
                // id.
                if (FB.IsLoggedIn)
                {
                    return FB.UserId;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public override void Initialise(CoreBehaviour.SharedDllSourceCode.CoreBehaviour.SingletonBehaviour.WaitingFor waitingFor)
        {
            // Base initialisation runs first, then this provider registers itself with WaitingFor
            // before any asynchronous SDK work starts.
            base.Initialise(waitingFor);

            WaitingFor.SetIsWaitingFor<FacebookSDKProvider>();

            if (!IsInitialised)
            {
                // FB.Init is only called when the SDK reports it has not been called yet;
                // otherwise the post-init steps run straight away without it.
                if (!FB.HasInitBeenCalled)
                {
                    // Inside the init callback the install is published, the deep link is
                    // requested and the request queue starts. IsInitialised is set last, so an
                    // exception in any earlier step leaves it false and is only logged.
                    FB.Init(() =>
                    {
                        try
                        {
                            FB.PublishInstall(null);
                            FBGetDeepLink();
                            this.StartCoroutine(ProcessAsyncFacebookRequests());
                            IsInitialised = true;
                        }
                        catch (Exception ex)
                        {
                            Logging.LogError("FacebookSDKProvider: Initialise: Exception: " + ex.ToString());
                        }
                    }, null, null);
                }
                else
                {
                    // Same steps as the init callback, except that the install is not published.
                    FBGetDeepLink();
					this.StartCoroutine(ProcessAsyncFacebookRequests());
                    IsInitialised = true;
                }
            }
        }

        /// <summary>
        /// With an active session, the existing grant is checked before prompting: a permissions
        /// entry with basic_info equal to 1 skips the login dialog. Otherwise, or without a
        /// session, InternalLogin asks for basic_info.
        /// </summary>
        public override void Login(SocialProviderDelegate callback)
        {
            string permissionsScope = "basic_info";
            if (FB.IsLoggedIn)
            {
                Logging.LogWarning("FacebookSDKProvider: Login: Already logged in. Checking permissions.");
                GetPermissions((bool result, List<Permissions> permissions) =>
                {
                    bool permissionOk = false;

                    // result is false whenever GetPermissions could not produce a non-empty list,
                    // so the list is only enumerated when it is non-null.
                    if (result)
                    {
                        foreach (Permissions permission in permissions)
                        {
                            if (permission.basic_info == 1)
                            {
                                permissionOk = true;
                                break;
                            }
                        }
                    }

                    if (!permissionOk)
                    {
                        Logging.LogWarning("FacebookSDKProvider: Login: Permission check failed.");
                        InternalLogin(permissionsScope, callback);
                    }
                    else
                    {
                        Logging.Log("FacebookSDKProvider: Login: Permission check ok.");
                        // Reports success through the same handler a fresh login uses, passing an
                        // empty error string.
                        FBLoginResultHandler(string.Empty, callback);
                    }
                });
            }
            else
            {
                InternalLogin(permissionsScope, callback);
            }
        }

        private void InternalLogin(string permissionsScope, SocialProviderDelegate callback)
        {
            // Each outcome of the login ends in a call to FBLoginResultHandler, with either the
            // SDK's error text or a fixed message for a null result or an exception.
            FB.Login(permissionsScope, (FBResult loginResult) =>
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

        public override void Logout()
        {
            // The SDK is only touched if it was initialised: GetDeepLink is called with no
            // callback before logging out. base.Logout runs either way.
            if (FB.HasInitBeenCalled)
            {
                FB.GetDeepLink(null);
                FB.Logout();
            }
            base.Logout();
        }

        private void OnDestroy()
        {
            // As in Logout, GetDeepLink gets a null callback, and only when the SDK was
            // initialised.
            if (FB.HasInitBeenCalled)
            {
                FB.GetDeepLink(null);
            }
        }

        protected override void FBGetPicture(string userId, PictureDownloadedDelegate callback)
        {
            string requestLocation = userId;
            // The Graph path uses "me" when no id is given, when the current user id is unknown,
            // or when the id matches the current user exactly by ordinal comparison. For example,
            // with FB.UserId "123", userId "123" gives /me/picture and "456" gives /456/picture,
            // each with width and height 128.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(FB.UserId))
            {
                requestLocation = "me";
            }
            else if (string.CompareOrdinal(FB.UserId, userId) == 0)
            {
                requestLocation = "me";
            }

            AsyncFBAPIRequest asyncFBRequest = new AsyncFBAPIRequest();
            asyncFBRequest.Query = GetPictureURL(requestLocation, 128, 128);
            asyncFBRequest.Method = HttpMethod.GET;
            asyncFBRequest.Callback = (FBResult friendPictureResult) =>
            {
                try
                {
                    if (friendPictureResult != null)
                    {
                        // The original userId, not the "me" alias, is passed back so the result is
                        // reported against the id the caller asked for.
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
            // Queued rather than sent; it goes out when ProcessAsyncFacebookRequests reaches it.
            this.m_asyncFBRequests.Add(asyncFBRequest);
        }

        protected override void FBRequestInfo()
        {
            AsyncFBAPIRequest asyncFBRequest = new AsyncFBAPIRequest();
            // Fetches the user's id, name, first name and gender, plus each friend's first name
            // and id, in one Graph call; the raw reply text goes to FBRequestInfoResultHandler.
            asyncFBRequest.Query = "/me?fields=id,name,first_name,gender,friends.fields(first_name,id)";
            asyncFBRequest.Method = HttpMethod.GET;
            asyncFBRequest.Callback = (FBResult result) =>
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
            m_asyncFBRequests.Add(asyncFBRequest);
        }

        protected override void FBGetAppRequests()
        {
            AsyncFBAPIRequest asyncFBRequest = new AsyncFBAPIRequest();
            // Lists the app requests addressed to the current user. It is queued like the other
            // reads, and the reply text goes to FBGetAppRequestsResultHandler.
            asyncFBRequest.Query = "/me/apprequests";
            asyncFBRequest.Method = HttpMethod.GET;
            asyncFBRequest.Callback = (FBResult result) =>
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
            m_asyncFBRequests.Add(asyncFBRequest);
        }

        protected override void FBGetDeepLink()
        {
            // Not queued: the deep link is fetched directly through the SDK, which is why
            // Initialise can call it before starting the queue coroutine.
            FB.GetDeepLink((FBResult result) =>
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
        /// A false result is always paired with a null list; true comes with a non-empty list.
        /// </summary>
        private delegate void PermissionsCallbackHandler(bool result, List<Permissions> permissions);

        /// <summary>
        /// Reads /me/permissions directly, bypassing the queue, and lets the base class turn the
        /// reply into a PermissionsResponse. A null result, a null response, null or empty data, or
        /// an exception at either level each report (false, null).
        /// </summary>
        private void GetPermissions(PermissionsCallbackHandler callback)
        {
            FB.API("/me/permissions", HttpMethod.GET, (FBResult result) =>
            {
                try
                {
                    if (result == null)
                    {
                        Logging.LogError("FacebookSDKProvider: CheckPermissions: null result");
                        if (callback != null)
                        {
                            callback(false, null);
                        }
                        return;
                    }

                    FBPermissionsResultHandler(result.Error, result.Text, (PermissionsResponse response) =>
                    {
                        try
                        {
                            // Error evaluating permissions.
                            if (response == null)
                            {
                                Logging.LogError("FacebookSDKProvider: CheckPermissions: response == null");
                                if (callback != null)
                                {
                                    callback(false, null);
                                }
                                return;
                            }

                            if (response.data == null)
                            {
                                Logging.LogError("FacebookSDKProvider: CheckPermissions: response.data == null");
                                if (callback != null)
                                {
                                    callback(false, null);
                                }
                                return;
                            }
                            // Handle permission(s)
                            if (response.data.Count == 0)
                            {
                                Logging.LogError("FacebookSDKProvider: CheckPermissions: response count == 0");

                                if (callback != null)
                                {
                                    callback(false, null);
                                }
                                return;
                            }
                            else
                            {
                                callback(true, response.data);
                            }
                        }
                        catch (Exception e)
                        {
                            Logging.LogError("FacebookSDKProvider: FBSendAppRequests: Exception: " + e.ToString());
                            if (callback != null)
                            {
                                callback(false, null);
                            }
                        }
                    });
                }
                catch (Exception e)
                {
                    Logging.LogError("FacebookSDKProvider: FBSendAppRequests: Exception: " + e.ToString());
                    if (callback != null)
                    {
                        callback(false, null);
                    }
                }

            });
        }

        private delegate void FBSendAppRequestsCallback(string[] to, string message, string filters, string[] excludeIds, int? maxRecipients, string data, string title);

        protected override void FBSendAppRequests(string[] to, string message, string filters, string[] excludeIds, int? maxRecipients, string data, string title, OnRequestsSentHandler callback)
        {
            // Sending requires an entry with publish_actions equal to 1. If none is found, or the
            // permission read failed, the user goes through login again, asking for basic_info and
            // publish_actions before the dialog opens.
            GetPermissions((bool result, List<Permissions> permissions) =>
            {
                try
                {
                    bool permissionOk = false;

                    if (result)
                    {
                        foreach (Permissions permission in permissions)
                        {
                            if (permission.publish_actions == 1)
                            {
                                permissionOk = true;
                                break;
                            }
                        }
                    }

                    if (!permissionOk) // Must ask for publish_actions before invokeing app requests
                    {
                        FB.Login("basic_info,publish_actions", (FBResult loginResult) =>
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
                                // The login outcome is routed through FBLoginResultHandler, whose
                                // callback decides whether the dialog opens. A failed login, a
                                // null login result or any exception reports (false, empty string,
                                // null) to the caller.
                                FBLoginResultHandler(loginResult.Error, (bool loggedInOk) =>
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
                                            return;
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
                        // Permission is already granted, so the dialog opens straight away.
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
        /// Same read and validation as GetPermissions, but it reports to the base class's
        /// OnPermissionsHandler. Only a non-empty list gives true; every other outcome gives
        /// (false, null).
        /// </summary>
        protected override void FBPermissions(OnPermissionsHandler callback)
        {
            FB.API("/me/permissions", HttpMethod.GET, (FBResult result) =>
            {
                try
                {
                    if (result == null)
                    {
                        Logging.LogError("FacebookSDKProvider: FBPermissions: result == null");
                        if (callback != null)
                        {
                            callback(false, null);
                        }
                        return;
                    }
                    FBPermissionsResultHandler(result.Error, result.Text, (FacebookSDKData.PermissionsResponse response) =>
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
                                callback(true, response.data);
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
        /// Queues one DELETE per request, using the request's Id as the Graph path. For three
        /// requests, the queue coroutine sends three calls one after another, and each reports
        /// separately to FBDeleteAppRequestsResultHandler with its own request.
        /// </summary>
        protected override void FBDeleteAppRequests(List<Request> requests)
        {
            foreach (Request request in requests)
            {
                Request requestSent = request; // Need to store outside of async call.

                AsyncFBAPIRequest asyncFBRequest = new AsyncFBAPIRequest();
                asyncFBRequest.Query = request.Id;
                asyncFBRequest.Method = HttpMethod.DELETE;
                asyncFBRequest.Callback = (FBResult result) =>
                {
                    try
                    {
                        if (result != null)
                        {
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
                m_asyncFBRequests.Add(asyncFBRequest);
            }
        }

        /// <summary>
        /// Once Initialise starts it, this runs indefinitely, sending queued calls strictly one at
        /// a time in list order.
        /// </summary>
        private IEnumerator ProcessAsyncFacebookRequests()
        {
            // Waits one frame before the first request is looked at.
            yield return null;
            // Process any async API calls.
            while (true)
            {
                if (m_asyncFBRequests.Count > 0)
                {
                    AsyncFBAPIRequest currentRequest = m_asyncFBRequests[0];
                    try
                    {
                        Logging.Log("ProcessAsyncFacebookRequests: Processing " + currentRequest.Query);

                        // The result callback marks the request handled after running its handler,
                        // even when that handler throws, so the queue moves on either way.
                        FB.API(currentRequest.Query, currentRequest.Method, (FBResult result) =>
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
                        // If FB.API throws before a reply can arrive, the request is marked
                        // handled here. It is then removed on this pass rather than retried.
                        currentRequest.Handled = true;
                    }

                    // Yields frame by frame until the SDK reports back; requests behind this one
                    // are not sent until then.
                    while (!currentRequest.Handled)
                    {
                        yield return null;
                    }

                    Logging.Log("ProcessAsyncFacebookRequests: Finished " + currentRequest.Query);
                    // Removed by reference after completion, so requests appended while it was in
                    // flight keep their order.
                    m_asyncFBRequests.Remove(currentRequest);
                }
                // Yields once per loop, so an empty queue is checked once per frame.
                yield return null;
            }
        }

        private void CallbackForFBSendAppRequests(string[] to, string message, string filters, string[] excludeIds, int? maxRecipients, string data, string title, OnRequestsSentHandler callback)
        {
            // Opens the SDK's app request dialog with the caller's recipients, filters,
            // exclusions, limit, data and title. A non-null reply goes to
            // FBSendAppRequestsResultHandler together with the caller's callback.
            FB.AppRequest(message, to, filters, excludeIds, maxRecipients, data, title, (FBResult result) =>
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
        #endregion

        #region Private and helper methods

        /// <summary>
        /// Only logs whether the game is shown.
        /// </summary>
        void OnHideUnity(bool isGameShown)
        {
            Logging.Log("FacebookSDKProvider: OnHideUnity: Is game showing? " + isGameShown);
        }

        private string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null)
        {
            // Builds a Graph picture path. Width, height and type are each added only when
            // supplied, and the query part is attached only if at least one was. Example: ("me",
            // 128, 128) gives "/me/picture?g&width=128&height=128", while ("me") alone gives
            // "/me/picture".
            string url = string.Format("/{0}/picture", facebookID);
            string query = width != null ? "&width=" + width.ToString() : string.Empty;
            query += height != null ? "&height=" + height.ToString() : string.Empty;
            query += type != null ? "&type=" + type : string.Empty;
            if (query != string.Empty)
            {
                url += ("?g" + query);
            }
            return url;
        }
        #endregion
    }
}
