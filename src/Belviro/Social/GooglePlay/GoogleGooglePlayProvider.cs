/*
 * Signs a player in to Google Play Games, keeps a dictionary of user profiles (the player and
 * friends), and handles sharing, achievements and leaderboards. A successful login stores the user
 * id and name, reads an access code out of the OAuth token, and starts a refresh coroutine. That
 * coroutine first downloads the player's own picture and then pages through the visible-people
 * list. The list pages fill the profile dictionary and a per-friend cache of picture URLs, which
 * later picture requests for friends read. The nested mapping classes at the end hold the parsed
 * web-album profile response, whose thumbnail gives a fallback picture URL.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using HSecrets;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using Belviro.Core;
using Belviro.Core.Crypto;
using Belviro.Network.Analytics;
using Belviro.Social.Common;

namespace Belviro.Social.GooglePlay
{
	public class GoogleGooglePlayProvider : GooglePlayProviderBase
	{

		#region Local members
		/// <summary>
		/// Set only in OnLoggedIn on a successful login; Logout does not reset this or m_userId, so
		/// UserId and Username keep their last values after sign-out.
		/// </summary>
		private string              m_username = string.Empty;
		private string              m_userId = string.Empty;
		private string              m_UserEmail = string.Empty;
		/// <summary>
		/// Maps a friend's id to the image URL from the friends list; filled by
		/// DecodeFriendsMetaFromResultViaAPI and read by GetContactProfilePicViaCachedURL, so
		/// friend pictures can only be fetched this way after a friends page has been decoded.
		/// </summary>
		private Dictionary<string, string>  m_CachedContactProfilePicURLs = new Dictionary<string, string>();
		
		/// <summary>
		/// Holds the next page token between list requests; GetFriendsCoroutine clears it before
		/// the first page, each decoded page overwrites it, and an empty value ends the paging
		/// loop.
		/// </summary>
		private string              m_CurrentPagingToken = string.Empty;
		
		/// <summary>
		/// The raw token string from GetAuthToken, which CaptureOAuthTokens splits on '|' into the
		/// email and the access code.
		/// </summary>
		private string              m_PlusLoginAuthToken = string.Empty;
		/// <summary>
		/// Appended as access_token to every people API request built below, so it must be captured
		/// before those requests are made.
		/// </summary>
		private string              m_AccessCodeForPlusLogin = string.Empty;
		#endregion
		
		#region Properties
		protected override string ProviderName { get { return "Google+"; } }
		
		/// <summary>
		/// True only when a local user object exists and reports itself authenticated; a missing
		/// user counts as logged out rather than throwing.
		/// </summary>
		public override bool IsLoggedIn{get { bool isLoggedIn = false; if( PlayGamesPlatform.Instance.localUser != null ) { if (PlayGamesPlatform.Instance.localUser.authenticated) { isLoggedIn = true; } } return isLoggedIn; } }
		public override string UserId{get { return m_userId; } }
		public override string Username { get { return m_username; } }	
		
		/// <summary>
		/// Both overloads prefix the provider name, and the second also adds the caller name, e.g.
		/// "Google+.RefreshInfo() No user".
		/// </summary>
		private void GooglePlusLog(string str) { DebugUtils.Log_InColor(DebugUtils.LogColor.blue, ProviderName + ". "+str); }
		private void GooglePlusLog(string caller, string str) { DebugUtils.Log_InColor(DebugUtils.LogColor.blue, ProviderName + "."+caller+"() "+str); }	
		#endregion

		#region IService - Implementation		
		public override void Initialise(global::CoreBehaviour.SharedDllSourceCode.CoreBehaviour.SingletonBehaviour.WaitingFor waitingFor)
		{
			base.Initialise(waitingFor);	
			
			bool enableLogging = false;
			// Plugin debug logging is enabled only in debug builds whose friendly profile name is
			// anything other than Proto; release builds never log.
			if( SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings.friendlyProfileName != ProfileFriendlyName.Proto && Debug.isDebugBuild )
			{
				enableLogging = true;
			}
			
			PlayGamesPlatform.DebugLogEnabled = enableLogging;
			
			// Set after the base class has initialised, so the service is not reported ready
			// before that.
			IsInitialised = true;	
		}

		#endregion			
		
		#region IGooglePlusProvider - Implementation
		// TITLE SCREEN
		public override void Login(SocialProviderDelegate callback)
		{
			// OnLoggedIn runs before the caller's callback, so on success the callback already
			// sees UserId and Username filled in and the refresh coroutine started.
			GooglePlusLog("Login");
			PlayGamesPlatform.Instance.localUser.Authenticate((bool result) => 
			{ 	
				OnLoggedIn(result);
				if( callback != null ) { callback(result);}
			} ); 
		}				
		
		// SETTINGS
		public override void Logout()
		{
			// Clears both caches before signing out, so later picture requests for old ids fail
			// the m_profileInfo check in GetProfilePicFor.
			GooglePlusLog("Logout");
			m_profileInfo.Clear();
			m_CachedContactProfilePicURLs.Clear();
			PlayGamesPlatform.Instance.SignOut();
		}
		#endregion
		
		
		#region Internal - IGooglePlusProvider - Implementation		
		// Login/Logout callbacks from our provider.
		private void OnLoggedIn(bool successfulLogin)
		{
			// Adds an entry for the local user when it is missing; GetFriendsCoroutine exits early
			// unless m_userId has an entry here.
			GooglePlusLog("OnLoggedIn", "success=" + successfulLogin);

			if( PlayGamesPlatform.Instance.localUser != null )
			{
				if (PlayGamesPlatform.Instance.localUser.authenticated)
				{
					UserInfo uInfo = null;
					if( m_profileInfo.ContainsKey(PlayGamesPlatform.Instance.localUser.id) )
					{
						uInfo = m_profileInfo[PlayGamesPlatform.Instance.localUser.id];
					}
					else
					{
						uInfo = new UserInfo () { 	Id = PlayGamesPlatform.Instance.localUser.id,
							IsPlayer = true,
							Name = PlayGamesPlatform.Instance.localUser.userName,
							SocialProviderType = SocialProviderType.GooglePlay};
					
						m_profileInfo.Add(PlayGamesPlatform.Instance.localUser.id, uInfo);
					}
				}
			}	
			
			TelemetryParams loginTelemetryParams = new TelemetryParams("Authentication", successfulLogin.ToString());

			if(successfulLogin == true)
			{
				loginTelemetryParams.Add("GCUserName", PlayGamesPlatform.Instance.localUser.userName);
				// The raw player id is not logged; only its MD5 hash from Hash.ComputeHash goes
				// into the telemetry event.
				loginTelemetryParams.Add("GCID", Hash.ComputeHash(PlayGamesPlatform.Instance.localUser.id, Hash.Algorithm.MD5, "Belviro"));
			}
			
			SingletonManager.Get<TelemetryManager>().LogEvent("GooglePlay", loginTelemetryParams);
			
			// Order matters: m_userId must be set before RefreshInfo because the coroutine stops
			// on an empty id, and the tokens must be captured first because the people requests
			// embed the access code.
			if( successfulLogin ) 
			{ 
				m_userId = PlayGamesPlatform.Instance.localUser.id;
				m_username = PlayGamesPlatform.Instance.localUser.userName;
				
				CaptureOAuthTokens();

				// PLUS_LOGIN
				RefreshInfo(null);				
			}
		}
		
		#region OAUTH		
		private void CaptureOAuthTokens()
		{
			GooglePlusLog("CaptureOAuthTokens", "Retrieving AuthTokens...");

			// Requests a token for the plus.login OAuth scope from the plugin; a null result is
			// treated as empty on the next line.
			m_PlusLoginAuthToken  = PlayGamesPlatform.Instance.GetAuthToken( "oauth2:https://www.googleapis.com/auth/plus.login" );

			// Empty pieces are dropped, so "a|b" gives email "a" and access code "b", while a
			// token with no '|' fills only the email and leaves the access code at its earlier
			// value.
			string [] components = (m_PlusLoginAuthToken ?? string.Empty).Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
			if (components.Length >= 1)
			{
				m_UserEmail = components[0];
			}
			
			if (components.Length >= 2)
			{
				m_AccessCodeForPlusLogin = components[1];
			}

			// Only whether an access code exists is logged, never the code itself.
			GooglePlusLog("CaptureOAuthTokens(PLUS_LOGIN)", "Retrieved: [" + (string.IsNullOrEmpty(m_AccessCodeForPlusLogin) ? "no access code" : "access code") + "]");
		}
		#endregion
		
		// Used Externally
		public override bool RefreshInfo(SocialProviderDelegate callback)
		{
			// Returns false without starting anything unless a local user exists and is
			// authenticated.
			if( PlayGamesPlatform.Instance.localUser == null )
			{
				GooglePlusLog("RefreshInfo", "No user");
				
				return false;
			}
			else
			{
				if (!PlayGamesPlatform.Instance.localUser.authenticated)
				{
					GooglePlusLog("RefreshInfo", "User not authenticated");

					return false;
				}
			}
			
			StartCoroutine( RefreshInfoCoroutine() );
			
			// The callback reports true as soon as the coroutine has been started, before any
			// picture or friend data has arrived; results reach listeners through
			// FireOnUserInfoUpdated and FireOnProfilesUpdated instead.
			if( callback != null ) { callback(true); }
			return true;
		}
		
		// Used Internally			
		private IEnumerator RefreshInfoCoroutine()
		{
			// Runs the player's picture download to completion before fetching friends, because
			// each yield return of StartCoroutine waits for the nested coroutine.
			if(string.IsNullOrEmpty(m_userId))
			{
				GooglePlusLog("RefreshPlayerInfoCoroutine", "No userid");
				yield break;
			}

			RequestProfilePicParams parameters = new RequestProfilePicParams() { UserId = m_userId, Callback = (userInfo, result) => 
				{ 
					if( result ) 
					{
						GooglePlusLog("RefreshInfoCoroutine", "ProfilePic downloaded!");
					}
				}};		
			
			GooglePlusLog("RefreshInfoCoroutine", "Getting ProfilePic for " + m_userId);
			// Started by method name because Unity's string form of StartCoroutine passes exactly
			// one argument, which is why the id and callback travel together in a
			// RequestProfilePicParams object.
			yield return StartCoroutine("GetProfilePicCoroutine", parameters);

			GooglePlusLog("RefreshInfoCoroutine", "Getting friends for " + m_userId);
			yield return StartCoroutine(GetFriendsCoroutine());
		}		
		
		// Can share to recipients, or publicly.
		public override bool PostShare(string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string,string[]> properties, OnSharePostedHandler callback)
		{
			// Passing null recipients makes the share public: the recipient JSON stays an empty
			// string.
			return PostShare(null, message, photoUrl, localImageDataPath, reference, properties, callback);
		}
		
		public override bool PostShare(string[] userIds, string message, string photoUrl, string localImageDataPath, string reference, Dictionary<string,string[]> properties, OnSharePostedHandler callback)
		{
			string debug = "PostShare " + "\n";
			debug += "Message: [" + ( (string.IsNullOrEmpty(message) == false) ? message : "empty" ) + "]" + "\n";
			debug += "photoUrl: [" + ( (string.IsNullOrEmpty(photoUrl) == false)? photoUrl : "empty" ) + "]" + "\n";
			debug += "localImageDataPath: [" + ( (string.IsNullOrEmpty(localImageDataPath) == false) ? localImageDataPath : "empty" ) + "]" + "\n";
			
			string JSONRecipients = string.Empty;
			if( userIds != null && userIds.Length > 0 )
			{
				JSONRecipients = GetRecipients_AsJSON(userIds);
			}
			
			debug += "userIds: [" + ( (string.IsNullOrEmpty(JSONRecipients) == false) ? JSONRecipients : "empty" ) + "]" + "\n";
			
			Logging.Log(debug);
			
			// No local image path means a link share that uses photoUrl; with an image path, the
			// image dialog gets an empty string in place of the link.
			bool isTextPost = string.IsNullOrEmpty(localImageDataPath);
			if( isTextPost )
			{				
				PlayGamesPlatform.Instance.SpawnShareDialog_Link(message, photoUrl, JSONRecipients, GetSelf_AsJSON());
			}
			else
			{
				PlayGamesPlatform.Instance.SpawnShareDialog_Image(message, string.Empty, localImageDataPath, JSONRecipients, GetSelf_AsJSON());
			}

			// The callback and return value report true once the dialog has been spawned; what the
			// user does in the dialog is not reflected here.
			if( callback != null ) { callback(true); }
			return true;
		}
		
		/// <summary>
		/// Ids missing from m_profileInfo are skipped and do not count toward the cap; with a cap
		/// of 2 and ids [a, x, b, c] where x is unknown, the result holds a and b and the loop
		/// stops at c. An empty result is still serialised, unlike the parameterless overload.
		/// </summary>
		public string GetRecipients_AsJSON(string[] onlyTheseUserIDs)
		{
			int recipientCount = 0;
			List<Recipient> contactsAsArray = new List<Recipient>();
			
			UserInfo userInfo = null;
			foreach( string userIDWeWantToShareTo in onlyTheseUserIDs )
			{
				if( recipientCount < SingletonManager.Get<SettingData>().GooglePlus_SharePostRecipientCount )
				{				
					if( m_profileInfo.ContainsKey(userIDWeWantToShareTo) )
					{
						userInfo = m_profileInfo[userIDWeWantToShareTo];
						
						Recipient item = new Recipient() { m_GooglePlusID = userInfo.Id, m_DisplayName = userInfo.Name, };
						contactsAsArray.Add(item);
						
						recipientCount++;					
					}
				}
				else
				{
					break;
				}
			}
			
			return JSONSerialiserAlternative.AsString(contactsAsArray);
		}	
		
		
		/// <summary>
		/// Wraps the player alone in a one-item list so it has the same JSON shape as the recipient
		/// lists passed to the share dialogs.
		/// </summary>
		public string GetSelf_AsJSON()
		{
			List<Recipient> contactsAsArray = new List<Recipient>();			
			contactsAsArray.Add( new Recipient() { m_GooglePlusID = UserId, m_DisplayName = Username, } );
			
			return JSONSerialiserAlternative.AsString(contactsAsArray);
		}
		
		/// <summary>
		/// Takes up to the configured recipient count from every cached profile except the local
		/// user, in dictionary order, and returns an empty string instead of an empty list when
		/// nothing qualifies.
		/// </summary>
		public string GetRecipients_AsJSON()
		{			
			int recipientCount = 0;
			List<Recipient> contactsAsArray = new List<Recipient>();
			
			foreach(KeyValuePair<string, UserInfo> pair in m_profileInfo )
			{
				UserInfo userInfo = pair.Value;
				if( userInfo.Id != PlayGamesPlatform.Instance.localUser.id )
				{
					if( recipientCount < SingletonManager.Get<SettingData>().GooglePlus_SharePostRecipientCount )
					{
						Recipient item = new Recipient() { m_GooglePlusID = userInfo.Id, m_DisplayName = userInfo.Name, };
						contactsAsArray.Add(item);
						
						recipientCount++;
					}
					else
					{
						break;
					}
				}
			}
			
			if(contactsAsArray.Count > 0)
			{
				return JSONSerialiserAlternative.AsString(contactsAsArray);			
			}
			else { return string.Empty; }
		}		
		
		// TITLE SCREEN
		// Refresh all info.
		private IEnumerator GetProfilePicCoroutine(object requestProfilePicParamsObject)
		{
			// The object parameter is needed because this coroutine is started by name; callers
			// must pass a RequestProfilePicParams or the cast throws.
			RequestProfilePicParams requestProfilePicParams = (RequestProfilePicParams)requestProfilePicParamsObject;
			
			if(string.IsNullOrEmpty(requestProfilePicParams.UserId))
			{
				GooglePlusLog("GetProfilePicCoroutine", "No userId");
				yield break;
			}
			
			GooglePlusLog("GetProfilePicCoroutine", "Getting userInfo");
			
			UserInfo userInfo = null;
			if( m_profileInfo.ContainsKey(requestProfilePicParams.UserId) )
			{
				GooglePlusLog("GetProfilePicCoroutine", "Already know about this user, updating.");
				userInfo = m_profileInfo[requestProfilePicParams.UserId];
			}
			else
			{
				// We haven't signed in yet, so don't know the name...
				bool isPlayer = (string.Compare(requestProfilePicParams.UserId, m_userId) == 0);
				
				// A user unknown so far gets an entry with no name, so the later picture download
				// has a dictionary entry to store the texture in.
				userInfo = new UserInfo() { Id = requestProfilePicParams.UserId, IsPlayer = isPlayer, SocialProviderType = SocialProviderType.GooglePlay };
				GooglePlusLog("GetProfilePicCoroutine", "Creating new user.");
				m_profileInfo.Add(requestProfilePicParams.UserId, userInfo);
			}
			
			GooglePlusLog("GetProfilePicCoroutine", "Getting ProfilePic for User:" + requestProfilePicParams.UserId + "("+userInfo.Name+")" + userInfo.Id + "(" + userInfo.Name + ")");
		
			// Get the users own profile pic
			if( requestProfilePicParams.UserId == PlayGamesPlatform.Instance.localUser.id )
			{
				yield return StartCoroutine(GetContactProfilePicFromAPI(GoogleAPI.plus_v1_people_me, requestProfilePicParams.UserId));
			}
			else
			{ // Friends
				yield return StartCoroutine(GetContactProfilePicViaCachedURL(requestProfilePicParams.UserId));
			}
			
			// Both the callback and the update event report success even when no picture was
			// downloaded, because the download coroutines do not return a result.
			if( requestProfilePicParams.Callback != null ) { requestProfilePicParams.Callback(userInfo, true); }
			FireOnUserInfoUpdated(userInfo, true);
		}

		// TITLE SCREEN
		private IEnumerator GetFriendsCoroutine()
		{
			if(string.IsNullOrEmpty(m_userId))
			{
				GooglePlusLog("GetFriendsCoroutine", "No userId");
				yield break;
			}
			
			if(!m_profileInfo.ContainsKey(m_userId))
			{
				GooglePlusLog("GetFriendsCoroutine", "No userInfo for "+m_userId);
				yield break;
			}
			
			// Paging options
			GoogleAPI googleAPI = GoogleAPI.plus_v1_people_me_people_visible;
			bool profilesWereUpdated = false;
			
			// Resets paging so each run starts at the first page instead of continuing from a
			// previous run's token.
			m_CurrentPagingToken = string.Empty;
			int pageCount = 0;
			while(true)
			{
				string getRequest = GenerateFriendsListRequestViaAPI(googleAPI, true);
				
				string resultText = String.Empty;
				using(WWW googleAPIrequest = new WWW(getRequest))
				{
					yield return googleAPIrequest;
					
					if (googleAPIrequest.error != null)
					{
						GooglePlusLog("GetFriendsCoroutine", "Request encountered an error... [" + googleAPIrequest.error.ToString()+"]");
						// Leaves the whole coroutine, so FireOnProfilesUpdated is not raised even
						// when earlier pages were decoded.
						googleAPIrequest.Dispose();
						yield break;
					}
					
					GooglePlusLog("GetFriendsCoroutine", "Received: " + googleAPIrequest.text);
					
					resultText = googleAPIrequest.text;
				}
				
				GooglePlusLog("GetFriendsCoroutine", ((resultText != string.Empty) ? "Decoding" : "Failed to receive a valid response") );
				
				// Any non-empty response counts as an update, even if decoding then finds no
				// usable items.
				if(resultText != string.Empty)
				{
					DecodeFriendsMetaFromResultViaAPI(resultText, googleAPI);
					profilesWereUpdated = true;
				}
				
				pageCount++;
				if(m_CurrentPagingToken == null || m_CurrentPagingToken == string.Empty) { break; }
				// The check runs after the increment, so a limit of 3 allows up to 4 pages before
				// stopping.
				if(pageCount > SingletonManager.Get<SettingData>().GooglePlus_PageLimit) { break; }
			}
			
			
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append("Cached Google+ image URLs follow:\n");
			foreach(KeyValuePair<string, string> pair in m_CachedContactProfilePicURLs)
			{
				builder.Append(pair.Value + "\n");
			}
			GooglePlusLog("GetFriendsCoroutine", builder.ToString());
			
			// Listeners are told once after all pages, not once per page.
			if(profilesWereUpdated)
			{
				FireOnProfilesUpdated();				
			}			
		}
		
		// Download profile picture for a given user - id required.
		public override bool GetProfilePicFor(string userId, PictureDownloadedDelegate callback)
		{
			// Only ids already in m_profileInfo are accepted, so a friend must have come in
			// through a decoded friends page (or be the player) before a picture can be requested.
			if( string.IsNullOrEmpty( userId ) ) { GooglePlusLog("GetProfilePicFor", "userId is NULL"); return false; }
			if( m_profileInfo.ContainsKey(userId) == false ) { GooglePlusLog("GetProfilePicFor", "unknown id: [" + userId + "]"); return false; }
			
			RequestProfilePicParams requestProfilePicParams = new RequestProfilePicParams() { Callback = callback, UserId = userId};
			StartCoroutine("GetProfilePicCoroutine", requestProfilePicParams);
			return true;
		}
		
		// Requests
		private string GenerateProfilePicRequestViaAPI(GoogleAPI googleAPI, string userId)
		{
			// The three people-API cases all build the same people/me URL and ignore userId; only
			// the web-album and m8 cases use it. Any other API value yields an empty string.
			string picasaProfilePicURL = string.Empty;
			
			switch (googleAPI)
			{
			case GoogleAPI.webpicasa:
				picasaProfilePicURL = "http://picasaweb.google.com/data/entry/api/user/";
				picasaProfilePicURL += userId;
				picasaProfilePicURL += "?alt=json";
				break;
				
			case GoogleAPI.plus_v1_people_me:
			case GoogleAPI.plus_v1_people_me_people_connected:
			case GoogleAPI.plus_v1_people_me_people_visible:
				picasaProfilePicURL += "https://www.googleapis.com/plus/v1/people/me";
				picasaProfilePicURL += "?access_token=" + m_AccessCodeForPlusLogin;
				break;
				
			case GoogleAPI.m8_feeds_photos:
				picasaProfilePicURL +=  "https://www.google.com/m8/feeds/photos/media/default/";
				picasaProfilePicURL += userId;
				picasaProfilePicURL += "&alt=json";
				break;
			}
			
			return picasaProfilePicURL;
		}

		/// <summary>
		/// Returns an empty string whenever no URL is found; the m8 case only logs and always
		/// returns empty.
		/// </summary>
		private string DecodeProfilePicURLFromResultViaAPI(string requestResultAsText, GoogleAPI googleAPI)
		{
			string profilePicURL = string.Empty;
			
			switch (googleAPI)
			{
			case GoogleAPI.webpicasa:

				// Strips every '$' from the text, values included, before parsing into the mapping
				// classes, whose members are plain names such as t.
				requestResultAsText = requestResultAsText.Replace("$", string.Empty);			

				// This copy gets line breaks around braces only for the log; parsing uses
				// requestResultAsText.
				string result = requestResultAsText; // For debug...
				result = result.Replace("{", "\n{");
				result = result.Replace("}", "}\n");
				GooglePlusLog("DecodeProfilePicURLFromResultViaAPI", "DECODE["+result+"]");

				Belviro.Social.GooglePlay.UsingWebPicasaService.RootObject picBasedResult = JSONSerialiserAlternative.Parse<Belviro.Social.GooglePlay.UsingWebPicasaService.RootObject>(requestResultAsText);
				if (picBasedResult == null) { GooglePlusLog("DecodeProfilePicURLFromResultViaAPI", "decodedResult NULL"); return string.Empty; }
			
				if(picBasedResult.entry == null)
				{
					GooglePlusLog("DecodeProfilePicURLFromResultViaAPI", "decodedResult.entry NULL");
					return string.Empty;
				}
		
				// Break out useful data...
				picBasedResult.entry.LogImportantFieldsToConsole();
				// The thumbnail's t value becomes the picture URL handed to
				// DownloadProfileImageViaURL.
				profilePicURL = picBasedResult.entry.gphotothumbnail.t;
				break;
				
			case GoogleAPI.plus_v1_people_me:

				Belviro.Social.GooglePlay.GooglePlusPeopleMe.RootObject googlePlusResult = JSONSerialiserAlternative.Parse<Belviro.Social.GooglePlay.GooglePlusPeopleMe.RootObject>(requestResultAsText);

				profilePicURL = googlePlusResult.image.url;
				break;
				
			case GoogleAPI.m8_feeds_photos:

				GooglePlusLog("DecodeProfilePicURLFromResultViaAPI", "DECODE["+requestResultAsText+"]");
				requestResultAsText = requestResultAsText.Replace("$", string.Empty);
				
				string debug_json = requestResultAsText; // For debug...
				debug_json = debug_json.Replace("{", "\n{");
				debug_json = debug_json.Replace("}", "}\n");
				GooglePlusLog("DecodeProfilePicURLFromResultViaAPI", "DECODE["+debug_json+"]");
				break;
			}
			
			return profilePicURL;
		}	
		
		/// <summary>
		/// Only the visible-people endpoint gets the field filter, page size, page token and sort
		/// order; the web-album case returns an empty string.
		/// </summary>
		private string GenerateFriendsListRequestViaAPI(GoogleAPI googleAPI, bool paged)
		{
			GooglePlusLog("GenerateFriendsListRequestViaAPI", "USING API: " + googleAPI.ToString());
			
			string request = string.Empty;
			switch (googleAPI)
			{
			case GoogleAPI.webpicasa: // This endpoint is not supported by this API
				break;
				
			case GoogleAPI.plus_v1_people_me:
				request += "https://www.googleapis.com/plus/v1/people/me";
				request += "?access_token=" + m_AccessCodeForPlusLogin;
				break;
				
			case GoogleAPI.plus_v1_people_me_people_connected:
				request += "https://www.googleapis.com/plus/v1/people/me/people/connected";
				request += "?access_token=" + m_AccessCodeForPlusLogin;
				break;
				
			case GoogleAPI.plus_v1_people_me_people_visible:
				request += "https://www.googleapis.com/plus/v1/people/me/people/visible";
				request += "?access_token=" + m_AccessCodeForPlusLogin;
				
				// Optional requests
				request += "&fields=nextPageToken,totalItems,items(id,displayName,url,image)";
				if(paged)
				{
					// With a page size of 50 and a stored token T, this adds
					// "&maxResults=50&pageToken=T"; the first page has no token, so no pageToken
					// is added.
					request += "&maxResults=" + SingletonManager.Get<SettingData>().GooglePlus_PagingSize;
					if( m_CurrentPagingToken != string.Empty ) { request += "&pageToken=" + m_CurrentPagingToken; }
				}
				
				// The sort order is added only when the setting holds a non-empty value.
				if(SingletonManager.Get<SettingData>().GooglePlus_SortingAlgorithm != string.Empty)
				{
					request += "&orderBy=" + SingletonManager.Get<SettingData>().GooglePlus_SortingAlgorithm;
				}	
				break;
				
			case GoogleAPI.m8_feeds_photos:
				request += "https://www.google.com/m8/feeds/contacts/me/full";
				request += "&alt=json";
				break;
			}
			
			// The access code is replaced with *** in the log so the credential is not written
			// out.
			GooglePlusLog("GenerateFriendsListRequestViaAPI", "REQUEST: " + (string.IsNullOrEmpty(m_AccessCodeForPlusLogin) ? request : request.Replace(m_AccessCodeForPlusLogin, "***")));
			
			return request;
		}

		// This decodes everything - and will work regardless of provider.
		// But, it is far from ideal, and, as we know more about
		// our json strings and their contents it could be rewritten
		// in a more efficient manner.	
		private void DecodeFriendsMetaFromResultViaAPI(string requestResultsAsText, GoogleAPI googleAPI)
		{
			// Only the connected and visible list responses are parsed; every other API value
			// leaves the caches and the page token unchanged.
			GooglePlusLog("DecodeFriendsMetaFromResultViaAPI", "USING API: " + googleAPI.ToString());
			
			switch (googleAPI)
			{
			case GoogleAPI.s2_photos_profile_me:
				{
					// nothing to do
				}break;
				
				
			case GoogleAPI.m8_feeds_photos:
				{// Unable to decode this as it contains characterstrings that crash it.
				}
				break;
				
			case GoogleAPI.plus_v1_people_me_people_connected:
			case GoogleAPI.plus_v1_people_me_people_visible:
				{
					Belviro.Social.GooglePlay.GooglePlusGetList.RootObject decodedResult = JSONSerialiserAlternative.Parse<Belviro.Social.GooglePlay.GooglePlusGetList.RootObject>(requestResultsAsText);
					if (decodedResult == null)
					{
						GooglePlusLog("DecodeFriendsMetaFromResultViaAPI", "decodedResult is NULL");
						break;
					}
				
					// A missing response or item list exits before the page token is touched, so
					// the token keeps whatever value it had.
					if (decodedResult.items == null)
					{
						GooglePlusLog("DecodeFriendsMetaFromResultViaAPI", "decodedResult.items is NULL");
						break;
					}
					
					// A null nextPageToken becomes an empty string, which is what stops the paging
					// loop in GetFriendsCoroutine.
					if (decodedResult.nextPageToken != null)
					{
						m_CurrentPagingToken = decodedResult.nextPageToken;
					}
					else
					{
						m_CurrentPagingToken = string.Empty;
					}
					
					GooglePlusLog("DecodeFriendsMetaFromResultViaAPI", "Found " + decodedResult.items.Count + " friends...");

					foreach (Belviro.Social.GooglePlay.GooglePlusGetList.Person item in decodedResult.items)
					{
						GooglePlusLog("DecodeFriendsMetaFromResultViaAPI", "Friend.id: " + item.id);
						GooglePlusLog("DecodeFriendsMetaFromResultViaAPI", "Friend.displayName: " + item.displayName);
						GooglePlusLog("DecodeFriendsMetaFromResultViaAPI", "Friend.image.url: " + item.image.url);
						
						if (m_profileInfo.ContainsKey(item.id) == false)
						{
							UserInfo userInfo = new UserInfo() 
							{ 
								Id = item.id, 
								Name = item.displayName,
								SocialProviderType = SocialProviderType.GooglePlay,
							};
						
							m_profileInfo.Add(item.id, userInfo);
						}
						else
						{
							// Existing entries are updated in place, and anyone listed as a friend
							// is marked as not the player.
							UserInfo userInfo = m_profileInfo[item.id];
							userInfo.Id = item.id;
							userInfo.Name = item.displayName;
							userInfo.IsPlayer = false;
						}
						
						// Overwrites any earlier URL, so the most recent listing wins for each
						// friend.
						if (m_CachedContactProfilePicURLs.ContainsKey(item.id))
						{
							m_CachedContactProfilePicURLs[item.id] = item.image.url;
						}
						else
						{
							m_CachedContactProfilePicURLs.Add(item.id, item.image.url);
						}
					}
					
				}break;
				
			default:
				break;
			
			};
		}
		
		/// <summary>
		/// Fetches and parses a profile response to get a picture URL, then downloads that picture
		/// for userId.
		/// </summary>
		private IEnumerator GetContactProfilePicFromAPI(GoogleAPI googleAPI, string userId)
		{
			string requestBody = GenerateProfilePicRequestViaAPI(googleAPI, userId);
			
			string requestResult = String.Empty;
			using(WWW request = new WWW(requestBody))
			{
				yield return request;
				
				if (request.error != null)
				{
					GooglePlusLog("GetContactProfilePicFromAPI", " Request encountered an error... [" + request.error.ToString() + "]");
					request.Dispose();
					yield break;
				}
				
				GooglePlusLog("GetContactProfilePicFromAPI", "Received: " + request.text);
				
				requestResult = request.text;
			}
			
			string profilePicUrl = DecodeProfilePicURLFromResultViaAPI(requestResult, googleAPI);
			
			GooglePlusLog("GetContactProfilePicFromAPI", ((profilePicUrl != null) ? "Starting download..." : "No profile pic to download"));
			
			// The decoder returns an empty string rather than null when nothing is found;
			// DownloadProfileImageViaURL ignores empty URLs, so that case ends without a request.
			if (profilePicUrl != null)
			{
				yield return StartCoroutine(DownloadProfileImageViaURL(profilePicUrl, userId));
			}
		}
		
		/// <summary>
		/// Uses the URL cached by the friends list; without one, the web-album lookup runs only
		/// when the fallback setting allows it.
		/// </summary>
		private IEnumerator GetContactProfilePicViaCachedURL(string userId)
		{
			GooglePlusLog("GetContactProfilePic", "Getting:"+userId);
			
			if(m_CachedContactProfilePicURLs.ContainsKey(userId))
			{
				string url = m_CachedContactProfilePicURLs[userId];
				
				GooglePlusLog("GetContactProfilePic", "Have URL!:"+url);
				yield return StartCoroutine(DownloadProfileImageViaURL(url, userId));
			}
			else
			{
				GooglePlusLog("GetContactProfilePic", "No URL!:");
				
				// argh! Google?!
				if(SingletonManager.Get<SettingData>().GooglePlus_PermitWebPicasaFallback)
				{
					yield return StartCoroutine(GetContactProfilePicFromAPI(GoogleAPI.webpicasa, userId));
				}
			}
		}

		/// <summary>
		/// Stores the texture on the user's existing m_profileInfo entry; the indexer requires that
		/// entry to exist, which GetProfilePicCoroutine makes sure of before calling here.
		/// </summary>
		private IEnumerator DownloadProfileImageViaURL(string profilePicUrl, string userId)
		{
			GooglePlusLog("DownloadProfileImageViaURL", "User:" + userId);

			if (!string.IsNullOrEmpty(profilePicUrl))
			{
				using(WWW www = new WWW(profilePicUrl))
				{
					yield return www;
					
					// Check for an error
					if (!string.IsNullOrEmpty(www.error))
					{
						GooglePlusLog("DownloadProfileImageViaURL", "Failed to download user pic: [" + www.error + "]");
						
					}
					else // no error
					{
						GooglePlusLog("DownloadProfileImageViaURL", "Successful download of texture");
						
						Texture2D tex = www.texture;
						GooglePlusLog("DownloadProfileImageViaURL", ((tex == null) ? "Texture downloaded is NULL" : "Allocating texture data") );
						
						// Failsafe
						if(tex == null)
						{
							// When the response decodes to no texture, the web-album lookup can
							// run, which ends in another call to this coroutine with the URL taken
							// from that response.
							if(SingletonManager.Get<SettingData>().GooglePlus_PermitWebPicasaFallback)
							{
								yield return StartCoroutine(GetContactProfilePicFromAPI(GoogleAPI.webpicasa, userId));
							}
						}
						else
						{
							UserInfo uInfo = m_profileInfo[userId];
							uInfo.ProfilePic = tex;
						}
					}
				}
			}
		}

		// TITLE SCREEN
		public override void ShowAchievementsUI()
		{
			// Both UI calls are skipped with a log message unless IsLoggedIn is true.
			if( !IsLoggedIn)
			{
				GooglePlusLog ("ShowAchievementsUI", "User needs to be authenticated first");
				return;
			}

			PlayGamesPlatform.Instance.ShowAchievementsUI();
		}
		
		public override void ShowLeaderboardUI()
		{
			if( !IsLoggedIn)
			{
				GooglePlusLog ("ShowLeaderboardUI", "User needs to be authenticated first");
				return;
			}

			PlayGamesPlatform.Instance.ShowLeaderboardUI();
		}
		#endregion
		
		/// <summary>
		/// One share target; lists of these are serialised by JSONSerialiserAlternative.AsString
		/// for the share dialogs.
		/// </summary>
		public class Recipient
		{
			public string m_GooglePlusID;
			public string m_DisplayName;
		}
		
	// EOC //	
	}
	
	
	namespace UsingWebPicasaService
	{	
		
		// This maps the result from http://picasaweb.google.com/data/entry/api/user/{USERID}?alt=json
		
		public class Id
		{
			/// <summary>
			/// Like the other single-member classes here, t receives the text value of its JSON
			/// element once '$' has been stripped from the response.
			/// </summary>
			public string t{ get; set; }
		}
		
		public class Published
		{
			public string t{ get; set; }
		}
		
		public class Updated
		{
			public string t{ get; set; }
		}
		
		public class Category
		{
			public string scheme{ get; set; }
			public string term{ get; set; }
		}
		
		public class Title
		{
			public string t{ get; set; }
			public string type{ get; set; }
		}
		
		public class Summary
		{
			public string t{ get; set; }
			public string type{ get; set; }
		}
		
		public class Link
		{
			public string rel{ get; set; }
			public string type{ get; set; }
			public string href{ get; set; }
		}
		
		public class Name
		{
			public string t{ get; set; }
		}
		
		public class Uri
		{
			public string t{ get; set; }
		}
		
		public class Author
		{
			public Name name{ get; set; }
			public Uri uri{ get; set; }
		}
		
		public class Gphotouser
		{
			public string t{ get; set; }
		}
		
		public class Gphotonickname
		{
			public string t{ get; set; }
		}
		
		public class Gphotothumbnail
		{
			public string t{ get; set; }
		}
		
		public class Gphotoorganization
		{
			public string name{ get; set; }
		}
		
		/// <summary>
		/// DecodeProfilePicURLFromResultViaAPI returns empty when this object or its entry is null,
		/// and otherwise reads entry.gphotothumbnail.t.
		/// </summary>
		public class RootObject
		{
			public string version{ get; set; }
			public string encoding{ get; set; }
			public Entry entry{ get; set; }
		}
		
	} // EOC
} // EON
