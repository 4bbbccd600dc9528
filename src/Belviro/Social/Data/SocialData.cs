/*
 * Holds the client-side social state that is serialized with JsonFx: a linked flag for each social
 * network, the player's profile and a friend list. Each profile carries its ids on every network
 * and its progress for each location. Fields marked with both JsonIgnore attributes (per-platform
 * user names, the NPC flag and the UserInfos list) are not written to or read from the JSON.
 * SocialRequest and PostShareParams bundle what a social request or share post carries, including
 * the completion callback.
 */
using System;
using System.Collections.Generic;
using HSecrets;
using Belviro.Social.Common;
using JsonIgnore = JsonFx.Json.JsonIgnoreAttribute;

namespace Belviro.Social.Data
{
	// Old data format for backwards compatibility
	[Serializable]
	public class SocialDataOld1 : SocialData
	{
		public List<CharacterChallengeData> CharacterChallenges = new List<CharacterChallengeData>();
		public List<FriendChallengeData> FriendChallenges = new List<FriendChallengeData>();
	}

	[Serializable]
	public class SocialData
	{
		public bool CurrentlyLinkedFacebook;
		public bool HasLinkedFacebook;
		public bool HasLinkedGameCenter;
		public bool CurrentlyLinkedGooglePlay;
		public bool HasLinkedGooglePlay;
		public bool HasLinkedGameCircle;
		public bool CurrentlyLinkedTwitter;
		public bool HasLinkedTwitter;

		/// <summary>
		/// Defaults to a profile with an empty name that is flagged as the player, so the
		/// constructor also sets IsPlayingOurGame to true.
		/// </summary>
		public UserProfile PlayerProfile = new UserProfile(string.Empty, true);
		public List<UserProfile> Friends = new List<UserProfile>();

		/// <summary>
		/// Both the Shared.JsonFx attribute and the aliased JsonFx attribute are applied, so
		/// neither serializer writes or reads this list.
		/// </summary>
		[Shared.JsonFx.Json.JsonIgnore]
		[JsonIgnore]
		public List<UserInfo> UserInfos = new List<UserInfo>();
	}

	[Serializable]
	public class UserProfile
	{
		// Default name
		public string Name;
		public bool IsPlayer;
		public bool IsPlayingOurGame;
		[JsonIgnore, Shared.JsonFx.Json.JsonIgnore] public bool IsNPC;
		public Guid UserId = Guid.Empty;

		// Account ids
		public string FacebookId = string.Empty;
		public string GooglePlusId = string.Empty;
		public string TwitterId = string.Empty;
		public string GameCenterId = string.Empty;
		public string GameCircleId = string.Empty;

		public string LastUnlockedLocation;
		public List<LocationState> LocationStates = new List<LocationState>();

		// User names for each platform.
		[JsonIgnore, Shared.JsonFx.Json.JsonIgnore] public string FacebookName = string.Empty;
		[JsonIgnore, Shared.JsonFx.Json.JsonIgnore] public string GameCenterName = string.Empty;
		[JsonIgnore, Shared.JsonFx.Json.JsonIgnore] public string GooglePlusName = string.Empty;
		[JsonIgnore, Shared.JsonFx.Json.JsonIgnore] public string GameCircleName = string.Empty;
		[JsonIgnore, Shared.JsonFx.Json.JsonIgnore] public string TwitterName = string.Empty;

		/// <summary>
		/// Leaves Name null and both flags false, while the account ids keep their empty-string
		/// initializers.
		/// </summary>
		public UserProfile()
		{
		}

		public UserProfile(string name, bool isPlayer)
		{
			this.Name = name;
			this.IsPlayer = isPlayer;

			// Only player profiles are marked as playing here; a friend profile built with this
			// constructor starts with IsPlayingOurGame false.
			if (this.IsPlayer)
			{
				this.IsPlayingOurGame = true;
			}
		}

		/// <summary>
		/// Ids, name and flags are kept. A new list is assigned rather than clearing the old one,
		/// so any other holder of the old list keeps its entries.
		/// </summary>
		public void ClearProgress()
		{
			this.LastUnlockedLocation = string.Empty;
			this.LocationStates = new List<LocationState>();            
		}
	}

	public class LocationState
	{
		public string LocationName;
		public DateTime LastUpdated;
		/// <summary>
		/// Starts at -1 rather than 0, so a location with no recorded score can be told apart from
		/// a score of zero.
		/// </summary>
		public int HighScore = -1;
	}

	public class SocialRequest
	{
		public string UniqueId;
		public Guid ServerUniqueId;
		public UserProfile From;
		public SocialRequestType SocialRequestType;
		public string Context;
		public ChallengeRequestData ChallengeRequestData;
		public bool Accepted;
	}

	public class PostShareParams
	{
		public string[] To;
		public string Message;
		public string ScreenshotUniqueIdentifier;
		public bool AttachScreenShot;
		public ISocialShareProvider Provider;
		public SocialProviderType ProviderType;
		public string Context;
		public bool ConfirmPost;
		public bool ShouldPostImageAsUrl;
		public string ImageUrl;
		public byte[] ImageData;
		public Dictionary<string, string[]> Properties;
		public OnSocialPostShareCompletedHandler Callback;
	}
}
