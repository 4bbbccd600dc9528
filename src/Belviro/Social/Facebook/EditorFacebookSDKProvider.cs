/*
 * Answers every Facebook SDK call of the provider base locally, with no external call, so sign-in,
 * friends, requests and pictures can all run inside the editor. Awake takes the user id from the
 * device identifier and builds fixed JSON for the friend info and the app requests. Each FB*
 * override then hands the stored data straight to the matching base result handler, synchronously
 * and with an empty first argument. Login and Logout only flip a local flag, which IsLoggedIn
 * reports. The profile picture comes from the serialized texture, and the deep link stays empty.
 */
namespace Belviro.Social.Facebook
{
    using UnityEngine;

    using CoreBehaviour.SharedDllSourceCode.CoreBehaviour;
    using Belviro.Social.Common;

    public class EditorFacebookSDKProvider : FacebookSDKProviderBase
    {
        #region Member variables

        /// <summary>
        /// Set by Login and cleared by Logout, and nothing else changes it, so it starts false on
        /// each run.
        /// </summary>
        private bool m_isLoggedIn;

        /// <summary>
        /// Returned for every picture request whatever the user id; if it is left unassigned in the
        /// inspector, the handler receives null.
        /// </summary>
        [SerializeField]
        private Texture2D m_profilePic;

        /// <summary>
        /// Filled in Awake, so it is null until Awake has run.
        /// </summary>
        private string m_userId;

        /// <summary>
        /// Built in Awake and read by FBRequestInfo.
        /// </summary>
        private string m_friendInfo = string.Empty;

        /// <summary>
        /// Handed out unchanged by FBGetAppRequests on every call.
        /// </summary>
        private string m_appRequests = string.Empty;

        /// <summary>
        /// Never reassigned, so FBGetDeepLink always reports an empty link.
        /// </summary>
        private string m_deepLinkUrl = string.Empty;
        
        #endregion

        #region ISocialProvider Members

        protected override string ProviderName
        {
            get { return "EditorFacebookSDKProvider"; }
        }

        public override bool IsLoggedIn
        {
            get
            {
                return m_isLoggedIn;
            }
        }
        public override string UserId 
        {
            get
            {
                return m_userId;
            }
        }

        #endregion

        private void Awake()
        {
            // The same id is embedded in the friend info JSON below, so the two always agree.
            m_userId = SystemInfo.deviceUniqueIdentifier;
            Logging.Log("EditorFacebookSDKProvider: userId = " + m_userId);

            // Only the player's id and first name vary; the friends list and the paging block are
            // fixed text.
            m_friendInfo = "{\"id\":\"" + m_userId + "\",\"first_name\":\"" + SystemInfo.deviceName +
                           "\",\"friends\":{\"data\":[{\"first_name\":\"Alex\",\"id\":\"100000000000001\"},{\"first_name\":\"Sam\",\"id\":\"100000000000002\"},{\"first_name\":\"Sam\",\"id\":\"100000000000003\"},{\"first_name\":\"Alex\",\"id\":\"100000000000004\"},{\"first_name\":\"TK\",\"id\":\"100000000000005\"},{\"first_name\":\"Chris\",\"id\":\"100000000000006\"},{\"first_name\":\"Robin\",\"id\":\"100000000000007\"},{\"first_name\":\"Jordan\",\"id\":\"100000000000008\"},{\"first_name\":\"Pat\",\"id\":\"100000000000009\"}],\"paging\":{\"next\":\"https:\\/\\/graph.facebook.com\\/100000000000010\\/friends?limit=100&fields=first_name,id&access_token=ACCESS_TOKEN_PLACEHOLDER&offset=100&__after_id=100000000000009\"}}}";

            m_appRequests = "{\"data\":[{\"id\":\"189714721239778_100000000000004\",\"application\":{\"name\":\"Enigma Express\",\"namespace\":\"hidsecrets\",\"id\":\"FACEBOOK_APP_ID\"},\"to\":{\"name\":\"Alex\",\"id\":\"100000000000001\"},\"from\":{\"name\":\"Sam\",\"id\":\"100000000000003\"},\"data\":\"{\\\"RT\\\":1,\\\"C\\\":\\\"ENG\\\"}\",\"message\":\"Come play Enigma Express\",\"created_time\":\"2014-01-27T16:12:06+0000\"},{\"id\":\"189714721237777_100000000000004\",\"application\":{\"name\":\"Enigma Express\",\"namespace\":\"hidsecrets\",\"id\":\"FACEBOOK_APP_ID\"},\"to\":{\"name\":\"Alex\",\"id\":\"100000000000001\"},\"from\":{\"name\":\"Pat\",\"id\":\"100000000000009\"},\"data\":\"{\\\"RT\\\":3,\\\"C\\\":\\\"ENG\\\"}\",\"message\":\"Come play Enigma Express\",\"created_time\":\"2014-01-27T16:12:06+0000\"}, {\"id\":\"189714721237888_100000000000004\",\"application\":{\"name\":\"Enigma Express\",\"namespace\":\"hidsecrets\",\"id\":\"FACEBOOK_APP_ID\"},\"to\":{\"name\":\"Alex\",\"id\":\"100000000000001\"},\"from\":{\"name\":\"Pat\",\"id\":\"100000000000009\"},\"data\":\"{\\\"RT\\\":5,\\\"C\\\":\\\"ENG\\\"}\",\"message\":\"Come play Enigma Express\",\"created_time\":\"2014-01-12T16:12:06+0000\"},{\"id\":\"189714721237777_100000000000011\",\"application\":{\"name\":\"Enigma Express\",\"namespace\":\"hidsecrets\",\"id\":\"FACEBOOK_APP_ID\"},\"to\":{\"name\":\"Alex\",\"id\":\"100000000000001\"},\"from\":{\"name\":\"Pat\",\"id\":\"100000000000009\"},\"data\":\"{\\\"RT\\\":5,\\\"C\\\":\\\"ENG\\\"}\",\"message\":\"Come play Enigma Express\",\"created_time\":\"2014-01-22T16:12:06+0000\"},{\"id\":\"189714721237777_100000000000012\",\"application\":{\"name\":\"Enigma Express\",\"namespace\":\"hidsecrets\",\"id\":\"FACEBOOK_APP_ID\"},\"to\":{\"name\":\"Alex\",\"id\":\"100000000000001\"},\"from\":{\"name\":\"Pat\",\"id\":\"100000000000009\"},\"data\":\"{\\\"RT\\\":5,\\\"C\\\":\\\"ENG\\\"}\",\"message\":\"Come play Enigma Express\",\"created_time\":\"2014-01-29T16:12:06+0000\"}],\"paging\":{\"previous\":\"https:\\/\\/graph.facebook.com\\/100000000000004\\/apprequests?access_token=ACCESS_TOKEN_PLACEHOLDER&limit=50&since=1390839126&__paging_token=189714721239778_100000000000004&__previous=1\",\"next\":\"https:\\/\\/graph.facebook.com\\/100000000000004\\/apprequests?access_token=ACCESS_TOKEN_PLACEHOLDER\"}}}";
            

            // Username and the first_name in the friend info both come from the device name.
            Username = SystemInfo.deviceName;
        }

        
        /// <summary>
        /// Runs base setup, then registers FacebookSDKProvider with WaitingFor and marks itself
        /// initialised at once, since there is no SDK start-up to wait for.
        /// </summary>
        public override void Initialise(SingletonBehaviour.WaitingFor waitingFor)
        {
            base.Initialise(waitingFor);

            WaitingFor.SetIsWaitingFor<FacebookSDKProvider>();
            IsInitialised = true;
        }

        /// <summary>
        /// The flag is set before the login handler runs, so IsLoggedIn already reads true inside
        /// the handler and the callback.
        /// </summary>
        public override void Login(Common.SocialProviderDelegate callback)
        {
            m_isLoggedIn = true;
            FBLoginResultHandler(string.Empty, callback);
        }

        /// <summary>
        /// Clears the local flag before the base logout runs, so IsLoggedIn reads false from then
        /// on.
        /// </summary>
        public override void Logout()
        {
            m_isLoggedIn = false;
            base.Logout();
        }

        protected override void FBGetPicture(string userId, FacebookProviderBase.PictureDownloadedDelegate callback)
        {
            FBGetPictureResultHandler(userId, string.Empty, m_profilePic, callback);
        }

        protected override void FBRequestInfo()
        {
            FBRequestInfoResultHandler(string.Empty, m_friendInfo);
        }

        protected override void FBGetAppRequests()
        {
            FBGetAppRequestsResultHandler(string.Empty, m_appRequests);
        }

        protected override void FBGetDeepLink()
        {
            FBGetDeepLinkResultHandler(string.Empty, m_deepLinkUrl);
        }

        /// <summary>
        /// Ignores every argument and reports the send straight away with empty values.
        /// </summary>
        protected override void FBSendAppRequests(string[] to, string message, string filters, string[] excludeIds, 
            int? maxRecipients, string data, string title, FacebookProviderBase.OnRequestsSentHandler callback)
        {
            FBSendAppRequestsResultHandler(string.Empty, string.Empty, callback);
        }

        /// <summary>
        /// Calls the delete handler once per request, in list order; an empty list makes no calls.
        /// </summary>
        protected override void FBDeleteAppRequests(System.Collections.Generic.List<Request> requests)
        {
            foreach (Request request in requests)
            {
                FBDeleteAppRequestsResultHandler(string.Empty, string.Empty, request);
            }
        }

        /// <summary>
        /// Reports success with an empty granted-permissions list; a null callback is skipped.
        /// </summary>
        protected override void FBPermissions(FacebookProviderBase.OnPermissionsHandler callback)
        {
            System.Collections.Generic.List<FacebookSDKData.Permissions> permissionGranted = new System.Collections.Generic.List<FacebookSDKData.Permissions>();

            if (callback != null)
            {
                callback(true, permissionGranted);
            }
        }
    }
}
