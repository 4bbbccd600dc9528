using System;
using System.Collections.Generic;
using Belviro.Social.Common;

namespace Belviro.Social.Data
{
	/// <summary>
	/// Request body for the server: the player profile plus the raw friend info gathered from the
	/// networks.
	/// </summary>
	[Serializable]
	public class ServerSocialDataRequest
	{
		public ServerUserProfile PlayerProfile;
		public List<ServerUserInfo> FriendUserInfos = new List<ServerUserInfo>();
	}

	[Serializable]
	public class ServerSocialDataResponse
	{
		public ServerUserProfile PlayerProfile;
		public List<ServerUserProfile> Friends = new List<ServerUserProfile>();
	}

	[Serializable]
	public class ServerUserInfo
	{
		public string Id; //!< social network ID
		public string Name; //!< name of the person
		public string Gender; //!< gender of the person
		public bool IsPlayer; //!< whether this info is for the game player for the given social network
		public SocialProviderType SocialProviderType;
	}

	[Serializable]
	public class ServerUserProfile
	{
		public string Name;

		/// <summary>
		/// Guid.Empty stands for a user id that has not been assigned yet.
		/// </summary>
		public Guid UserId = Guid.Empty;
		public string FacebookId;
		public bool IsPlayer;
		public List<ServerLocationState> LocationStates = new List<ServerLocationState>();

		public string Locale;
		public string Language;
		public string Gender;
		
		// multi platform support
		public string GooglePlusId;
		public string TwitterId;
		public string GameCenterId;
		public string GameCircleId;
		
		public string LastUnlockedLocation;
	}

	/// <summary>
	/// Has no Serializable attribute, unlike the classes above.
	/// </summary>
	public class ServerLocationState
	{
		public string LocationName;
		public int HighScore;
		public DateTime LastUpdated;
	}
}
