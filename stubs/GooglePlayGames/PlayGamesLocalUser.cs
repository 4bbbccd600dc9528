// Stand-in for the Google Play Games plugin (GooglePlayGames.PlayGamesLocalUser): the local player of
// PlayGamesPlatform, always signed out. Sign-in and friend loading fail on a later frame.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	public class PlayGamesLocalUser : ILocalUser
	{
		private static readonly IUserProfile[] NoFriends = new IUserProfile[0];

		public string userName
		{
			get { return string.Empty; }
		}

		public string id
		{
			get { return string.Empty; }
		}

		public bool isFriend
		{
			get { return false; }
		}

		public UserState state
		{
			get { return UserState.Offline; }
		}

		public Texture2D image
		{
			get { return null; }
		}

		public IUserProfile[] friends
		{
			get { return NoFriends; }
		}

		public bool authenticated
		{
			get { return false; }
		}

		public bool underage
		{
			get { return false; }
		}

		public void Authenticate(Action<bool> callback)
		{
			AnswerFalse(callback);
		}

		public void LoadFriends(Action<bool> callback)
		{
			AnswerFalse(callback);
		}

		private static void AnswerFalse(Action<bool> callback)
		{
			if (callback != null)
			{
				Engine.Later(() => callback(false));
			}
		}
	}
}
