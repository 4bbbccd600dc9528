/*
 * Plays whole jobs through the booted game by sending Program.Input commands (clicks on named
 * handlers or objects, key presses, frame counts) and checks the popups shown, label texts,
 * PlayerPrefs, save game values and log lines. Tests inside a using StudioServerRun block boot
 * online, with GAME_SERVER naming the server; the others boot offline. The private helpers chain:
 * BootToTitle waits for the first run's title screen, PlayToMap or PlayToMapAfterTheTutorial goes
 * on to the map, and PlayTheRound or PlayARoundToTheResults plays the train station round. Every
 * sign-in attempt in these tests ends unauthenticated, so each test checks the signed-out branch
 * of the job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using Belviro;
using Belviro.Core;
using Belviro.LocalNotifications;
using Belviro.Social;
using Belviro.Social.Common;
using Belviro.Social.Facebook;
using Belviro.Social.GooglePlay;
using Belviro.Social.Twitter;
using HSecrets;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The social jobs through the host's input from the boot, signed out everywhere: offline, or online
// with the studio's server stand-in.
public class SocialJobTests
{
	// Boots to the title screen with its services ready (online when GAME_SERVER names a server).
	private static void BootToTitle()
	{
		World.Fresh();
		Program.Boot();
		// GameRunCount reaching 1 marks the first run's boot as done and the title screen up.
		Assert.True(StudioServerRun.Until(() => PlayerPrefs.GetInt("GameRunCount") == 1));
		// The network is ready exactly when GAME_SERVER is set, so the same helper serves both
		// online and offline tests.
		Assert.Equal(Environment.GetEnvironmentVariable("GAME_SERVER") != null, SetupNetworking.IsNetworkReady);
	}

	// From the title's Play to the map resting in navigation.
	private static void PlayToMap()
	{
		Program.Input("click OnPlayClicked");
		// Waits until the map exists, rests in navigation and no scene switch is still running, so
		// the next click reaches the map.
		Assert.True(StudioServerRun.Until(() => Object.FindObjectOfType<MapMediator>() != null && Object.FindObjectOfType<MapMediator>().IsInNavigationState() && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching()));
	}

	// A map after the tutorial: the welcome back popup is closed first.
	private static void PlayToMapAfterTheTutorial()
	{
		// Marking the tutorial finished before Play sends the game to the welcome back popup
		// instead of the tutorial.
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.Finished);
		Program.Input("click OnPlayClicked");
		Assert.True(StudioServerRun.Until(() => Object.FindObjectOfType<WelcomeBackPopup>() != null && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching()));
		Program.Input("click OnCloseButtonClicked");
		Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<MapMediator>().IsInNavigationState(), 60));
	}

	private static T Shown<T>() where T : Component
	{
		// The first component of that type whose GameObject is active in the hierarchy, or null
		// when none is shown.
		return Object.FindObjectsOfType<T>().FirstOrDefault(component => component.gameObject.activeInHierarchy);
	}

	private static List<string> Labels(string name)
	{
		// Texts of every active label with that exact object name; the tests compare the whole
		// list, so a label of the same name elsewhere on screen would change the result.
		return Object.FindObjectsOfType<UILabel>().Where(label => label.name == name && label.gameObject.activeInHierarchy).Select(label => label.text).ToList();
	}

	private static GameObject Field(object owner, string name)
	{
		// The field must hold a GameObject; any other type makes the cast throw.
		return (GameObject)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
	}

	// The train station's round, once its scene is ready: its start popup's Play, then every item
	// the list shows found until the round is over.
	private static void PlayTheRound()
	{
		// Waits for the station scene, a ready round mediator and the end of the scene switch
		// before pressing the start popup's Play.
		Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "ENG_trainStation" && Object.FindObjectOfType<HOSMediator>() != null && Object.FindObjectOfType<HOSMediator>().IsReady && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching()));
		Program.Input("click OnMainButtonClicked");
		HOSMediator round = Object.FindObjectOfType<HOSMediator>();
		Assert.True(Engine.RunUntil(() => round.IsInPlayingGameState(), 300));
		// Each pass waits for the list's next active item and clicks it by name; when none appears
		// within the bound, RunUntil returns false and the loop ends with the round over.
		while (Engine.RunUntil(() => round.GetActiveItemForAutoPlayer() != null, 100))
		{
			Program.Input("click " + round.GetActiveItemForAutoPlayer().name);
		}
	}

	// From the title, past the tutorial: a round at the train station from its unlocked location
	// popup, played to its results.
	private static void PlayARoundToTheResults()
	{
		PlayToMapAfterTheTutorial();
		// Opens the station's unlocked location popup, whose main button starts the round.
		Program.Input("click ENG_trainStation");
		Program.Input("click OnMainButtonClicked");
		PlayTheRound();
		Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<HOSMediator>().IsInShowingResultsState(), 1200));
	}

	// Another device's game syncing with the server stand-in: its player, with a location score.
	// The answer's friends are the other players that the server holds.
	private static Newtonsoft.Json.Linq.JArray SyncAnotherPlayer(string name, string locationName, int highScore)
	{
		// One player profile with a single location state carrying the given high score.
		string body = "{\"RequestId\":\"other\",\"DeviceId\":\"another-device\",\"SocialData\":{\"PlayerProfile\":{\"Name\":\"" + name + "\",\"IsPlayer\":true,\"UserId\":\"" + Guid.Empty + "\",\"LocationStates\":[{\"LocationName\":\"" + locationName + "\",\"HighScore\":" + highScore + ",\"LastUpdated\":\"2026-01-01T00:00:00Z\"}]}}}";
		using (HttpClient client = new HttpClient())
		{
			// Posted directly to the server's social sync endpoint, outside the game; .Result
			// blocks until the answer arrives.
			HttpResponseMessage answer = client.PostAsync("http://" + Environment.GetEnvironmentVariable("GAME_SERVER") + "/api/v1/social/1.0.0", new StringContent(body, Encoding.UTF8, "application/json")).Result;
			Assert.True(answer.IsSuccessStatusCode);
			// Only the answer's SocialData.Friends array is returned.
			return (Newtonsoft.Json.Linq.JArray)Newtonsoft.Json.Linq.JObject.Parse(answer.Content.ReadAsStringAsync().Result)["SocialData"]["Friends"];
		}
	}

	// 1. Sign-in and connections.

	[Fact]
	public void TitleConnectButtonOpensTheConnectPopupWhoseFacebookSignInFailsAndLeavesItOpen()
	{
		// Disposing the run at the end of the block ends this test's server session.
		using (new StudioServerRun())
		{
			BootToTitle();
			Program.Input("click OnSocialConnectButtonClicked");
			Assert.NotNull(Shown<SocialConnectPopup>());

			Program.Input("click OnFacebookButtonPressed");
			// The -1 default tells an unset key apart from a finished but failed sign-in.
			Assert.True(StudioServerRun.Until(() => PlayerPrefs.GetInt("FacebookHasAuthenticated", -1) == (int)EnumLoginState.DidNotLogin));
			// Lets the popup react to the failed sign-in before it is checked.
			Program.Input("frames 5");
			Assert.False(SingletonManager.Get<FacebookManager>().IsLoggedIn);
			Assert.NotNull(Shown<SocialConnectPopup>());

			// Back closes it as its close button does.
			Program.Input("key Escape");
			Program.Input("frames 1");
			Assert.Null(Shown<SocialConnectPopup>());
			// The back press is consumed by the popup, so the quit question does not open as well.
			Assert.Null(Shown<SettingsMenuConfirmationPopup>());
		}
	}

	[Fact]
	public void SettingsSocialLoginFailsAndLogoutAsksFirstThenShowsTheLoginButton()
	{
		using (new StudioServerRun())
		{
			BootToTitle();
			PlayToMap();
			Program.Input("click OnSettingsButtonClicked");
			Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "SettingsMenuMediator" && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching()));

			// The clicked handler takes the network name as its argument.
			Program.Input("click LoginButtonPressed Facebook");
			Assert.True(StudioServerRun.Until(() => PlayerPrefs.GetInt("FacebookHasAuthenticated", -1) == (int)EnumLoginState.DidNotLogin));
			Assert.False(SingletonManager.Get<FacebookManager>().IsLoggedIn);

			Program.Input("click LogoutButtonPressed Twitter");
			// Logging out asks first, and that question is the only message label shown.
			Assert.Equal(new[] { "Are you sure you want to log out of Twitter?" }, Labels("m_messageLabel"));
			Program.Input("click OnButton01Clicked");
			Assert.Null(Shown<SettingsMenuConfirmationPopup>());
			// Gives the logout time to finish before the buttons are checked.
			Program.Input("frames 70");
			Assert.NotNull(GameObject.Find("TwitterLogin"));
			Assert.Null(GameObject.Find("TwitterLogout"));
			Assert.False(SingletonManager.Get<RSTwitterManager>().IsLoggedIn);
		}
	}

	// 2. Social requests.

	[Fact]
	public void MailboxShowsTheEmptyRequestsScreenAndClosesIt()
	{
		using (new StudioServerRun())
		{
			BootToTitle();
			PlayToMap();
			Program.Input("click ShowSocialRequestScreen");
			SocialRequestsScreen screen = Shown<SocialRequestsScreen>();
			Assert.NotNull(screen);
			// With no requests, only the empty-state root is active.
			Assert.True(Field(screen, "m_noMessagesROOT").activeSelf);
			Assert.False(Field(screen, "m_gotMessagesROOT").activeSelf);

			Program.Input("click CloseButtonClicked");
			Program.Input("frames 1");
			Assert.Null(Shown<SocialRequestsScreen>());
		}
	}

	[Fact]
	public void MenuTabFriendsButtonInvitesThroughTheRequestManagerAndFacebookRefuses()
	{
		using (new StudioServerRun())
		{
			BootToTitle();
			PlayToMapAfterTheTutorial();
			Program.Input("click OnFriendsButtonClicked");
			Assert.NotNull(Shown<SocialInviteFriendsPopup>());

			string log = World.Log(() => Program.Input("click OnFacebookButtonPressed"));
			// The invite goes through the request manager, which refuses because Facebook is
			// signed out.
			Assert.Contains("SocialRequestManager: Facebook is not logged in", log);

			Program.Input("click OnCloseButtonPressed");
			Program.Input("frames 1");
			Assert.Null(Shown<SocialInviteFriendsPopup>());
		}
	}

	[Fact]
	public void ShopAskForEnergySignedOutOffersTheConnectPopupInsteadOfAsking()
	{
		// The served game data's shop has an energy item paid by asking friends (the bundled data
		// has none).
		string[][] askItem =
		{
			new[] { "Shop", "NumberOfShopItems", "7" }, new[] { "Shop", "ShopItemTitle7", "GUI_AskFriendsEnergy_Title" },
			new[] { "Shop", "ShopItemMixedTitle7", "GUI_AskFriendsEnergy_Title" }, new[] { "Shop", "ShopItemDescription7", "GUI_AskFriendsEnergy_Body" },
			new[] { "Shop", "ShopItemNumberOfItems7", "10" }, new[] { "Shop", "ShopItemPrice7", "0" }, new[] { "Shop", "ShopItemProductId7", "energy_friends" },
			new[] { "Shop", "ShopItemIconSpriteName7", "icon_energy" }, new[] { "Shop", "ShopItemOrder7", "07" }, new[] { "Shop", "ShopItemShopSection7", "Energy" },
			new[] { "Shop", "ShopItemPaymentType7", "Social" }, new[] { "Shop", "ShopItemBanner7", "None" }, new[] { "Shop", "ShopItemPlatform7", "All" },
			new[] { "Shop", "ShopItemRewardType7", "Energy" }, new[] { "Shop", "ShopItemEnabled7", "true" },
		};
		// Each triple is a section, key and value added to the served game data, making item 7 the
		// seventh of seven shop items.
		using (new StudioServerRun(StudioServerRun.GameData(askItem)))
		{
			BootToTitle();
			PlayToMapAfterTheTutorial();
			Program.Input("click MapEnergyDisplay");
			Assert.Contains("Ask for Energy", Labels("m_titleLabel"));
			// The button's name joins the item's order "07" and icon sprite "icon_energy".
			string log = World.Log(() => Program.Input("click OnBuyItem 07_icon_energy"));
			Assert.NotNull(Shown<SocialConnectPopup>());
			// No request manager log line means no request was started.
			Assert.DoesNotContain("SocialRequestManager", log);
			Assert.Null(Shown<SocialSelectFriendsPopup>());
		}
	}

	[Fact]
	public void BorderPointAskFriendsSignedOutOffersTheConnectPopupInsteadOfSending()
	{
		using (new StudioServerRun())
		{
			BootToTitle();
			// All four locations are unlocked before the map loads, so the border point can be
			// opened from it.
			foreach (string location in new[] { "ENG_trainStation", "ENG_bankVault", "ENG_towerLondon", "ENG_border" })
			{
				LocationHelper.GetLocationStatus(location).State = SaveGame.LocationState.FullyUnlocked;
			}
			PlayToMapAfterTheTutorial();
			Program.Input("click ENG_border");
			// No friend has helped yet out of the three the border needs.
			Assert.Equal(new[] { "0/3" }, Labels("m_friendNumLabel"));
			// The second button opens the ask-friends popup.
			Program.Input("click OnPopupButton02Clicked");
			Assert.NotNull(Shown<MapBorderPointAskFriendsPopup>());

			string log = World.Log(() => Program.Input("click OnAskFriendsButtonClicked"));
			Assert.NotNull(Shown<SocialConnectPopup>());
			Assert.DoesNotContain("SocialRequestManager", log);
		}
	}

	// 3. Friend challenges.

	[Fact]
	public void ChallengeButtonShowsTheLockedPopupThenOnceAllCluesAreEarntTheConnectPopup()
	{
		using (new StudioServerRun())
		{
			BootToTitle();
			PlayToMapAfterTheTutorial();
			Program.Input("click ENG_trainStation");
			// The challenge stays locked while the location's clues are not all earned.
			Program.Input("click OnChallengeButtonClicked");
			Assert.NotNull(Shown<FriendChallengeLockedPopup>());
			Program.Input("click OnCloseButtonClicked");
			Assert.Null(Shown<FriendChallengeLockedPopup>());
			// Closing the locked popup leaves the location popup open.
			Assert.NotNull(Shown<MapUnlockedLocationPopup>());

			// Earning every clue up to the upgrade maximum unlocks the challenge.
			LocationHelper.GetLocationStatus("ENG_trainStation").CluesEarnt = SingletonManager.Get<SettingData>().MaximumUpgradeLevel;
			Program.Input("click OnChallengeButtonClicked");
			Assert.NotNull(Shown<FriendChallengeConnectPopup>());
			// Connect opens the social connect popup over the challenge one.
			Program.Input("click OnConnectButtonClicked");
			Program.Input("click OnTwitterButtonPressed");
			Assert.True(StudioServerRun.Until(() => PlayerPrefs.GetInt("TwitterHasAuthenticated", -1) == (int)EnumLoginState.DidNotLogin));
			Program.Input("frames 5");
			Assert.NotNull(Shown<SocialConnectPopup>());
			// After the failed Twitter sign-in both popups stay open.
			Assert.NotNull(Shown<FriendChallengeConnectPopup>());
		}
	}

	// From the boot to the map past the tutorial, with a save game whose character challenge time
	// has come and a location of all clues earnt.
	private static SaveGame ToTheMapWithACharacterChallengeDue()
	{
		World.Fresh();
		Program.Boot();
		Assert.True(StudioServerRun.Until(() => PlayerPrefs.GetInt("GameRunCount") == 1));
		SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
		saveGame.IsCharacterChallengeScheduled = true;
		// Two days in the past, so the challenge is due as soon as the map loads.
		saveGame.CharacterChallengeParsedTimeUTC = DateTime.UtcNow.AddDays(-2);
		// Gives the challenge a location whose clues are all earned.
		LocationHelper.GetLocationStatus("ENG_trainStation").CluesEarnt = SingletonManager.Get<SettingData>().MaximumUpgradeLevel;
		TutorialHelper.SetTutorialState(SaveGame.TutorialState.Finished);
		Program.Input("click OnPlayClicked");
		Assert.True(StudioServerRun.Until(() => Object.FindObjectOfType<WelcomeBackPopup>() != null && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching()));
		// Closing the welcome back popup lets the map show the due challenge.
		Program.Input("click OnCloseButtonClicked");
		return saveGame;
	}

	[Fact]
	public void ADueCharacterChallengeShowsItsReceivedPopupWhichCanBeDeclined()
	{
		SaveGame saveGame = ToTheMapWithACharacterChallengeDue();

		Assert.True(Engine.RunUntil(() => Shown<FriendChallengeReceivedPopup>() != null, 60));
		Assert.Contains("Challenge Received", Labels("m_titleLabel"));
		Assert.Contains("Train Station", Labels("m_locationLabel"));
		// The character's score to beat (A = 0 is a score challenge, B its target).
		Assert.Matches("^Beat [1-9][0-9,]* points$", Assert.Single(Labels("m_challengeLabel")));
		// The next one is scheduled from now.
		Assert.True(saveGame.CharacterChallengeParsedTimeUTC > SetupNetworking.ServerTimeUtcNow.AddMinutes(-1));
		// Declining closes the popup and returns the map to navigation.
		Program.Input("click OnDeclineButtonClicked");
		Assert.Null(Shown<FriendChallengeReceivedPopup>());
		Assert.True(Object.FindObjectOfType<MapMediator>().IsInNavigationState());
	}

	[Fact]
	public void AnAcceptedCharacterChallengesRoundEndsInItsResultsPopupWhoseContinuePaysTheOutcomesCoins()
	{
		SaveGame saveGame = ToTheMapWithACharacterChallengeDue();
		Assert.True(Engine.RunUntil(() => Shown<FriendChallengeReceivedPopup>() != null, 60));
		// From, say, "Beat 12,345 points" this keeps "12,345 points".
		string target = Assert.Single(Labels("m_challengeLabel")).Replace("Beat ", string.Empty);
		Program.Input("click OnAcceptButtonClicked");
		PlayTheRound();

		Assert.True(Engine.RunUntil(() => Shown<FriendChallengeResultsPopup>() != null, 1200));
		Assert.Equal(new[] { "Blue Toad" }, Labels("m_friendProfileNameLabel"));
		// The friend's side shows the target text exactly as the challenge popup showed it.
		Assert.Equal(new[] { target }, Labels("m_friendResultsLabel"));
		// The last score label on screen is taken as the round's final score.
		string score = Labels("m_scoreLabel").Last();
		Assert.Equal(new[] { score + " points" }, Labels("m_userResultsLabel"));
		// The character's target is drawn at random; beating it pays the winner's coins.
		bool won = int.Parse(score.Replace(",", string.Empty)) > int.Parse(target.Replace(",", string.Empty).Replace(" points", string.Empty));
		// Coins before Continue, so only the payout is measured.
		int coins = saveGame.PremiumCurrency;
		Program.Input("click OnContinueButtonClicked");
		Program.Input("frames 1");
		Assert.Null(Shown<FriendChallengeResultsPopup>());
		SettingData settingData = SingletonManager.Get<SettingData>();
		Assert.Equal(coins + (won ? settingData.FriendChallengeCoinsForWin : settingData.FriendChallengeCoinsForLose), saveGame.PremiumCurrency);
	}

	// 4. Leaderboards.

	[Fact]
	public void LocationLeaderboardShowsThePlayersScoreAndTheServersPlayerAfterASync()
	{
		using (new StudioServerRun())
		{
			// Synced before the boot, so the game's first sync already returns this player as a
			// friend.
			SyncAnotherPlayer("Ann", "ENG_trainStation", 7000);
			BootToTitle();
			SocialManager socialManager = SingletonManager.Get<SocialManager>();
			Assert.True(StudioServerRun.Until(() => socialManager.FirstSyncComplete));
			PlayToMapAfterTheTutorial();
			int oldHighScore;
			// True because 5000 is a new best for a location with no score yet.
			Assert.True(socialManager.UpdateHighScore("ENG_trainStation", 5000, out oldHighScore));

			Program.Input("click ENG_trainStation");
			// Two rows ordered by score, the friend first with the name in capitals and the
			// player's own row with an empty name.
			Assert.Equal(new[] { "1", "2" }, Labels("m_positionLabel"));
			Assert.Equal(new[] { "ANN", string.Empty }, Labels("m_nameLabel"));
			Assert.Equal(new[] { "7,000", "5,000" }, Labels("m_scoreLabel"));
		}
	}

	[Fact]
	public void MenuTabPlatformLeaderboardsAndAchievementsAskForASignInThatFails()
	{
		// Booted without a server, so the platform sign-in has no way to succeed.
		World.Fresh();
		Program.Boot();
		Assert.True(StudioServerRun.Until(() => PlayerPrefs.GetInt("GameRunCount") == 1));
		PlayToMap();
		string log = World.Log(() =>
		{
			Program.Input("click OnLeaderboardsButtonClicked");
			Program.Input("click OnAchievementButtonClicked");
			Program.Input("frames 2");
		});
		// Each button asks for a sign-in, and each coroutine logs the cancelled login.
		Assert.Contains("SettingsMediator: ShowLeaderboardsCoroutine: User cancelled login", log);
		Assert.Contains("SettingsMediator: ShowAchievementsCoroutine: User cancelled login", log);
		Assert.False(SingletonManager.Get<GooglePlayManager>().IsLoggedIn);
	}

	// 5. Sharing.

	[Fact]
	public void InviteSharesAskToConfirmForFacebookAndEveryShareIsRefusedSignedOut()
	{
		using (new StudioServerRun())
		{
			// The English table ships no share texts (without one, a share stops there): the
			// test's own stand in.
			BootToTitle();
			Belviro.Localisation.NamedTextTable english = Resources.Load<Belviro.Localisation.NamedTextTable>("en.namedtext");
			foreach (KeyValuePair<string, string> text in new Dictionary<string, string> { { "Facebook_ComeAndPlay_Body", "fb text" }, { "Twitter_ComeAndPlay_Body", "tw text" } })
			{
				Belviro.Localisation.NamedTextEntry entry = new Belviro.Localisation.NamedTextEntry { Name = text.Key };
				entry.AddTranslation(text.Value, Belviro.Localisation.LocalisationPlatform.Neutral);
				// The entries are added to the loaded English table in place, after the boot and
				// before any share.
				english.NamedTexts.Add(entry.Name, entry);
			}
			PlayToMapAfterTheTutorial();
			Program.Input("click OnFriendsButtonClicked");
			Program.Input("click ShareToFacebook");
			Program.Input("frames 1");
			// Facebook shares go through a confirmation dialog showing the text to be posted.
			Assert.NotNull(Shown<SocialShareConfirmDialog>());
			Assert.Equal(new[] { "fb text" }, Labels("m_shareTextLabel"));

			string log = World.Log(() =>
			{
				// Confirming the dialog starts the Facebook share, which is refused while signed
				// out.
				Program.Input("click OnOkButton");
				Program.Input("frames 5");
				// The Twitter share is started from the same invite popup.
				Program.Input("click ShareToTwitter");
				Program.Input("frames 5");
			});
			Assert.Null(Shown<SocialShareConfirmDialog>());
			Assert.Contains("Social (Provider=Facebook, Action=Share, Context=PassiveInviteFriends, Result=False)", log);
			Assert.Contains("Social (Provider=Twitter, Action=Share, Context=PassiveInviteFriends, Result=False)", log);
		}
	}

	[Fact]
	public void ANewHighScoreAfterEnoughRoundsOffersTheExplicitShareWhoseFacebookShareIsRefusedSignedOut()
	{
		using (new StudioServerRun())
		{
			BootToTitle();
			SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
			// Setting the counter to the threshold makes the next round's high score offer the
			// explicit share.
			saveGame.RoundsPlayedSinceLastShare = SingletonManager.Get<SettingData>().NumberOfRoundsBeforeExplicitShare;
			PlayARoundToTheResults();
			Assert.True(Engine.RunUntil(() => Shown<SocialExplicitShareDialog>() != null, 1200));
			Assert.Contains("New High Score!", Labels("m_titleLabel"));
			Assert.Equal(new[] { "You set a new high score!" }, Labels("m_messageLabel"));
			// Showing the explicit share resets the counter.
			Assert.Equal(0, saveGame.RoundsPlayedSinceLastShare);

			Program.Input("click ShareToFacebook");
			Program.Input("frames 1");
			Assert.NotNull(Shown<SocialShareConfirmDialog>());
			string log = World.Log(() =>
			{
				Program.Input("click OnOkButton");
				Program.Input("frames 5");
			});
			// The context names the new high score as the reason for this share.
			Assert.Contains("Social (Provider=Facebook, Action=Share, Context=ExplicitOnInterestingResultNewHighscore, Result=False)", log);
			Program.Input("click OnCloseButton");
			Program.Input("frames 1");
			Assert.Null(Shown<SocialExplicitShareDialog>());
		}
	}

	[Fact]
	public void TheResultsShareButtonSendsNoGiftToTheFriendAtTheSceneAndItsShareToTwitterIsRefusedSignedOut()
	{
		using (new StudioServerRun())
		{
			SyncAnotherPlayer("Ann", "ENG_trainStation", 7000);
			BootToTitle();
			Assert.True(StudioServerRun.Until(() => SingletonManager.Get<SocialManager>().FirstSyncComplete));
			PlayARoundToTheResults();
			HOSScorePanel panel = Object.FindObjectOfType<HOSScorePanel>();
			// Waits until the results panel shows its share buttons.
			Assert.True(Engine.RunUntil(() => Field(panel, "m_shareButtons").activeSelf, 1200));
			// The results' leaderboard shows the friend at the scene, who has no Facebook id.
			Assert.Contains("ANN", Labels("m_nameLabel"));
			// A new high score, but fewer rounds since the last share than the setting asks: no
			// explicit share.
			Assert.Null(Shown<SocialExplicitShareDialog>());
			// The one round just played raised the counter to 1, below the threshold.
			Assert.Equal(1, SingletonManager.Get<SaveGameBehaviour>().Data.RoundsPlayedSinceLastShare);

			string log = World.Log(() =>
			{
				// The results' share button is pressed first, then Twitter is chosen.
				Program.Input("click OnShareButtonPressed");
				Program.Input("click ShareToTwitter");
				Program.Input("frames 5");
			});
			Assert.Contains("HOSShowingResultsState: OnShareButtonPressed", log);
			// No gift request was sent to the friend at the scene.
			Assert.DoesNotContain("SendPremiumCurrencyGiftRequests", log);
			Assert.Contains("Social (Provider=Twitter, Action=Share, Context=PassiveHOSPlayedGameShare, Result=False)", log);
		}
	}

	// 6. Achievements.

	[Fact]
	public void CluePieceAchievementOnTheProviderProgressesWithTheSaveGamesLifetimeClues()
	{
		World.Fresh();
		Program.Boot();
		// Boots offline and waits only for the achievement manager, not for the title screen.
		Assert.True(StudioServerRun.Until(() => SingletonManager.IsReady<AchievementManager>()));
		// The provider holds exactly one achievement, the clue piece one.
		Achievement achievement = Assert.Single(Object.FindObjectOfType<GooglePlayAchievementsProvider>().AchievementList);
		Assert.IsType<HSecrets.Achievements.CluePieceAchievement>(achievement);
		Assert.Equal(0f, achievement.Progress);

		SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
		saveGame.IncrementLifetimeCluePiecesEarned(9);
		// Nine lifetime pieces still give a progress of exactly 0.
		Assert.Equal(0f, achievement.Progress);
		saveGame.IncrementLifetimeCluePiecesEarned(1);
		// The tenth piece takes the progress straight to 1.
		Assert.Equal(1f, achievement.Progress);
	}

	// 7. Notifications.

	[Fact]
	public void PlayFindsNoPushServiceAndTheMapSchedulesTheCharacterChallengeReminder()
	{
		World.Fresh();
		Program.Boot();
		Assert.True(StudioServerRun.Until(() => PlayerPrefs.GetInt("GameRunCount") == 1));
		// The log is captured while going to the map, where the push registration runs.
		string log = World.Log(() => PlayToMapAfterTheTutorial());

		Assert.Contains("PushManager: No push notification service; this device is not registered", log);
		LocalNotificationManager local = SingletonManager.Get<LocalNotificationManager>();
		List<LocalNotification> scheduled = (List<LocalNotification>)typeof(LocalNotificationManager).GetField("m_scheduledNotifications", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(local);
		// The character challenge reminder is the only local notification scheduled, and it lies
		// in the future.
		LocalNotification reminder = Assert.Single(scheduled);
		Assert.Equal("You have received a new challenge!", reminder.Message);
		Assert.True(reminder.FireTimeUtc > DateTime.UtcNow);
	}

	// The branches the jobs rest on.

	[Fact]
	public void OfflineTheSocialDoorsShowTheConnectionErrorWhichBackClosesAndOpenNothing()
	{
		World.Fresh();
		Program.Boot();
		Assert.True(StudioServerRun.Until(() => PlayerPrefs.GetInt("GameRunCount") == 1));
		// Offline, the social connect button opens no popup.
		Program.Input("click OnSocialConnectButtonClicked");
		Assert.Null(Shown<SocialConnectPopup>());
		// Back closes the connection error before anything else: the quit question comes second.
		Program.Input("key Escape");
		Program.Input("frames 1");
		// The first back press only closes the connection error, so no quit question is open yet.
		Assert.Null(Shown<SettingsMenuConfirmationPopup>());
		Program.Input("key Escape");
		Program.Input("frames 1");
		Assert.NotNull(Shown<SettingsMenuConfirmationPopup>());
		// The second button closes the quit question, so the game carries on to the map.
		Program.Input("click OnButton02Clicked");

		PlayToMap();
		Program.Input("click ShowSocialRequestScreen");
		// The mailbox does not open offline either.
		Assert.Null(Shown<SocialRequestsScreen>());
		Program.Input("click OnSettingsButtonClicked");
		Assert.True(StudioServerRun.Until(() => Application.loadedLevelName == "SettingsMenuMediator" && !SingletonManager.Get<HSecrets.SceneManager>().IsSwitching()));
		string log = World.Log(() => Program.Input("click LoginButtonPressed Facebook"));
		Assert.Contains("SetupNetworking: No connection", log);
		// The login is stopped at the connection check, so no sign-in line is logged.
		Assert.DoesNotContain("Login", log);
	}

	[Fact]
	public void AFailedSignInFreesTheConnectPopupForTheNextNetworkAndLinksNothing()
	{
		using (new StudioServerRun())
		{
			BootToTitle();
			Program.Input("click OnSocialConnectButtonClicked");
			Program.Input("click OnGooglePlusButtonPressed");
			// The Google sign-in fails first; the Facebook attempt below must still start from the
			// same popup.
			Assert.True(StudioServerRun.Until(() => PlayerPrefs.GetInt("GooglePlayHasAuthenticated", -1) == (int)EnumLoginState.DidNotLogin));
			Program.Input("click OnFacebookButtonPressed");
			Assert.True(StudioServerRun.Until(() => PlayerPrefs.GetInt("FacebookHasAuthenticated", -1) == (int)EnumLoginState.DidNotLogin));

			// Neither failed sign-in linked a network.
			Assert.False(SocialHelper.IsLoggedIntoASocialNetwork());
			Program.Input("click OnCloseButtonPressed");
			Program.Input("frames 1");
			// Back on the title, the connect button is still shown while no network is linked.
			Assert.True(GameObject.Find("m_socialConnectButton").activeInHierarchy);
		}
	}

	[Fact]
	public void AHighScoreGoesToTheServerWithTheSyncAndIsShownAgainAfterTheNextSync()
	{
		using (new StudioServerRun())
		{
			BootToTitle();
			SocialManager socialManager = SingletonManager.Get<SocialManager>();
			Assert.True(StudioServerRun.Until(() => socialManager.FirstSyncComplete));
			int oldHighScore;
			// A new best of 5000; Save sends it with the next sync.
			Assert.True(socialManager.UpdateHighScore("ENG_trainStation", 5000, out oldHighScore));
			socialManager.Save();
			// Another device's sync answers the player with the score once the game's sync is in.
			Assert.True(StudioServerRun.Until(() => SyncAnotherPlayer("Ann", "ENG_trainStation", 7000).Any(player => player["LocationStates"].Any(state => (int)state["HighScore"] == 5000))));

			// A lower score is refused and the kept best is reported in oldHighScore.
			Assert.False(socialManager.UpdateHighScore("ENG_trainStation", 4000, out oldHighScore));
			Assert.Equal(5000, oldHighScore);
			socialManager.Save();
			// Waits until the game's own sync returns the other player as the one friend playing.
			Assert.True(StudioServerRun.Until(() => socialManager.GetAllFriendsPlaying().Count == 1));

			PlayToMapAfterTheTutorial();
			Program.Input("click ENG_trainStation");
			// The friend's 7000 comes first and the player's kept 5000 second.
			Assert.Equal(new[] { "7,000", "5,000" }, Labels("m_scoreLabel"));
		}
	}
}
