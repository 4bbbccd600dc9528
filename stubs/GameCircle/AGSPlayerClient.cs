// Stand-in for the Amazon GameCircle plugin (AGSPlayerClient, AGSPlayer and the player responses):
// nobody is signed in, so a request for the local player is answered on a later frame with an error
// response and no player.
using System;

public static class AGSPlayerClient
{
	private const string NotSignedIn = "GameCircle is not available: no player is signed in";

	// Sign-in state never changes and no friend list is ever asked for here.
#pragma warning disable 0067
	public static event Action<bool> OnSignedInStateChangedEvent;

	public static event Action<AGSRequestFriendIdsResponse> RequestFriendIdsCompleted;

	public static event Action<AGSRequestBatchFriendsResponse> RequestBatchFriendsCompleted;
#pragma warning restore 0067

	public static event Action<AGSRequestPlayerResponse> RequestLocalPlayerCompleted;

	public static void RequestLocalPlayer(int userData)
	{
		AGSRequestPlayerResponse response = new AGSRequestPlayerResponse(NotSignedIn, null, userData);
		UnityEngine.Engine.Later(() =>
		{
			Action<AGSRequestPlayerResponse> handler = RequestLocalPlayerCompleted;
			if (handler != null)
			{
				handler(response);
			}
		});
	}
}

public class AGSPlayer
{
	public string alias;
	public string playerId;
	public string avatarUrl;
}

public class AGSRequestPlayerResponse
{
	public string error;
	public AGSPlayer player;

	public AGSRequestPlayerResponse(string error, AGSPlayer player, int userData)
	{
		this.error = error;
		this.player = player;
	}

	public bool IsError()
	{
		return !string.IsNullOrEmpty(error);
	}
}

public class AGSRequestFriendIdsResponse
{
}

public class AGSRequestBatchFriendsResponse
{
}
