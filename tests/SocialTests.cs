/*
 * Each test starts from a fresh world and either boots the whole program or adds the social
 * managers by hand, then checks sign-in state, login and invite callbacks, the social data store,
 * and how a challenge response is shown. Results from the social helpers arrive through callbacks.
 * A callback that answers at once is checked straight after the call. Callbacks that arrive later
 * are awaited with Engine.RunUntil or StudioServerRun.Until, which return false on timeout and so
 * fail the test. The saved login flags live in PlayerPrefs, so tests read or delete those keys to
 * see what a run wrote.
 */
using System;
using System.Collections.Generic;
using Belviro;
using Belviro.Core;
using Belviro.Social;
using Belviro.Social.Common;
using Belviro.Social.Data;
using Belviro.Social.Facebook;
using Belviro.Social.GooglePlay;
using Belviro.Social.Twitter;
using HSecrets;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Social sign-in, requests and sharing as the booted game joins them. The SDK stand-ins answer as
// a signed-out user; the studio's server is the stand-in (StudioServerRun) or none.
public class SocialTests
{
	// Boots the game (online when a server stand-in runs) and waits for the social manager.
	private static SocialManager Boot(bool online = false)
	{
		World.Fresh();
		Program.Boot();
		SocialManager socialManager = SingletonManager.Get<SocialManager>();
		Assert.True(StudioServerRun.Until(() => socialManager.IsReady && SetupNetworking.IsNetworkReady == online));
		return socialManager;
	}

	[Fact]
	public void BootedNetworksCanConnectButNobodyIsSignedIn()
	{
		Boot();
		Assert.True(SingletonManager.Get<FacebookManager>().IsInitialised);
		Assert.True(SocialHelper.CanConnectToGooglePlus());
		Assert.True(SingletonManager.Get<RSTwitterManager>().IsInitialised);
		Assert.False(SocialHelper.IsLoggedIntoASocialNetwork());
		Assert.False(SocialHelper.IsLoggedIntoAllSocialNetworks());
		// A first run records that nobody logged in, so later runs try no silent login.
		Assert.Equal((int)EnumLoginState.DidNotLogin, PlayerPrefs.GetInt("FacebookHasAuthenticated"));
		Assert.Equal((int)EnumLoginState.DidNotLogin, PlayerPrefs.GetInt("GooglePlayHasAuthenticated"));
		Assert.Equal((int)EnumLoginState.DidNotLogin, PlayerPrefs.GetInt("TwitterHasAuthenticated"));

		// Offline, a login fails at once without reaching the network; nothing is invited.
		bool? login = null;
		// login stays null until the callback runs, and Assert.False fails on null, so this proves
		// the offline refusal answered synchronously with false.
		SocialHelper.LoginToFacebook("Test", string.Empty, result => login = result);
		Assert.False(login);
		bool? invited = null;
		SocialHelper.InviteFriendsThroughFacebook("Test", string.Empty, result => invited = result);
		Assert.False(invited);
		// Reset to null so the wait below sees the Twitter invite's own answer, not the false left
		// by the Facebook invite.
		invited = null;
		SocialHelper.InviteFriendsThroughTwitter("Test", string.Empty, result => invited = result);
		// The invite's share asks to be confirmed first.
		Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<SocialShareConfirmDialog>() != null, 30));
		Object.FindObjectOfType<SocialShareConfirmDialog>().OnOkButton();
		Assert.True(Engine.RunUntil(() => invited != null, 30));
		Assert.False(invited);
	}

	[Fact]
	public void NetworksThatCannotConnectCountAsSatisfiedAndRefuseLogins()
	{
		World.Fresh();
		// The managers are only added as components, without Program.Boot, and the test treats
		// them as networks that cannot connect.
		GameObject system = new GameObject("System");
		system.AddComponent<FacebookManager>();
		system.AddComponent<GooglePlayManager>();
		system.AddComponent<RSTwitterManager>();

		Assert.True(SocialHelper.IsLoggedIntoAllSocialNetworks());
		Assert.False(SocialHelper.IsLoggedIntoGooglePlus());
		List<bool> results = new List<bool>();
		SocialHelper.LoginToFacebook("Test", string.Empty, results.Add);
		SocialHelper.LoginToGooglePlus("Test", string.Empty, results.Add);
		SocialHelper.LoginToTwitter("Test", string.Empty, results.Add);
		// A null callback is passed to show the refusal does not need one; the list still holds
		// just three answers.
		SocialHelper.LoginToTwitter("Test", string.Empty, null);
		Assert.Equal(new[] { false, false, false }, results);
		// Facebook that cannot connect sends no invite and does not answer.
		SocialHelper.InviteFriendsThroughFacebook("Test", string.Empty, results.Add);
		Assert.Equal(3, results.Count);
	}

	// Facebook and Google+ sign-ins fail the same way through the connect popup (SocialJobTests).
	[Fact]
	public void OnlineTwitterLoginFailsThroughTheSdkAndLeavesThePlayerSignedOut()
	{
		using (new StudioServerRun())
		{
			SocialManager socialManager = Boot(true);
			List<bool> authenticated = new List<bool>();
			int profileUpdates = 0;
			socialManager.OnUserProfileUpdated += profile => profileUpdates++;
			// With the key gone, the later read with a default of -1 can only see DidNotLogin if
			// this failed login wrote it again.
			PlayerPrefs.DeleteKey("TwitterHasAuthenticated");
			RSTwitterManager twitter = SingletonManager.Get<RSTwitterManager>();
			// Subscribed before the login, so the single false from the SDK's authentication is
			// recorded.
			twitter.OnAuthenticateComplete += authenticated.Add;

			bool? login = null;
			SocialHelper.LoginToTwitter("Test", string.Empty, result => login = result);
			Assert.True(StudioServerRun.Until(() => login != null));

			Assert.False(login);
			Assert.Equal(new[] { false }, authenticated);
			Assert.Equal((int)EnumLoginState.DidNotLogin, PlayerPrefs.GetInt("TwitterHasAuthenticated", -1));
			Assert.False(twitter.IsLoggedIn);
			Assert.False(SocialHelper.IsLoggedIntoASocialNetwork());
			Assert.Equal(string.Empty, socialManager.PlayerName);
			Assert.Equal(0, profileUpdates);
		}
	}

	[Fact]
	public void SocialDataStoreKeepsTheStoredFieldsAndSeedsNewLinkFlagsOnUpgrade()
	{
		World.Fresh();
		SocialDataStore store = new SocialDataStore(null);
		store.Load();
		Assert.True(store.Data.PlayerProfile.IsPlayer && store.Data.PlayerProfile.IsPlayingOurGame);
		store.Data.HasLinkedGooglePlay = true;
		store.Data.HasLinkedTwitter = true;
		store.Data.PlayerProfile.FacebookId = "fb1";
		// FacebookName, the NPC flag and the user infos set here come back empty or false after
		// the reload, so the store does not keep them, while FacebookId does.
		store.Data.PlayerProfile.FacebookName = "Runtime only";
		UserProfile friend = new UserProfile("Ann", false) { IsNPC = true };
		friend.LocationStates.Add(new LocationState { LocationName = "Paris", HighScore = 0 });
		store.Data.Friends.Add(friend);
		store.Data.UserInfos.Add(new UserInfo { Id = "x" });
		store.Save();

		SocialDataStore reloaded = new SocialDataStore(null);
		reloaded.Load();
		Assert.Equal("fb1", reloaded.Data.PlayerProfile.FacebookId);
		Assert.Equal(string.Empty, reloaded.Data.PlayerProfile.FacebookName);
		Assert.Empty(reloaded.Data.UserInfos);
		UserProfile ann = Assert.Single(reloaded.Data.Friends);
		Assert.False(ann.IsPlayer || ann.IsNPC);
		Assert.Equal(0, Assert.Single(ann.LocationStates).HighScore);
		// HasLinkedGooglePlay was saved as true, yet the current-link flag stays false on a load
		// at the same version.
		Assert.False(reloaded.Data.CurrentlyLinkedGooglePlay);

		// Data of version 16 had no current-link flags for Google Play and Twitter: 17 seeds them.
		PlayerPrefs.SetInt("RSSocialData_Version", 16);
		// Lowering the stored version over the same data makes this load run the updater to 17. It
		// sets the Google Play and Twitter current-link flags, whose HasLinked flags were saved
		// true, but not Facebook's, which was never set. It then stores 17 as the version.
		SocialDataStore upgraded = new SocialDataStore(null);
		upgraded.Load();
		Assert.True(upgraded.Data.CurrentlyLinkedGooglePlay && upgraded.Data.CurrentlyLinkedTwitter);
		Assert.False(upgraded.Data.CurrentlyLinkedFacebook);
		Assert.Equal(17, PlayerPrefs.GetInt("RSSocialData_Version"));
	}

	[Theory]
	[InlineData(-1, "Your friend declined your challenge.")]
	[InlineData(1200, "Your friend has answered your challenge.")]
	public void ChallengeResponseEntryReadsMinusOneAsDeclined(int b, string message)
	{
		Boot();
		SocialRequestEntry entry = null;
		// The entry is created inside BuildScene, and its message label, which the assertion below
		// finds, belongs to that scene.
		Engine.BuildScene(() => entry = new GameObject("Entry").AddComponent<SocialRequestEntry>());
		SocialRequest request = new SocialRequest
		{
			From = new UserProfile("Ann", false),
			SocialRequestType = SocialRequestType.FriendChallengeResponse,
			ChallengeRequestData = new ChallengeRequestData { A = 900, B = b },
		};
		// The first argument is null here, and initialisation still completes from the request
		// alone.
		entry.Initialise(null, request);

		Assert.True(entry.IsInitialised);
		// The scene's placeholder label is named after the entry's field.
		Assert.Contains(Object.FindObjectsOfType<UILabel>(), label => label.name == "m_messageLabel" && label.text == message);
	}
}
