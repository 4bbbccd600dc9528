/*
 * Keeps the player's social profile, the friends who play and the runtime UserInfos in one
 * SocialDataStore, and keeps them in step with the network providers and the social server.
 * CoroutineInitialise must finish first: it waits for the player prefs, settings and whichever
 * network managers exist, loads the store, subscribes to each provider's events and only then sets
 * IsReady, before which RequestSync does nothing. Logins, logouts and provider events change the
 * player's per-network ids and names, save the store and request a sync. SyncCoroutine posts the
 * profile and the friends' network infos and replaces the friend list with the server's answer.
 * The leaderboards, friend lists and profile pictures are read from that stored data, and sharing
 * runs as a coroutine with an optional confirmation dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

using Belviro.Core;
using Belviro.Network.Analytics;
using Belviro.Network.Security;
using Belviro.Social.Common;
using Belviro.Social.Data;
using Belviro.Social.Facebook;
using Belviro.Social.GameCenter;
using Belviro.Social.GameCircle;
using Belviro.Social.GooglePlay;
using Belviro.Social.Twitter;
using HSecrets;

namespace Belviro.Social
{
    /// <summary>
    /// The game's view of the player's social networks. It keeps the player's profile and the
    /// friends who play (SocialData, persisted encrypted), links and unlinks the networks through
    /// their managers, collects the friend lists the networks report and syncs them with the
    /// social server, which answers with the player's user id and the friends' progress. The
    /// leaderboards and friend lists the screens show are built from that data.
    /// </summary>
    public class SocialManager : SingletonBehaviour
    {
        /// <summary>
        /// Raised after each successful pass of SyncCoroutine, so one run can raise it more than
        /// once when further syncs were requested during it.
        /// </summary>
        public event OnSocialSyncedHandler OnSocialSynced;
        /// <summary>
        /// Raised with the player's profile or a friend's after a provider reports new info or a
        /// picture for it, and with the player's profile after a logout.
        /// </summary>
        public event OnUserProfileUpdatedHandler OnUserProfileUpdated;

        /// <summary>
        /// Passed unchanged to the SocialDataStore constructor when CoroutineInitialise creates the
        /// store.
        /// </summary>
        [SerializeField]
        private string m_dataStoreKey;
        /// <summary>
        /// Chooses which server details SetupNetworking.GetServerDetails gives for both the sync
        /// and the clear-progress requests.
        /// </summary>
        [SerializeField]
        private Servers m_server = Servers.Impala;
        /// <summary>
        /// Shown by the screens wherever a profile has no picture.
        /// </summary>
        [SerializeField]
        private Texture2D m_invalidProfilePic;
        /// <summary>
        /// Holds a SocialShareConfirmDialog; shares that ask for confirmation are posted without
        /// one when it is not set.
        /// </summary>
        [SerializeField]
        private GameObject m_shareConfirmDialogPrefab;

        /// <summary>
        /// Null until CoroutineInitialise creates it; the public members that read it check for
        /// null first and return false, null or an empty result.
        /// </summary>
        private SocialDataStore m_dataStore;

        /// <summary>
        /// Ids whose picture has been asked for, so each picture is fetched once.
        /// </summary>
        private readonly HashSet<string> m_requestedProfilePics = new HashSet<string>();

        /// <summary>
        /// Screenshots taken for posting, by the identifier they were taken under.
        /// </summary>
        private readonly Dictionary<string, string> m_screenshotPaths = new Dictionary<string, string>();

        /// <summary>
        /// Set after the first successful sync pass and never cleared in this class, not even by
        /// ClearProgressCoroutine.
        /// </summary>
        private bool m_firstSyncComplete;
        /// <summary>
        /// True for the whole life of a SyncCoroutine run, so RequestSync never starts a second one
        /// alongside it.
        /// </summary>
        private bool m_isSyncing;
        /// <summary>
        /// Set by RequestSync and cleared at the start of each pass, so a request that comes in
        /// during a pass makes the running loop go round once more.
        /// </summary>
        private bool m_isSyncRequested;

        /// <summary>
        /// Non-null from the moment a confirmation dialog is created until its post has finished or
        /// been declined; while set, SharePostTo refuses a new share.
        /// </summary>
        private SocialShareConfirmDialog m_shareConfirmDialog;

        #region Properties

        /// <summary>
        /// The player's id on the social server; Guid.Empty until a sync has assigned one.
        /// </summary>
        public Guid UserId
        {
            // Read from the stored profile on every call, so an id that a sync or
            // ClearProgressCoroutine replaces is seen at once.
            get { return (m_dataStore == null) ? Guid.Empty : m_dataStore.Data.PlayerProfile.UserId; }
        }

        /// <summary>
        /// The player's name as a linked network reports it; empty when none has.
        /// </summary>
        public string PlayerName
        {
            // The first network name written into an empty profile name stays, as later logins
            // only fill it when it is empty.
            get { return (m_dataStore == null) ? string.Empty : m_dataStore.Data.PlayerProfile.Name; }
        }

        /// <summary>
        /// True once a sync with the social server has succeeded since the game started.
        /// </summary>
        public bool FirstSyncComplete
        {
            get { return m_firstSyncComplete; }
        }

        public Texture2D InvalidProfilePic
        {
            get { return m_invalidProfilePic; }
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Loads the social data once the player prefs and game data are ready, then waits for the
        /// network managers that exist and listens to what they report.
        /// </summary>
        public override IEnumerator CoroutineInitialise()
        {
            // Each of these waits checks once per frame, and the store is only created once both
            // singletons report ready.
            WaitingFor.SetIsWaitingFor<IPlayerPrefsManager>();
            while (!SingletonManager.IsReadyFromInterface<IPlayerPrefsManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<SettingData>();
            while (!SingletonManager.IsReady<SettingData>())
            {
                yield return null;
            }

            // Marks this manager itself as what is being waited for while its own data loads.
            WaitingFor.SetIsWaitingFor<SocialManager>();
            m_dataStore = new SocialDataStore(m_dataStoreKey);
            try
            {
                // When loading throws, the exception is logged and the coroutine ends with IsReady
                // still false, so RequestSync never starts a sync afterwards.
                m_dataStore.Load();
            }
            catch (Exception ex)
            {
                Logging.LogException(ex);
                yield break;
            }

            // Managers that are not in the game are skipped; the others are waited for, so their
            // silent logins have happened before the first sync.
            WaitingFor.SetIsWaitingFor<FacebookManager>();
            // A manager that exists but never becomes ready keeps this coroutine waiting here, and
            // the ones after it are not reached.
            while (SingletonManager.Get<FacebookManager>() != null && !SingletonManager.IsReady<FacebookManager>())
            {
                yield return null;
            }
            WaitingFor.SetIsWaitingFor<GameCenterManager>();
            while (SingletonManager.Get<GameCenterManager>() != null && !SingletonManager.IsReady<GameCenterManager>())
            {
                yield return null;
            }
            WaitingFor.SetIsWaitingFor<GooglePlayManager>();
            while (SingletonManager.Get<GooglePlayManager>() != null && !SingletonManager.IsReady<GooglePlayManager>())
            {
                yield return null;
            }
            WaitingFor.SetIsWaitingFor<AmazonGameCircleManager>();
            while (SingletonManager.Get<AmazonGameCircleManager>() != null && !SingletonManager.IsReady<AmazonGameCircleManager>())
            {
                yield return null;
            }
            WaitingFor.SetIsWaitingFor<RSTwitterManager>();
            while (SingletonManager.Get<RSTwitterManager>() != null && !SingletonManager.IsReady<RSTwitterManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<SocialManager>();
            // Goes through the networks in the fixed order of AllProviderTypes and skips any whose
            // manager is not in the game.
            foreach (SocialProviderType providerType in AllProviderTypes())
            {
                ISocialProvider provider = GetProvider(providerType);
                if (provider == null)
                {
                    continue;
                }

                // Each handler knows its network, since UserInfo.SocialProviderType is not always
                // filled in by the providers.
                SocialProviderType type = providerType;
                // The lambda captures the loop copy type, not providerType, so each handler
                // reports its own network.
                provider.OnUserInfoUpdated += (userInfo, picOnly) => Provider_OnUserInfoUpdated(type, userInfo, picOnly);
                provider.OnProfilesUpdated += (profileInfos) => Provider_OnProfilesUpdated(type, profileInfos);

                // Linked state follows what the network says after its silent login.
                SetCurrentlyLinked(type, provider.IsLoggedIn);
                // Only a network already logged in after its silent login gives its user id and
                // name to the player's profile.
                if (provider.IsLoggedIn)
                {
                    UpdatePlayerFromProvider(type, provider);
                }
            }
            // Stores the link flags and player ids just set from the silent logins before anything
            // else can change them.
            m_dataStore.Save();

            // Has to come before RequestSync, which returns at once while IsReady is false.
            IsReady = true;

            // The first sync with the server, with whatever silent logins have given the profile.
            RequestSync();
        }

        protected override void OnDestroy()
        {
            // The dialog is its own instantiated object, so it is destroyed here along with this
            // manager.
            if (m_shareConfirmDialog != null)
            {
                Destroy(m_shareConfirmDialog.gameObject);
                m_shareConfirmDialog = null;
            }
            base.OnDestroy();
        }

        #endregion

        #region Login and logout

        /// <summary>
        /// Facebook is the only network whose login passes a tracker id, which LogSocialTelemetry
        /// adds when it is not empty.
        /// </summary>
        public void LoginWithFacebook(string context, string trackerId, OnSocialLoginHandler callback)
        {
            Login(SocialProviderType.Facebook, context, trackerId, callback);
        }

        public void LoginWithGameCenter(string context, OnSocialLoginHandler callback)
        {
            Login(SocialProviderType.GameCenter, context, string.Empty, callback);
        }

        public void LoginWithGooglePlay(string context, OnSocialLoginHandler callback)
        {
            Login(SocialProviderType.GooglePlay, context, string.Empty, callback);
        }

        public void LoginWithGameCircle(string context, OnSocialLoginHandler callback)
        {
            Login(SocialProviderType.GameCircle, context, string.Empty, callback);
        }

        public void LoginWithTwitter(string context, OnSocialLoginHandler callback)
        {
            Login(SocialProviderType.Twitter, context, string.Empty, callback);
        }

        /// <summary>
        /// Logout wrappers exist only for Facebook, Google Play and Twitter.
        /// </summary>
        public void LogoutWithFacebook(string context)
        {
            Logout(SocialProviderType.Facebook, context);
        }

        public void LogoutWithGooglePlay(string context)
        {
            Logout(SocialProviderType.GooglePlay, context);
        }

        public void LogoutWithTwitter(string context)
        {
            Logout(SocialProviderType.Twitter, context);
        }

        /// <summary>
        /// Logs in through the network's manager; a success links the network to the player's
        /// profile and starts a sync. The callback gets the outcome (false at once when the
        /// network is not in the game).
        /// </summary>
        private void Login(SocialProviderType providerType, string context, string trackerId, OnSocialLoginHandler callback)
        {
            ISocialProvider provider = GetProvider(providerType);
            // A null store means initialisation has not loaded the data yet, which counts as
            // unavailable just like a missing manager.
            if (provider == null || m_dataStore == null)
            {
                Logging.LogError("SocialManager: Login: " + providerType + " is not available");
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            // The provider answers through the lambda, possibly frames later; everything below
            // runs only then.
            provider.Login((success) =>
            {
                Logging.Log("SocialManager: Login: " + providerType + " from " + context + " result=" + success);

                if (success)
                {
                    // HasLinked is only ever set to true here, while the currently-linked flag
                    // goes both ways.
                    SetHasLinked(providerType);
                    SetCurrentlyLinked(providerType, true);
                    UpdatePlayerFromProvider(providerType, provider);
                    // Saving before RefreshInfo and RequestSync keeps the link in the store even
                    // when neither of them gets anywhere.
                    m_dataStore.Save();

                    // The friend list comes back through OnProfilesUpdated, which asks for a
                    // sync; this one makes the server learn the new link at once.
                    provider.RefreshInfo(null);
                    RequestSync();
                }

                // Telemetry records the outcome of each attempt that reached the provider, success
                // or not.
                LogSocialTelemetry("Login", providerType, context, trackerId, success);

                if (callback != null)
                {
                    callback(success);
                }
            });
        }

        /// <summary>
        /// Logs out of the network and unlinks it from the player's profile; the friends it
        /// brought stay until the next sync replaces them.
        /// </summary>
        private void Logout(SocialProviderType providerType, string context)
        {
            // The provider is logged out even when the store is not loaded yet; the profile
            // changes below need the store.
            ISocialProvider provider = GetProvider(providerType);
            if (provider != null)
            {
                provider.Logout();
            }

            if (m_dataStore == null)
            {
                return;
            }

            UserProfile playerProfile = m_dataStore.Data.PlayerProfile;
            // Emptying the id and name is what unlinks the network from the player's profile for
            // the next sync.
            SetProviderId(playerProfile, providerType, string.Empty);
            SetProviderName(playerProfile, providerType, string.Empty);
            SetCurrentlyLinked(providerType, false);
            // Dropping this network's user infos means the next sync sends none of its friends, so
            // the server's answer no longer brings them.
            m_dataStore.Data.UserInfos.RemoveAll((userInfo) => userInfo.SocialProviderType == providerType);
            m_dataStore.Save();

            LogSocialTelemetry("Logout", providerType, context, string.Empty, true);

            // The player's profile is reported changed before the sync that follows.
            FireOnUserProfileUpdated(playerProfile);
            RequestSync();
        }

        #endregion

        #region Profiles

        /// <summary>
        /// The player's profile or a friend's, by server user id; null when neither matches.
        /// </summary>
        public UserProfile GetUserProfileFor(Guid userId)
        {
            if (m_dataStore == null)
            {
                return null;
            }

            SocialData data = m_dataStore.Data;
            // The player is matched before any friend, so asking for Guid.Empty gives the player's
            // profile while no sync has assigned an id.
            if (data.PlayerProfile.UserId == userId)
            {
                return data.PlayerProfile;
            }

            foreach (UserProfile friend in data.Friends)
            {
                if (friend.UserId == userId)
                {
                    return friend;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls the handler for the player's profile and then each friend's.
        /// </summary>
        public void IterateUserProfiles(Action<UserProfile> handler)
        {
            if (m_dataStore == null)
            {
                return;
            }

            handler(m_dataStore.Data.PlayerProfile);
            // The loop goes over a copy, so a handler that changes the friend list does not
            // disturb it.
            foreach (UserProfile friend in new List<UserProfile>(m_dataStore.Data.Friends))
            {
                handler(friend);
            }
        }

        /// <summary>
        /// The pictures the networks have given for the profile. Pictures not fetched yet are asked
        /// for, and OnUserProfileUpdated tells when one arrives.
        /// </summary>
        public UserProfilePic GetProfilePicFor(UserProfile userProfile)
        {
            if (userProfile == null)
            {
                return null;
            }

            // Each picture is null when the profile has no id on that network, the picture has not
            // arrived yet, or the network is not in the game.
            UserProfilePic userProfilePic = new UserProfilePic();
            userProfilePic.FacebookProfilePic = GetProfilePicFor(SocialProviderType.Facebook, userProfile.FacebookId);
            userProfilePic.GameCenterProfilePic = GetProfilePicFor(SocialProviderType.GameCenter, userProfile.GameCenterId);
            userProfilePic.GooglePlusProfilePic = GetProfilePicFor(SocialProviderType.GooglePlay, userProfile.GooglePlusId);
            userProfilePic.GameCircleProfilePic = GetProfilePicFor(SocialProviderType.GameCircle, userProfile.GameCircleId);
            userProfilePic.TwitterProfilePic = GetProfilePicFor(SocialProviderType.Twitter, userProfile.TwitterId);
            return userProfilePic;
        }

        private Texture2D GetProfilePicFor(SocialProviderType providerType, string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            // A picture a provider has already given sits on the stored UserInfo for that network
            // and id.
            UserInfo userInfo = GetUserInfo(providerType, id);
            if (userInfo != null && userInfo.ProfilePic != null)
            {
                return userInfo.ProfilePic;
            }

            ISocialProvider provider = GetProvider(providerType);
            // For Facebook and id "42" the key is "Facebook:42", so equal ids on two networks are
            // asked for separately.
            string requestKey = providerType + ":" + id;
            // Only a logged-in provider is asked, once per key; the key is added before the call
            // so repeated screen refreshes do not ask again.
            if (provider != null && provider.IsLoggedIn && !m_requestedProfilePics.Contains(requestKey))
            {
                m_requestedProfilePics.Add(requestKey);
                // The answer arrives through the provider's OnUserInfoUpdated as well.
                if (!provider.GetProfilePicFor(id, null))
                {
                    // A request the provider refuses is forgotten, so a later call tries again.
                    m_requestedProfilePics.Remove(requestKey);
                }
            }
            // The caller gets null now; the arrival goes through Provider_OnUserInfoUpdated, which
            // stores the UserInfo and raises OnUserProfileUpdated, after which a new call finds
            // the picture.
            return null;
        }

        #endregion

        #region Leaderboards

        /// <summary>
        /// Records the player's score for the location when it beats the one held. oldHighScore is
        /// the previous best, 0 when there was none. Returns true when the score was a new best.
        /// </summary>
        public bool UpdateHighScore(string locationName, int highScore, out int oldHighScore)
        {
            oldHighScore = 0;
            if (m_dataStore == null || string.IsNullOrEmpty(locationName))
            {
                return false;
            }

            UserProfile playerProfile = m_dataStore.Data.PlayerProfile;
            // The first score for a location creates its state on the player's profile.
            LocationState locationState = GetLocationState(playerProfile, locationName);
            if (locationState == null)
            {
                locationState = new LocationState();
                locationState.LocationName = locationName;
                playerProfile.LocationStates.Add(locationState);
            }

            // Only a positive held score is reported as the old one; a held 0 or negative leaves
            // oldHighScore at 0.
            if (locationState.HighScore > 0)
            {
                oldHighScore = locationState.HighScore;
            }

            // A score that only equals the held one is not a new best: with 500 held, 500 returns
            // false with oldHighScore 500, while 600 stores 600 and returns true.
            if (highScore <= locationState.HighScore)
            {
                return false;
            }

            locationState.HighScore = highScore;
            // LastUpdated breaks ties in CreateLeaderboardFor and orders the friend lists.
            locationState.LastUpdated = DateTime.UtcNow;
            // The new best is neither saved nor synced here; Save does both.
            return true;
        }

        /// <summary>
        /// Stores the social data and lets the server know of the change.
        /// </summary>
        public void Save()
        {
            if (m_dataStore == null)
            {
                return;
            }

            // Every save is followed by a sync request, which does nothing until the manager is
            // ready.
            m_dataStore.Save();
            RequestSync();
        }

        /// <summary>
        /// The player and the friends who have a score for the location, best first, with
        /// positions from 1 (equal scores share a position).
        /// </summary>
        public List<LeaderboardData> CreateLeaderboardFor(string locationName)
        {
            List<LeaderboardData> leaderboard = new List<LeaderboardData>();
            if (m_dataStore == null)
            {
                return leaderboard;
            }

            IterateUserProfiles((userProfile) =>
            {
                // Only the player and the friends marked as playing take part.
                if (!userProfile.IsPlayer && !userProfile.IsPlayingOurGame)
                {
                    return;
                }

                LocationState locationState = GetLocationState(userProfile, locationName);
                // A negative score leaves the profile off the board; a score of 0 is kept.
                if (locationState == null || locationState.HighScore < 0)
                {
                    return;
                }

                LeaderboardData data = new LeaderboardData();
                data.UserProfile = userProfile;
                data.HighScore = locationState.HighScore;
                data.LastUpdated = locationState.LastUpdated;
                leaderboard.Add(data);
            });

            // Stable order: best score first, then the earlier one to get there.
            leaderboard.Sort((x, y) =>
            {
                // Higher score first; for equal scores the earlier LastUpdated comes first.
                int compare = y.HighScore.CompareTo(x.HighScore);
                return (compare != 0) ? compare : x.LastUpdated.CompareTo(y.LastUpdated);
            });

            for (int i = 0; i < leaderboard.Count; i++)
            {
                leaderboard[i].IndexInList = i;
                // IndexInList is the plain index, while Position repeats for equal scores: scores
                // 900, 700, 700, 500 get positions 1, 2, 2, 4.
                if (i > 0 && leaderboard[i].HighScore == leaderboard[i - 1].HighScore)
                {
                    leaderboard[i].Position = leaderboard[i - 1].Position;
                }
                else
                {
                    leaderboard[i].Position = i + 1;
                }
            }
            return leaderboard;
        }

        /// <summary>
        /// The leaderboard of every location that the player or a friend has a score for, by
        /// location name; PlayerData is the player's entry, null when the player has none.
        /// </summary>
        public Dictionary<string, LocationLeaderboardState> GetAllLocationLeaderboards()
        {
            Dictionary<string, LocationLeaderboardState> leaderboards = new Dictionary<string, LocationLeaderboardState>();
            if (m_dataStore == null)
            {
                return leaderboards;
            }

            // Names are collected in the order first seen, the player's locations first, with
            // Contains keeping each name once.
            List<string> locationNames = new List<string>();
            IterateUserProfiles((userProfile) =>
            {
                if (!userProfile.IsPlayer && !userProfile.IsPlayingOurGame)
                {
                    return;
                }

                foreach (LocationState locationState in userProfile.LocationStates)
                {
                    // States that are null or have no name are not turned into a leaderboard.
                    if (locationState != null && !string.IsNullOrEmpty(locationState.LocationName) && !locationNames.Contains(locationState.LocationName))
                    {
                        locationNames.Add(locationState.LocationName);
                    }
                }
            });

            foreach (string locationName in locationNames)
            {
                LocationLeaderboardState state = new LocationLeaderboardState();
                state.LocationName = locationName;
                // Each location builds its own board, so the profiles are gone through once per
                // location.
                state.Leaderboard = CreateLeaderboardFor(locationName);
                foreach (LeaderboardData data in state.Leaderboard)
                {
                    // The player appears at most once per board, so the first match is the
                    // player's entry.
                    if (data.UserProfile.IsPlayer)
                    {
                        state.PlayerData = data;
                        break;
                    }
                }
                // Add cannot meet a duplicate key, because locationNames holds each name once.
                leaderboards.Add(locationName, state);
            }
            return leaderboards;
        }

        /// <summary>
        /// Every friend who plays, most recently active first; HighScore is the friend's best
        /// anywhere.
        /// </summary>
        public List<LeaderboardData> GetAllFriendsPlaying()
        {
            List<LeaderboardData> friends = new List<LeaderboardData>();
            if (m_dataStore == null)
            {
                return friends;
            }

            foreach (UserProfile friend in m_dataStore.Data.Friends)
            {
                // Only friends marked as playing are listed; a friend entry marked as the player
                // is skipped.
                if (friend.IsPlayer || !friend.IsPlayingOurGame)
                {
                    continue;
                }

                LeaderboardData data = new LeaderboardData();
                data.UserProfile = friend;
                foreach (LocationState locationState in friend.LocationStates)
                {
                    if (locationState == null)
                    {
                        continue;
                    }
                    // The running Math.Max keeps the highest score over all locations: states with
                    // 300, -1 and 800 give 800.
                    data.HighScore = Math.Max(data.HighScore, locationState.HighScore);
                    // LastUpdated becomes the latest update over all of the friend's locations.
                    if (locationState.LastUpdated > data.LastUpdated)
                    {
                        data.LastUpdated = locationState.LastUpdated;
                    }
                }
                friends.Add(data);
            }

            return NumberFriendList(friends);
        }

        /// <summary>
        /// The friends who play and have reached the location, most recently active first, with
        /// their score there (0 when they have none yet).
        /// </summary>
        public List<LeaderboardData> GetFriendsPlayingFor(string locationName)
        {
            List<LeaderboardData> friends = new List<LeaderboardData>();
            if (m_dataStore == null)
            {
                return friends;
            }

            foreach (UserProfile friend in m_dataStore.Data.Friends)
            {
                if (friend.IsPlayer || !friend.IsPlayingOurGame)
                {
                    continue;
                }

                // A friend with no state for this location has not reached it and is left out.
                LocationState locationState = GetLocationState(friend, locationName);
                if (locationState == null)
                {
                    continue;
                }

                LeaderboardData data = new LeaderboardData();
                data.UserProfile = friend;
                // A negative stored score is shown as 0.
                data.HighScore = Math.Max(locationState.HighScore, 0);
                data.LastUpdated = locationState.LastUpdated;
                friends.Add(data);
            }

            return NumberFriendList(friends);
        }

        /// <summary>
        /// The friends (and, when asked, the player) whose furthest location is this one: the
        /// detectives waiting there. Most recently active first.
        /// </summary>
        public List<LeaderboardData> GetFriendProgressListFor(string locationName, bool includePlayer)
        {
            List<LeaderboardData> progressList = new List<LeaderboardData>();
            if (m_dataStore == null || string.IsNullOrEmpty(locationName))
            {
                return progressList;
            }

            IterateUserProfiles((userProfile) =>
            {
                // The player takes part only when includePlayer is set; friends only when they
                // play.
                if (userProfile.IsPlayer)
                {
                    if (!includePlayer)
                    {
                        return;
                    }
                }
                else if (!userProfile.IsPlayingOurGame)
                {
                    return;
                }

                // The location must match the profile's furthest location exactly, by ordinal
                // compare.
                if (string.CompareOrdinal(GetLastUnlockedLocation(userProfile), locationName) != 0)
                {
                    return;
                }

                LeaderboardData data = new LeaderboardData();
                data.UserProfile = userProfile;
                // A profile at the location without a state there keeps the entry's default score
                // and time.
                LocationState locationState = GetLocationState(userProfile, locationName);
                if (locationState != null)
                {
                    data.HighScore = Math.Max(locationState.HighScore, 0);
                    data.LastUpdated = locationState.LastUpdated;
                }
                progressList.Add(data);
            });

            return NumberFriendList(progressList);
        }

        private static List<LeaderboardData> NumberFriendList(List<LeaderboardData> list)
        {
            // Newest LastUpdated first, and positions run 1 to n with no shared places, unlike
            // CreateLeaderboardFor.
            list.Sort((x, y) => y.LastUpdated.CompareTo(x.LastUpdated));
            for (int i = 0; i < list.Count; i++)
            {
                list[i].IndexInList = i;
                list[i].Position = i + 1;
            }
            return list;
        }

        private static LocationState GetLocationState(UserProfile userProfile, string locationName)
        {
            foreach (LocationState locationState in userProfile.LocationStates)
            {
                // The first state whose name matches by ordinal compare wins; null entries are
                // passed over.
                if (locationState != null && string.CompareOrdinal(locationState.LocationName, locationName) == 0)
                {
                    return locationState;
                }
            }
            return null;
        }

        /// <summary>
        /// The player's furthest location comes from the save game, so it is current between
        /// syncs.
        /// </summary>
        private static string GetLastUnlockedLocation(UserProfile userProfile)
        {
            if (userProfile.IsPlayer)
            {
                // Without a save game or its data, the value stored on the profile is used, as for
                // friends.
                SaveGameBehaviour saveGameBehaviour = SingletonManager.Get<SaveGameBehaviour>();
                if (saveGameBehaviour != null && saveGameBehaviour.Data != null)
                {
                    return saveGameBehaviour.Data.GetLastUnlockedLocationName();
                }
            }
            return userProfile.LastUnlockedLocation;
        }

        #endregion

        #region Sharing

        /// <summary>
        /// Shares to everyone on the network; see the overload with recipients.
        /// </summary>
        public bool SharePostTo(SocialProviderType providerType, string message, bool attachScreenShot, string screenshotUniqueIdentifier, bool shouldPostImageAsUrl, string imageUrl, byte[] imageData, string context, bool confirmPost, Dictionary<string, string[]> properties, OnSocialPostShareCompletedHandler callback)
        {
            // A null recipient list picks the share-to-everyone path further on.
            return SharePostTo(null, providerType, message, attachScreenShot, screenshotUniqueIdentifier, shouldPostImageAsUrl, imageUrl, imageData, context, confirmPost, properties, callback);
        }

        /// <summary>
        /// Posts the message on the network (to the given network user ids, or to everyone when
        /// to is null), after the player has confirmed it when confirmPost is set. The image is
        /// the screenshot taken under the identifier, else the image data, else the image URL; with
        /// shouldPostImageAsUrl only the URL is given. Returns false when the post could not be
        /// started; otherwise the callback gets the outcome.
        /// </summary>
        public bool SharePostTo(string[] to, SocialProviderType providerType, string message, bool attachScreenShot, string screenshotUniqueIdentifier, bool shouldPostImageAsUrl, string imageUrl, byte[] imageData, string context, bool confirmPost, Dictionary<string, string[]> properties, OnSocialPostShareCompletedHandler callback)
        {
            // Any network whose manager does not implement ISocialShareProvider comes out as null
            // here and cannot share.
            ISocialShareProvider provider = GetProvider(providerType) as ISocialShareProvider;
            if (provider == null || !provider.IsInitialised)
            {
                Logging.LogError("SocialManager: SharePostTo: " + providerType + " can not share");
                return false;
            }

            // Only a share showing a confirmation dialog blocks another; shares without one never
            // set the field and can run side by side.
            if (m_shareConfirmDialog != null)
            {
                Logging.LogError("SocialManager: SharePostTo: already sharing");
                return false;
            }

            PostShareParams postShareParams = new PostShareParams();
            postShareParams.To = to;
            postShareParams.Message = message;
            postShareParams.AttachScreenShot = attachScreenShot;
            postShareParams.ScreenshotUniqueIdentifier = screenshotUniqueIdentifier;
            postShareParams.Provider = provider;
            postShareParams.ProviderType = providerType;
            postShareParams.Context = context;
            postShareParams.ConfirmPost = confirmPost;
            postShareParams.ShouldPostImageAsUrl = shouldPostImageAsUrl;
            postShareParams.ImageUrl = imageUrl;
            postShareParams.ImageData = imageData;
            postShareParams.Properties = properties;
            postShareParams.Callback = callback;

            // True means only that the coroutine started; the outcome goes to the callback.
            StartCoroutine(SharePostCoroutine(postShareParams));
            return true;
        }

        private IEnumerator SharePostCoroutine(PostShareParams postShareParams)
        {
            // Confirmation is asked for only when both the flag and the prefab are set; otherwise
            // the post goes straight ahead.
            if (postShareParams.ConfirmPost && m_shareConfirmDialogPrefab != null)
            {
                // Filled in by the dialog's answer and polled once per frame below.
                bool? shouldShare = null;
                GameObject dialogObject = (GameObject)Instantiate(m_shareConfirmDialogPrefab);
                m_shareConfirmDialog = dialogObject.GetComponent<SocialShareConfirmDialog>();
                // A prefab without a SocialShareConfirmDialog is destroyed and the share goes on
                // as confirmed.
                if (m_shareConfirmDialog == null)
                {
                    Destroy(dialogObject);
                    shouldShare = true;
                }
                else if (postShareParams.To == null)
                {
                    // Without recipients the dialog is set up as a general share, with them as a
                    // post to those users.
                    m_shareConfirmDialog.InitialiseShare(postShareParams.ProviderType, postShareParams.Message, (result) => { shouldShare = result; });
                }
                else
                {
                    m_shareConfirmDialog.InitialisePost(postShareParams.To, postShareParams.ProviderType, postShareParams.Message, (result) => { shouldShare = result; });
                }

                while (shouldShare == null)
                {
                    yield return null;
                }

                // A declined share closes the dialog, logs ShareDeclined and reports false without
                // posting.
                if (shouldShare == false)
                {
                    CloseShareConfirmDialog();
                    LogSocialTelemetry("ShareDeclined", postShareParams.ProviderType, postShareParams.Context, string.Empty, false);
                    if (postShareParams.Callback != null)
                    {
                        postShareParams.Callback(false);
                    }
                    yield break;
                }
            }

            string localImageDataPath = string.Empty;
            string photoUrl = postShareParams.ImageUrl;
            // A screenshot is used only when asked for and an identifier is given.
            if (postShareParams.AttachScreenShot && !string.IsNullOrEmpty(postShareParams.ScreenshotUniqueIdentifier))
            {
                // The screenshot is taken at the end of a frame, so it may still be on its way.
                yield return null;
                string screenshotPath;
                // The recorded path is used only if its file still exists; otherwise the image
                // data or URL may stand in.
                if (m_screenshotPaths.TryGetValue(postShareParams.ScreenshotUniqueIdentifier, out screenshotPath) && File.Exists(screenshotPath))
                {
                    localImageDataPath = screenshotPath;
                }
            }
            // The image data is written only when no screenshot was found and the image is not to
            // go as a URL; the fixed file name means each such share overwrites the last.
            if (string.IsNullOrEmpty(localImageDataPath) && !postShareParams.ShouldPostImageAsUrl && postShareParams.ImageData != null)
            {
                localImageDataPath = Path.Combine(Application.temporaryCachePath, "SocialShareImage.png");
                File.WriteAllBytes(localImageDataPath, postShareParams.ImageData);
            }

            bool? postResult = null;
            // The provider reports through this lambda, which the loop below waits on.
            OnSharePostedHandler onPosted = (result) => { postResult = result; };
            // A null or empty context becomes an empty reference.
            string reference = string.IsNullOrEmpty(postShareParams.Context) ? string.Empty : postShareParams.Context;

            bool started;
            if (postShareParams.To == null)
            {
                started = postShareParams.Provider.PostShare(postShareParams.Message, photoUrl, localImageDataPath, reference, postShareParams.Properties, onPosted);
            }
            else
            {
                started = postShareParams.Provider.PostShare(postShareParams.To, postShareParams.Message, photoUrl, localImageDataPath, reference, postShareParams.Properties, onPosted);
            }

            // A post the provider would not start counts as failed, so the wait loop ends at once.
            if (!started)
            {
                postResult = false;
            }
            while (postResult == null)
            {
                yield return null;
            }

            // The dialog stays up while the post is under way and is only removed here.
            CloseShareConfirmDialog();
            LogSocialTelemetry("Share", postShareParams.ProviderType, postShareParams.Context, string.Empty, postResult.Value);

            if (postShareParams.Callback != null)
            {
                postShareParams.Callback(postResult.Value);
            }
        }

        private void CloseShareConfirmDialog()
        {
            if (m_shareConfirmDialog != null)
            {
                Destroy(m_shareConfirmDialog.gameObject);
                m_shareConfirmDialog = null;
            }
        }

        /// <summary>
        /// Closes the share confirmation (as declined) when it is showing. Returns true when the
        /// back button was used up that way.
        /// </summary>
        public bool HandleBackButton()
        {
            if (m_shareConfirmDialog == null)
            {
                return false;
            }

            m_shareConfirmDialog.OnCloseButton();
            return true;
        }

        /// <summary>
        /// Captures the screen at the end of this frame, to be attached to a later post made with
        /// the same identifier.
        /// </summary>
        public void TakeScreenshotForPosting(string screenshotUniqueIdentifier)
        {
            if (string.IsNullOrEmpty(screenshotUniqueIdentifier))
            {
                return;
            }

            StartCoroutine(TakeScreenshotCoroutine(screenshotUniqueIdentifier));
        }

        private IEnumerator TakeScreenshotCoroutine(string screenshotUniqueIdentifier)
        {
            // Waiting for the end of the frame lets ReadPixels read the finished frame.
            yield return new WaitForEndOfFrame();

            // The texture has the full screen size, and all of the screen is copied into it.
            Texture2D screenshot = new Texture2D(Screen.width, Screen.height);
            screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            screenshot.Apply();

            // The file is named after the identifier, so taking another screenshot under the same
            // identifier overwrites both the file and the recorded path.
            string path = Path.Combine(Application.temporaryCachePath, screenshotUniqueIdentifier + ".png");
            try
            {
                File.WriteAllBytes(path, screenshot.EncodeToPNG());
                m_screenshotPaths[screenshotUniqueIdentifier] = path;
            }
            catch (Exception ex)
            {
                Logging.LogError("SocialManager: TakeScreenshotForPosting: " + ex.Message);
            }
            // The texture is destroyed whether or not the file was written; the path is recorded
            // only after a successful write.
            Destroy(screenshot);
        }

        /// <summary>
        /// Forgets (and deletes) the screenshot taken under the identifier.
        /// </summary>
        public void ClearScreenshotForPosting(string screenshotUniqueIdentifier)
        {
            string path;
            if (string.IsNullOrEmpty(screenshotUniqueIdentifier) || !m_screenshotPaths.TryGetValue(screenshotUniqueIdentifier, out path))
            {
                return;
            }

            // The entry is removed before the delete is tried, so the identifier is forgotten even
            // when the delete fails.
            m_screenshotPaths.Remove(screenshotUniqueIdentifier);
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError("SocialManager: ClearScreenshotForPosting: " + ex.Message);
            }
        }

        #endregion

        #region Server

        /// <summary>
        /// Clears the player's progress and scores here (deleting the local player prefs, the save
        /// game among them) and asks the server to do what the flags say (delete the device/user id
        /// records, clear the stored progress and high scores), also before this service is ready
        /// (a fatal error at start). A new user id from the server replaces the player's. Ends when
        /// the server has answered or the request failed.
        /// </summary>
        public IEnumerator ClearProgressCoroutine(bool deleteDeviceIdFile, bool deleteUserIdFile, bool clearDbProgress, bool clearDbHighScores)
        {
            // Every local player pref is wiped and saved before anything is sent, so this happens
            // even when the server is never reached.
            UnityEngine.PlayerPrefs.DeleteAll();
            UnityEngine.PlayerPrefs.Save();

            ClearProgressParameter parameter = new ClearProgressParameter();
            parameter.DeleteDeviceIdFile = deleteDeviceIdFile;
            parameter.DeleteUserIdFile = deleteUserIdFile;
            parameter.ClearDbProgress = clearDbProgress;
            parameter.ClearDbHighScores = clearDbHighScores;

            // The flags go to the server through this content together with the device, session
            // and current user ids.
            AzureClearProgressServiceRequestContent content = new AzureClearProgressServiceRequestContent();
            content.RequestId = Guid.NewGuid().ToString();
            content.DeviceId = TelemetryManager.DeviceId;
            content.SessionId = TelemetryManager.SessionId;
            content.ProfileFriendlyName = GetProfileFriendlyName();
            content.UserId = UserId;
            content.DeleteDeviceIdFile = parameter.DeleteDeviceIdFile;
            content.DeleteUserIdFile = parameter.DeleteUserIdFile;
            content.ClearDbProgress = parameter.ClearDbProgress;
            content.ClearDbHighScores = parameter.ClearDbHighScores;

            // The local profile is cleared and saved only when the store exists, which it may not
            // if this runs before initialisation.
            UserProfile playerProfile = null;
            if (m_dataStore != null)
            {
                playerProfile = m_dataStore.Data.PlayerProfile;
                playerProfile.ClearProgress();
                m_dataStore.Save();
            }

            // With no server details there is no request, and parameter.Response stays null.
            SocialRequestBuilder builder = GetRequestBuilder();
            if (builder != null)
            {
                string responseText = null;
                // Waits for the whole post; a failed request hands back null, which skips the
                // parsing below.
                yield return StartCoroutine(PostCoroutine(builder.UrlForClearProgress(), JSONSerialiserAlternative.AsString(content), (text) => { responseText = text; }));

                if (!string.IsNullOrEmpty(responseText))
                {
                    try
                    {
                        parameter.Response = JSONSerialiserAlternative.Parse<AzureClearProgressServiceResponse>(responseText);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError("SocialManager: ClearProgress: could not read the answer: " + ex.Message);
                    }
                }
            }

            // The user id is replaced only when the server says it changed; a failed or unreadable
            // answer leaves it as it was.
            if (playerProfile != null && parameter.Response != null && parameter.Response.HasUserIdChanged)
            {
                playerProfile.UserId = parameter.Response.UserId;
                m_dataStore.Save();
            }
            // Set on every path that reaches the end, whether or not the server answered.
            parameter.FinishedEvent.Set();

            Logging.Log("SocialManager: ClearProgress: server answered=" + (parameter.Response != null));
        }

        /// <summary>
        /// Asks for a sync; one that is asked for while another runs follows it.
        /// </summary>
        private void RequestSync()
        {
            // Requests before IsReady are dropped, not kept; CoroutineInitialise asks for the
            // first sync once ready.
            if (!IsReady)
            {
                return;
            }

            // The flag is set even while a sync runs, so the running loop takes it up on its next
            // pass.
            m_isSyncRequested = true;
            if (!m_isSyncing)
            {
                StartCoroutine(SyncCoroutine());
            }
        }

        /// <summary>
        /// Sends the player's profile and the networks' friend infos to the social server. Its
        /// answer gives the player's user id and the friends who play with their progress; they
        /// replace the friend list, then OnSocialSynced fires. A failed sync changes nothing.
        /// </summary>
        private IEnumerator SyncCoroutine()
        {
            m_isSyncing = true;

            // Each pass sends the data as it is at that moment; a request that arrives during pass
            // one causes a pass two, and no further request ends the loop.
            while (m_isSyncRequested)
            {
                m_isSyncRequested = false;

                SocialRequestBuilder builder = GetRequestBuilder();
                // Without server details or a ready network the loop ends; the request flag was
                // already cleared, so the request is dropped until RequestSync is called again.
                if (builder == null || !SetupNetworking.IsNetworkReady)
                {
                    Logging.LogWarning("SocialManager: Sync: the social server can not be reached");
                    break;
                }

                SocialSyncParameter parameter = new SocialSyncParameter();
                // The request is built from the store at the start of this pass, not from when it
                // was requested.
                parameter.SocialData_Sent = CreateServerSocialDataRequest();

                AzureSocialSyncRequestContent content = new AzureSocialSyncRequestContent();
                content.RequestId = Guid.NewGuid().ToString();
                content.DeviceId = TelemetryManager.DeviceId;
                content.SessionId = TelemetryManager.SessionId;
                content.ProfileFriendlyName = GetProfileFriendlyName();
                content.SocialData = parameter.SocialData_Sent;

                string responseText = null;
                yield return StartCoroutine(PostCoroutine(builder.UrlForSync(), JSONSerialiserAlternative.AsString(content), (text) => { responseText = text; }));

                AzureSocialSyncResponse response = null;
                if (!string.IsNullOrEmpty(responseText))
                {
                    try
                    {
                        response = JSONSerialiserAlternative.Parse<AzureSocialSyncResponse>(responseText);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError("SocialManager: Sync: could not read the answer: " + ex.Message);
                    }
                }

                // A failed pass ends the loop, drops any request made meanwhile, and leaves the
                // stored data untouched.
                if (response == null)
                {
                    Logging.LogError("SocialManager: Sync failed");
                    break;
                }

                parameter.SocialData_Received = response.SocialData;
                parameter.FinishedEvent.Set();
                // The answer is applied and saved before the first-sync flag and the event, so
                // listeners see the new data.
                ApplySyncResponse(response);

                m_firstSyncComplete = true;
                FireOnSocialSynced();
            }

            m_isSyncing = false;
        }

        private ServerSocialDataRequest CreateServerSocialDataRequest()
        {
            UserProfile playerProfile = m_dataStore.Data.PlayerProfile;

            ServerSocialDataRequest request = new ServerSocialDataRequest();
            request.PlayerProfile = ToServerUserProfile(playerProfile);
            // The player's furthest location is taken from the save game when there is one,
            // overwriting the stored value that ToServerUserProfile copied.
            request.PlayerProfile.LastUnlockedLocation = GetLastUnlockedLocation(playerProfile);

            foreach (UserInfo userInfo in m_dataStore.Data.UserInfos)
            {
                // The player's own infos, which providers report too, are left out; only friends'
                // infos go to the server.
                if (userInfo.IsPlayer)
                {
                    continue;
                }

                ServerUserInfo serverUserInfo = new ServerUserInfo();
                serverUserInfo.Id = userInfo.Id;
                serverUserInfo.Name = userInfo.Name;
                serverUserInfo.Gender = userInfo.Gender;
                serverUserInfo.IsPlayer = userInfo.IsPlayer;
                serverUserInfo.SocialProviderType = userInfo.SocialProviderType;
                request.FriendUserInfos.Add(serverUserInfo);
            }
            return request;
        }

        private void ApplySyncResponse(AzureSocialSyncResponse response)
        {
            SocialData data = m_dataStore.Data;

            // An empty id in the answer leaves the current one in place.
            if (response.UserId != Guid.Empty)
            {
                data.PlayerProfile.UserId = response.UserId;
            }

            // The friend list is replaced only when the answer carries one; a missing list keeps
            // the old friends.
            if (response.SocialData != null && response.SocialData.Friends != null)
            {
                List<UserProfile> friends = new List<UserProfile>();
                foreach (ServerUserProfile serverFriend in response.SocialData.Friends)
                {
                    if (serverFriend == null)
                    {
                        continue;
                    }

                    UserProfile friend = FromServerUserProfile(serverFriend);
                    // Each network's stored info for the friend's id on it gives the name for that
                    // network; networks with no matching info leave it unset.
                    foreach (SocialProviderType providerType in AllProviderTypes())
                    {
                        UserInfo userInfo = GetUserInfo(providerType, GetProviderId(friend, providerType));
                        if (userInfo != null)
                        {
                            SetProviderName(friend, providerType, userInfo.Name);
                        }
                    }
                    friends.Add(friend);
                }
                // The new list replaces the old one outright; friends the server no longer returns
                // are gone.
                data.Friends = friends;
            }

            // Saved even when only the user id changed.
            m_dataStore.Save();
        }

        private static ServerUserProfile ToServerUserProfile(UserProfile userProfile)
        {
            ServerUserProfile serverUserProfile = new ServerUserProfile();
            serverUserProfile.Name = userProfile.Name;
            serverUserProfile.UserId = userProfile.UserId;
            serverUserProfile.IsPlayer = userProfile.IsPlayer;
            serverUserProfile.FacebookId = userProfile.FacebookId;
            serverUserProfile.GooglePlusId = userProfile.GooglePlusId;
            serverUserProfile.TwitterId = userProfile.TwitterId;
            serverUserProfile.GameCenterId = userProfile.GameCenterId;
            serverUserProfile.GameCircleId = userProfile.GameCircleId;
            serverUserProfile.LastUnlockedLocation = userProfile.LastUnlockedLocation;
            foreach (LocationState locationState in userProfile.LocationStates)
            {
                if (locationState == null)
                {
                    continue;
                }

                ServerLocationState serverLocationState = new ServerLocationState();
                serverLocationState.LocationName = locationState.LocationName;
                serverLocationState.HighScore = locationState.HighScore;
                serverLocationState.LastUpdated = locationState.LastUpdated;
                serverUserProfile.LocationStates.Add(serverLocationState);
            }
            return serverUserProfile;
        }

        private static UserProfile FromServerUserProfile(ServerUserProfile serverUserProfile)
        {
            UserProfile userProfile = new UserProfile(serverUserProfile.Name, false);
            // Every profile the server returns as a friend is marked as playing, which the
            // leaderboards and friend lists need.
            userProfile.IsPlayingOurGame = true;
            userProfile.UserId = serverUserProfile.UserId;
            // Missing network ids become empty strings, so GetProviderId comparisons and
            // IsNullOrEmpty checks see empty, not null.
            userProfile.FacebookId = serverUserProfile.FacebookId ?? string.Empty;
            userProfile.GooglePlusId = serverUserProfile.GooglePlusId ?? string.Empty;
            userProfile.TwitterId = serverUserProfile.TwitterId ?? string.Empty;
            userProfile.GameCenterId = serverUserProfile.GameCenterId ?? string.Empty;
            userProfile.GameCircleId = serverUserProfile.GameCircleId ?? string.Empty;
            userProfile.LastUnlockedLocation = serverUserProfile.LastUnlockedLocation;
            if (serverUserProfile.LocationStates != null)
            {
                foreach (ServerLocationState serverLocationState in serverUserProfile.LocationStates)
                {
                    if (serverLocationState == null)
                    {
                        continue;
                    }

                    LocationState locationState = new LocationState();
                    locationState.LocationName = serverLocationState.LocationName;
                    locationState.HighScore = serverLocationState.HighScore;
                    locationState.LastUpdated = serverLocationState.LastUpdated;
                    userProfile.LocationStates.Add(locationState);
                }
            }
            return userProfile;
        }

        private SocialRequestBuilder GetRequestBuilder()
        {
            // No server details means no builder, and both callers then skip the request.
            StaticRequestDetails staticRequestDetails = SetupNetworking.GetServerDetails(m_server);
            if (staticRequestDetails == null)
            {
                return null;
            }

            SocialRequestBuilder builder = new SocialRequestBuilder();
            builder.StaticRequestDetails = staticRequestDetails;
            return builder;
        }

        /// <summary>
        /// Posts the JSON text and hands the answer's text to onAnswered, or null when the request
        /// failed.
        /// </summary>
        private IEnumerator PostCoroutine(string url, string json, Action<string> onAnswered)
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            // The body is sent as UTF-8 JSON with this content type.
            headers["Content-Type"] = "application/json";

            // Passing post data makes WWW send a POST; the loop below checks it once a frame.
            WWW www = new WWW(url, Encoding.UTF8.GetBytes(json), headers);
            while (!www.isDone)
            {
                yield return null;
            }

            // An empty error hands on the text, possibly empty; any error hands on null after
            // logging.
            if (string.IsNullOrEmpty(www.error))
            {
                onAnswered(www.text);
            }
            else
            {
                Logging.LogError("SocialManager: request to " + url + " failed: " + www.error);
                onAnswered(null);
            }
            // The request object is disposed once its answer has been passed on.
            www.Dispose();
        }

        private static ProfileFriendlyName GetProfileFriendlyName()
        {
            ApplicationSettingsBehaviour applicationSettingsBehaviour = SingletonManager.Get<ApplicationSettingsBehaviour>();
            if (applicationSettingsBehaviour == null || applicationSettingsBehaviour.ApplicationSettings == null)
            {
                // Without application settings the default value of the type goes to the server.
                return default(ProfileFriendlyName);
            }
            return applicationSettingsBehaviour.ApplicationSettings.friendlyProfileName;
        }

        #endregion

        #region Provider events

        private void Provider_OnUserInfoUpdated(SocialProviderType providerType, UserInfo userInfo, bool picOnly)
        {
            // Infos with no id, or arriving before the store is loaded, are ignored.
            if (userInfo == null || string.IsNullOrEmpty(userInfo.Id) || m_dataStore == null)
            {
                return;
            }

            // Stored first so a picture that came with the info is found by GetProfilePicFor
            // afterwards.
            StoreUserInfo(providerType, userInfo);

            UserProfile userProfile = null;
            if (userInfo.IsPlayer)
            {
                userProfile = m_dataStore.Data.PlayerProfile;
                // A picture-only update changes no ids or names and is not saved, only reported.
                if (!picOnly)
                {
                    SetProviderId(userProfile, providerType, userInfo.Id);
                    SetProviderName(userProfile, providerType, userInfo.Name);
                    // The network name becomes the profile name only when the profile has none
                    // yet.
                    if (string.IsNullOrEmpty(userProfile.Name))
                    {
                        userProfile.Name = userInfo.Name;
                    }
                    m_dataStore.Save();
                }
            }
            else
            {
                foreach (UserProfile friend in m_dataStore.Data.Friends)
                {
                    // A friend is found by this network's id on the profile; a friend with no
                    // profile yet gets no event.
                    if (string.CompareOrdinal(GetProviderId(friend, providerType), userInfo.Id) == 0)
                    {
                        userProfile = friend;
                        if (!picOnly)
                        {
                            SetProviderName(friend, providerType, userInfo.Name);
                        }
                        break;
                    }
                }
            }

            if (userProfile != null)
            {
                FireOnUserProfileUpdated(userProfile);
            }
        }

        private void Provider_OnProfilesUpdated(SocialProviderType providerType, Dictionary<string, UserInfo> profileInfos)
        {
            if (profileInfos == null)
            {
                return;
            }

            // The player's own info is stored too; CreateServerSocialDataRequest leaves it out
            // later.
            foreach (UserInfo userInfo in profileInfos.Values)
            {
                if (userInfo != null && !string.IsNullOrEmpty(userInfo.Id))
                {
                    StoreUserInfo(providerType, userInfo);
                }
            }

            // Every friend list update asks for a sync, which RequestSync folds into a running
            // one.
            RequestSync();
        }

        /// <summary>
        /// Keeps what the network reported in SocialData.UserInfos (runtime only), one entry per
        /// network and id; the entry is marked with the network it came from.
        /// </summary>
        private void StoreUserInfo(SocialProviderType providerType, UserInfo userInfo)
        {
            // Marks the object the provider passed, so the provider's own instance carries the
            // network type after this.
            userInfo.SocialProviderType = providerType;

            List<UserInfo> userInfos = m_dataStore.Data.UserInfos;
            for (int i = 0; i < userInfos.Count; i++)
            {
                if (userInfos[i].SocialProviderType == providerType && string.CompareOrdinal(userInfos[i].Id, userInfo.Id) == 0)
                {
                    // A newer info for the same network and id replaces the older one in place,
                    // keeping one entry per pair.
                    userInfos[i] = userInfo;
                    return;
                }
            }
            userInfos.Add(userInfo);
        }

        private UserInfo GetUserInfo(SocialProviderType providerType, string id)
        {
            if (string.IsNullOrEmpty(id) || m_dataStore == null)
            {
                return null;
            }

            foreach (UserInfo userInfo in m_dataStore.Data.UserInfos)
            {
                if (userInfo.SocialProviderType == providerType && string.CompareOrdinal(userInfo.Id, id) == 0)
                {
                    return userInfo;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the player's id and name on a network that is logged in.
        /// </summary>
        private void UpdatePlayerFromProvider(SocialProviderType providerType, ISocialProvider provider)
        {
            // A provider with no user id leaves the profile as it is.
            if (string.IsNullOrEmpty(provider.UserId))
            {
                return;
            }

            UserProfile playerProfile = m_dataStore.Data.PlayerProfile;
            SetProviderId(playerProfile, providerType, provider.UserId);
            SetProviderName(playerProfile, providerType, provider.Username);
            if (string.IsNullOrEmpty(playerProfile.Name))
            {
                playerProfile.Name = provider.Username;
            }
        }

        private void FireOnUserProfileUpdated(UserProfile userProfile)
        {
            if (OnUserProfileUpdated != null)
            {
                OnUserProfileUpdated(userProfile);
            }
        }

        private void FireOnSocialSynced()
        {
            if (OnSocialSynced != null)
            {
                OnSocialSynced();
            }
        }

        #endregion

        #region Networks

        /// <summary>
        /// Fixed order used for subscribing to providers and for copying friend names from each
        /// network.
        /// </summary>
        private static IEnumerable<SocialProviderType> AllProviderTypes()
        {
            yield return SocialProviderType.Facebook;
            yield return SocialProviderType.GameCenter;
            yield return SocialProviderType.GooglePlay;
            yield return SocialProviderType.GameCircle;
            yield return SocialProviderType.Twitter;
        }

        /// <summary>
        /// The network's manager, or null when it is not in the game.
        /// </summary>
        private static ISocialProvider GetProvider(SocialProviderType providerType)
        {
            switch (providerType)
            {
                case SocialProviderType.Facebook:
                    return SingletonManager.Get<FacebookManager>();
                case SocialProviderType.GameCenter:
                    return SingletonManager.Get<GameCenterManager>();
                case SocialProviderType.GooglePlay:
                    return SingletonManager.Get<GooglePlayManager>();
                case SocialProviderType.GameCircle:
                    return SingletonManager.Get<AmazonGameCircleManager>();
                case SocialProviderType.Twitter:
                    return SingletonManager.Get<RSTwitterManager>();
            }
            return null;
        }

        private static string GetProviderId(UserProfile userProfile, SocialProviderType providerType)
        {
            switch (providerType)
            {
                case SocialProviderType.Facebook: return userProfile.FacebookId;
                case SocialProviderType.GameCenter: return userProfile.GameCenterId;
                case SocialProviderType.GooglePlay: return userProfile.GooglePlusId;
                case SocialProviderType.GameCircle: return userProfile.GameCircleId;
                case SocialProviderType.Twitter: return userProfile.TwitterId;
            }
            // An unknown network gives an empty id, which matches no stored info.
            return string.Empty;
        }

        private static void SetProviderId(UserProfile userProfile, SocialProviderType providerType, string id)
        {
            switch (providerType)
            {
                case SocialProviderType.Facebook: userProfile.FacebookId = id; break;
                case SocialProviderType.GameCenter: userProfile.GameCenterId = id; break;
                case SocialProviderType.GooglePlay: userProfile.GooglePlusId = id; break;
                case SocialProviderType.GameCircle: userProfile.GameCircleId = id; break;
                case SocialProviderType.Twitter: userProfile.TwitterId = id; break;
            }
        }

        private static void SetProviderName(UserProfile userProfile, SocialProviderType providerType, string name)
        {
            switch (providerType)
            {
                case SocialProviderType.Facebook: userProfile.FacebookName = name; break;
                case SocialProviderType.GameCenter: userProfile.GameCenterName = name; break;
                case SocialProviderType.GooglePlay: userProfile.GooglePlusName = name; break;
                case SocialProviderType.GameCircle: userProfile.GameCircleName = name; break;
                case SocialProviderType.Twitter: userProfile.TwitterName = name; break;
            }
        }

        private void SetHasLinked(SocialProviderType providerType)
        {
            SocialData data = m_dataStore.Data;
            switch (providerType)
            {
                case SocialProviderType.Facebook: data.HasLinkedFacebook = true; break;
                case SocialProviderType.GameCenter: data.HasLinkedGameCenter = true; break;
                case SocialProviderType.GooglePlay: data.HasLinkedGooglePlay = true; break;
                case SocialProviderType.GameCircle: data.HasLinkedGameCircle = true; break;
                case SocialProviderType.Twitter: data.HasLinkedTwitter = true; break;
            }
        }

        /// <summary>
        /// Only Facebook, Google Play and Twitter keep a current-link flag.
        /// </summary>
        private void SetCurrentlyLinked(SocialProviderType providerType, bool isLinked)
        {
            SocialData data = m_dataStore.Data;
            switch (providerType)
            {
                case SocialProviderType.Facebook: data.CurrentlyLinkedFacebook = isLinked; break;
                case SocialProviderType.GooglePlay: data.CurrentlyLinkedGooglePlay = isLinked; break;
                case SocialProviderType.Twitter: data.CurrentlyLinkedTwitter = isLinked; break;
            }
        }

        private static void LogSocialTelemetry(string action, SocialProviderType providerType, string context, string trackerId, bool result)
        {
            TelemetryManager telemetryManager = SingletonManager.Get<TelemetryManager>();
            if (telemetryManager == null)
            {
                return;
            }

            // Provider, Action, Context and Result are always added; TrackerId only when given.
            TelemetryParams telemetryParams = new TelemetryParams("Provider", providerType.ToString());
            telemetryParams.Add("Action", action);
            telemetryParams.Add("Context", context);
            if (!string.IsNullOrEmpty(trackerId))
            {
                telemetryParams.Add("TrackerId", trackerId);
            }
            telemetryParams.Add("Result", result.ToString());
            telemetryManager.LogEvent("Social", telemetryParams);
        }

        #endregion
    }
}
