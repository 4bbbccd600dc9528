/*
 * Fakes Facebook responses locally, without any network call. Each FB* override immediately calls
 * the base class's matching result handler, passing string.Empty as the first argument plus fixed
 * data, so the base parsing and callbacks still run. Awake builds the user id, display name and
 * canned JSON for friends and app requests, so it must run before those are read. Login and Logout
 * only flip the flag that IsLoggedIn reports. FBSharePostParams is a plain holder for share-post
 * arguments.
 */
using System.Collections.Generic;
using UnityEngine;
using Belviro.Social.Common;
using Belviro.Social.Facebook.FacebookSDKData;


namespace Belviro.Social.Facebook.FacebookUnitySDK
{
	//----------------------------------------------------------------------------
	
	public class EditorFacebookSDKProvider : FacebookSDKProviderBase
	{
		
		//--------------------------------------------
		// Private
		
		private string m_friendInfo = string.Empty;

		private string m_appRequests = string.Empty;

		private string m_deepLinkUrl = string.Empty;

		private bool m_isLoggedIn = false;


		//--------------------------------------------
		// SerializeFields
		
		[SerializeField]
		private Texture2D m_profilePic;

		//--------------------------------------------
		// Abstract Methods
		
		protected override string ProviderName 
		{
			get { return "EditorFacebookSDKProvider"; }
		}

		public override bool IsLoggedIn
		{
			// Backed only by the flag that Login and Logout set; no token or session is checked.
			get { return m_isLoggedIn; }
		}

		//--------------------------------------------

		private string m_userId;
		
		/// <summary>
		/// Null until Awake assigns the device identifier.
		/// </summary>
		public override string UserId { get { return m_userId; } }

		//--------------------------------------------

		void Awake()
		{
			// For now we use Unity's unique device ID as the userId
			m_userId = SystemInfo.deviceUniqueIdentifier;
			Logging.Log("EditorFacebookSDKProvider: userId = " + m_userId);

			// Canned friend-info JSON: the user's device id and device name at the top level, plus
			// nine fixed friends, two pairs of which share a first name. FBRequestInfo hands this
			// string to the base handler unchanged.
			this.m_friendInfo = "{\"id\":\"" + this.m_userId + "\",\"first_name\":\"" + SystemInfo.deviceName + "\",\"friends\":{\"data\":[{\"first_name\":\"Alex\",\"id\":\"100000000000001\"},{\"first_name\":\"Sam\",\"id\":\"100000000000002\"},{\"first_name\":\"Sam\",\"id\":\"100000000000003\"},{\"first_name\":\"Alex\",\"id\":\"100000000000004\"},{\"first_name\":\"Jo\",\"id\":\"100000000000005\"},{\"first_name\":\"Chris\",\"id\":\"100000000000006\"},{\"first_name\":\"Dana\",\"id\":\"100000000000007\"},{\"first_name\":\"Kim\",\"id\":\"100000000000008\"},{\"first_name\":\"Pat\",\"id\":\"100000000000009\"}],\"paging\":{\"next\":\"https:\\/\\/graph.facebook.com\\/100000000000010\\/friends?limit=100&fields=first_name,id&access_token=YOUR_ACCESS_TOKEN&offset=100&__after_id=100000000000009\"}}}";
			// Canned app-request JSON with five entries, all to the same recipient. Four come from
			// one sender, and the creation times differ. Each entry carries an embedded JSON
			// string in its data field. FBGetAppRequests passes this string to the base handler
			// as-is.
			this.m_appRequests = "{\"data\":[{\"id\":\"189714721239778_100000000000004\",\"application\":{\"name\":\"Enigma Express\",\"namespace\":\"hidsecrets\",\"id\":\"YOUR_FACEBOOK_APP_ID\"},\"to\":{\"name\":\"Alex\",\"id\":\"100000000000001\"},\"from\":{\"name\":\"Sam\",\"id\":\"100000000000003\"},\"data\":\"{\\\"RT\\\":1,\\\"C\\\":\\\"ENG\\\"}\",\"message\":\"Come play Enigma Express\",\"created_time\":\"2014-01-27T16:12:06+0000\"},{\"id\":\"189714721237777_100000000000004\",\"application\":{\"name\":\"Enigma Express\",\"namespace\":\"hidsecrets\",\"id\":\"YOUR_FACEBOOK_APP_ID\"},\"to\":{\"name\":\"Alex\",\"id\":\"100000000000001\"},\"from\":{\"name\":\"Pat\",\"id\":\"100000000000009\"},\"data\":\"{\\\"RT\\\":3,\\\"C\\\":\\\"ENG\\\"}\",\"message\":\"Come play Enigma Express\",\"created_time\":\"2014-01-27T16:12:06+0000\"}, {\"id\":\"189714721237888_100000000000004\",\"application\":{\"name\":\"Enigma Express\",\"namespace\":\"hidsecrets\",\"id\":\"YOUR_FACEBOOK_APP_ID\"},\"to\":{\"name\":\"Alex\",\"id\":\"100000000000001\"},\"from\":{\"name\":\"Pat\",\"id\":\"100000000000009\"},\"data\":\"{\\\"RT\\\":5,\\\"C\\\":\\\"ENG\\\"}\",\"message\":\"Come play Enigma Express\",\"created_time\":\"2014-01-12T16:12:06+0000\"},{\"id\":\"189714721237777_100000000000011\",\"application\":{\"name\":\"Enigma Express\",\"namespace\":\"hidsecrets\",\"id\":\"YOUR_FACEBOOK_APP_ID\"},\"to\":{\"name\":\"Alex\",\"id\":\"100000000000001\"},\"from\":{\"name\":\"Pat\",\"id\":\"100000000000009\"},\"data\":\"{\\\"RT\\\":5,\\\"C\\\":\\\"ENG\\\"}\",\"message\":\"Come play Enigma Express\",\"created_time\":\"2014-01-22T16:12:06+0000\"},{\"id\":\"189714721237777_100000000000012\",\"application\":{\"name\":\"Enigma Express\",\"namespace\":\"hidsecrets\",\"id\":\"YOUR_FACEBOOK_APP_ID\"},\"to\":{\"name\":\"Alex\",\"id\":\"100000000000001\"},\"from\":{\"name\":\"Pat\",\"id\":\"100000000000009\"},\"data\":\"{\\\"RT\\\":5,\\\"C\\\":\\\"ENG\\\"}\",\"message\":\"Come play Enigma Express\",\"created_time\":\"2014-01-29T16:12:06+0000\"}],\"paging\":{\"previous\":\"https:\\/\\/graph.facebook.com\\/100000000000004\\/apprequests?access_token=YOUR_ACCESS_TOKEN&limit=50&since=1390839126&__paging_token=189714721239778_100000000000004&__previous=1\",\"next\":\"https:\\/\\/graph.facebook.com\\/100000000000004\\/apprequests?access_token=YOUR_ACCESS_TOKEN\"}}}";
			// Matches the first_name given to the user in the friend JSON above.
			this.Username = SystemInfo.deviceName;
		}

		//-----------------------------------------------
		
		public override void Initialise(global::CoreBehaviour.SharedDllSourceCode.CoreBehaviour.SingletonBehaviour.WaitingFor waitingFor)
		{
			base.Initialise(waitingFor);

			// Registers under the FacebookSDKProvider type rather than this class's own type.
			WaitingFor.SetIsWaitingFor<FacebookSDKProvider>();
			// Set at once because nothing here runs asynchronously.
			IsInitialised = true;
		}

		//-----------------------------------------------

		public override void Login(SocialProviderDelegate callback)
		{
			// The flag is set before the handler runs, so IsLoggedIn is already true inside any
			// callback that FBLoginResultHandler triggers.
			this.m_isLoggedIn = true;
			FBLoginResultHandler(string.Empty, callback);
		}

		public override void Logout()
		{
			// The flag is cleared before the base logout runs.
			this.m_isLoggedIn = false;
			base.Logout();
		}

		protected override void FBGetPicture (string userId, PictureDownloadedDelegate callback)
		{
			// Returns the inspector-assigned texture whatever userId is asked for; if none is
			// assigned, null is passed on.
			FBGetPictureResultHandler(userId, string.Empty, this.m_profilePic, callback);
		}

		protected override void FBRequestInfo ()
		{
			FBRequestInfoResultHandler(string.Empty, m_friendInfo);
		}
		
		protected override void FBGetAppRequests ()
		{
			FBGetAppRequestsResultHandler(string.Empty, m_appRequests);
		}

		protected override void FBGetDeepLink ()
		{
			// m_deepLinkUrl is set only by its field initializer, so this always passes that same
			// value.
			FBGetDeepLinkResultHandler(string.Empty, m_deepLinkUrl);
		}

		protected override void FBSendAppRequests(string[] to, string message, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, OnRequestsSentHandler callback)
		{
			// Every argument is ignored; the handler always gets two empty strings and the
			// caller's callback.
			FBSendAppRequestsResultHandler(string.Empty, string.Empty, callback);
		}
		
		protected override void FBDeleteAppRequests(List<FacebookRequest> requests)
		{
			// One synchronous handler call per request, in list order; an empty list makes no
			// calls.
			foreach(var r in requests)
			{
				FBDeleteAppRequestsResultHandler(string.Empty, string.Empty, r);
			}
		}

		protected override void FBSharePost(string[] to, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string, string[]> properties, OnSharePostedHandler callback)
		{
			FBFeedResultHandler(string.Empty, string.Empty, callback);
		}

		protected override void FBPermissions(OnPermissionsHandler callback)
		{
			// Always reports success with a newly constructed PermissionsResponse; a null callback
			// is simply skipped.
			var result = new PermissionsResponse();
			if (callback != null)
				callback(true, result);
		}
	}

	//----------------------------------------------------------------------------
	
	public class FBSharePostParams
	{
		/// <summary>
		/// Carries the same values FBSharePost takes, except that the image is raw bytes here
		/// rather than a local file path.
		/// </summary>
		public string[] To;
		public string Message;
		public byte[] ImageData;
		public string PhotoUrl;
		public string Reference;
		public Dictionary<string, string[]> Properties;
		public OnSharePostedHandler Callback;
	}
}
