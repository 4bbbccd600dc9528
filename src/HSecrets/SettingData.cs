/*
 * Loads the game's tunable settings once from the server game-data table and serves them through
 * properties and lookup methods. CoroutineInitialise waits in turn for the server data,
 * application settings and localisation singletons, then calls one private Set...Data method per
 * table section. Each of those reads named keys with GetValueAs into private fields, lists,
 * dictionaries or nested data objects. Until that load runs, fields hold the defaults written
 * beside them. The singleton reports ready only when the table was present and the version check
 * does not force an upgrade.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

using Belviro;
using Belviro.Data;
using Belviro.Core;
using Belviro.Data.GameData;
using Belviro.Localisation;
using Belviro.Network.Analytics;
using Belviro.Network.Advertising;
using Belviro.Network.Advertising.AdvertProvider;

namespace HSecrets
{
    /// <summary>
    /// IsReady, inherited from SingletonBehaviour, is set only at the end of CoroutineInitialise,
    /// so it tells waiters whether the values below came from the server table or are still the
    /// built-in defaults.
    /// </summary>
    public class SettingData : SingletonBehaviour, ISettingData
    {
        private bool m_isCloudSaveEnabled;
        private bool m_allowDialogueAutoScroll;
        private bool m_countDownRewardEnabled;
        /// <summary>
        /// When true, ShouldShowTips returns false at once and the per-device list below is never
        /// consulted.
        /// </summary>
        private bool m_shouldHideTipsOnAllDevices;
        /// <summary>
        /// Bounds the loop in ShouldShowTips, which indexes m_hideTipsOnGraphicsDeviceList
        /// directly. SetTipData keeps the two in step by adding exactly this many names to the
        /// list.
        /// </summary>
        private int m_numberOfHideTipsGraphicsDevices;

        /// <summary>
        /// Defaults for the version section. SetVersionData replaces all four from the "Version"
        /// table section before ShouldDoForcedUpgrade reads them.
        /// </summary>
        private int m_version = 1;
        private DateTime m_lastUpdatedUtc = DateTime.MinValue;
        private bool m_shouldDoVersionCheck = true;
        /// <summary>
        /// Compared against the running bundle version in ShouldDoForcedUpgrade. An empty or null
        /// value makes that check pass without comparing.
        /// </summary>
        private string m_lowestValidVersion = "1.10";

        /// <summary>
        /// Telemetry switch and ignore list. SetTelemetryData stores the event names lowercased, so
        /// comparisons against them need lowercased event names too.
        /// </summary>
        private bool m_logTelemetry = true;
        /// <summary>
        /// Appended to by SetTelemetryData and handed out by reference through
        /// TelemetryFilterIgnoreEvents, so callers see and can change the live list.
        /// </summary>
        private List<string> m_telemetryFilterIgnoreEvents = new List<string>();

        /// <summary>
        /// Provider filter settings. The two readonly lists are filled by SetProviderManagerData
        /// with lowercased, comma-split names and returned by reference from their properties.
        /// </summary>
        private bool m_shouldFilterProviders = true;
        private readonly List<string> m_disabledProviderTypes = new List<string>();
        private readonly List<string> m_disabledProviderNames = new List<string>();

        /// <summary>
        /// Timeouts and intervals, mostly in seconds. SetServerRequestSettings overwrites every
        /// field from here down to m_socialRequestsWaitTimeoutInSeconds, so these literals only
        /// matter before the server table is loaded.
        /// </summary>
        private float m_timeRequestTimeoutInSeconds = 8.0f;
        private float m_timeRequestRetryWhenOnlineInSeconds = 380;
        private float m_timeRequestRetryWhenOfflineInSeconds = 60;
        /// <summary>
        /// 30 * 60 = 1800 seconds, that is 30 minutes.
        /// </summary>
        private float m_gamePauseRestartInSeconds = 30 * 60;
        /// <summary>
        /// In milliseconds, unlike the neighbouring values in seconds.
        /// </summary>
        private int m_telemeteryThreadWaitTimeInMilliseconds = 3000;
        private int m_telemeteryLargeQueueSize = 1000;
        private int m_telemeterySmallQueueSize = 300;
        private float m_iapProductsRequestWaitTimeInSeconds = 10.0f;
        private float m_socialLoginWaitTimeInSeconds = 10.0f;
        private float m_facebookLoginWaitTimeInSeconds = 10.0f;
        private float m_uniBillInitialiseWaitTimeInSeconds = 10.0f;
        private float m_splashMinimumWaitTimeInSeconds = 2.0f;
        private float m_saveWaitIntervalBetweenSyncInSeconds = 30.0f;
        private float m_socialWaitIntervalBetweenSyncInSeconds = 30.0f;
        private float m_socialSyncRequestTimeoutInSeconds = 10.0f;
        private float m_iapProductsWaitIntervalBetweenRetriesInSeconds = 5.0f;
        private float m_socialRequestsWaitTimeoutInSeconds = 10.0f;

        /// <summary>
        /// Social settings. All are replaced by SetSocialData; m_numberOfNPCCharacters must be read
        /// before the NPC profile loop there, because it sets how many profiles are built.
        /// </summary>
        private int m_energyRewardForConnectingToFacebook = 110;
        private int m_numberOfNPCCharacters = 4;
        private int m_detectiveBonusFriendLimit = 3;
        private int m_detectiveBonusRewardPGCAmount = 1;
        private int m_energyGiftAmount = 1;
        private bool m_useTwitterFriends = true;
        private bool m_useTwitterPostForRequests = true;

        /// <summary>
        /// Paging and sharing limits read from the "Social" section with the GooglePlus_ key
        /// prefix.
        /// </summary>
        private int m_GooglePlus_PagingSize = 50;
        private int m_GooglePlus_PageLimit = 10;
        private string m_GooglePlus_SortingAlgorithm = "best";
        private bool m_GooglePlus_PermitWebPicasaFallback = true;

        private int m_GooglePlus_SharePostRecipientCount = 10;

        /// <summary>
        /// One entry per NPC, in index order 1..m_numberOfNPCCharacters, each with its own
        /// per-location highscore dictionary. Searched linearly by FindNPCProfileFor and
        /// FindNPCProfilesWithHighscoresAt.
        /// </summary>
        private readonly List<NPCProfileData> m_npcProfileData = new List<NPCProfileData>();

        private int m_numberOfRoundsBeforeExplicitShare = 10;

        /// <summary>
        /// Gameplay tuning from the "General" and "HintSystem" sections, all overwritten by
        /// SetGeneralData.
        /// </summary>
        private int m_maximumUpgradeLevel = 5;

        private float m_hintSystemRefillTimeSeconds = 5.0f;
        private float m_hintSystemReminderTimeSeconds = 10.0f;
        private float m_scoreCountDurationInSeconds = 3.0f;
        private float m_timeBonusCountDurationInSeconds = 1.0f;
        private float m_clueFillPerSecond = 0.5f;
        private int m_maxClueLevel = 15;
        private int m_comeBackNotificationDurationInSeconds = 7 * 24 * 60 * 60; // 7 days in seconds
        private int m_trainStationTutorialTimeLimitExtendedGameplay = 50;
        private int m_bankVaultTutorialTimeLimitExtendedGameplay = 50;
        private int m_receiptValidationRetryLimit = 15;
        private int m_borderPointChallengeWaitTimeInSeconds = 86400; // 24 hours
        private int m_friendChallengeCoinsForWin = 10;
        private int m_friendChallengeCoinsForLose = 10;

        /// <summary>
        /// 1440 minutes = 24 hours. The server value from SetCountDownRewardData replaces it.
        /// </summary>
        private int m_countDownRewardDurationInMinutes = 1440;
        private int m_numberOfCountDownRewards = 10;
        /// <summary>
        /// Rebuilt by SetCountDownRewardData. Entries whose type or amount fails to parse are left
        /// out, so Count can be smaller than m_numberOfCountDownRewards.
        /// </summary>
        private List<CountDownReward> m_countDownRewards = new List<CountDownReward>();

        /// <summary>
        /// Set by SetTipData together with the tip count and the hide-tips device list.
        /// </summary>
        private float m_minimumLoadTimeInSeconds = 4.0f;
        private int m_numberOfTips = 10;

        /// <summary>
        /// Exact graphics device names, compared case-sensitively with
        /// SystemInfo.graphicsDeviceName in ShouldShowTips.
        /// </summary>
        private List<string> m_hideTipsOnGraphicsDeviceList = new List<string>();

        /// <summary>
        /// Energy limits and rates, all replaced by SetEnergyData.
        /// </summary>
        private int m_maximumCappedEnergyLevel = 100;
        private int m_energyIncreaseSecondsPerUnit = 5;
        private int m_energyStartAmount = 110;
        private int m_maxTotalEnergy = 50000;

        private int m_premiumCurrencyStartAmount = 100;
        private int m_maxPremiumCurrency = 100000;

        /// <summary>
        /// The count read from the table. ReadShopItem failures are dropped from m_shopItemData, so
        /// this can exceed the number of items actually stored.
        /// </summary>
        private int m_numberOfShopItems;
        private readonly List<Shop.ShopItems.ShopItemData> m_shopItemData = new List<Shop.ShopItems.ShopItemData>();

        /// <summary>
        /// Keyed by each name in LocationNames. SetLocationUnlockData adds an entry for every name,
        /// with zero values for locations the table does not describe.
        /// </summary>
        private readonly Dictionary<string, LocationUnlockData> m_locationUnlockData = new Dictionary<string, LocationUnlockData>();
        /// <summary>
        /// Holds a five-entry list per location, but only for locations whose table section has the
        /// level-1 upgrade key; other locations are absent.
        /// </summary>
        private readonly Dictionary<string, List<LocationUpgradeData>> m_locationUpgradeData = new Dictionary<string, List<LocationUpgradeData>>();

        /// <summary>
        /// Advertising settings. SetAdProviderData replaces them; several have public setters so
        /// other code can change them at run time after loading.
        /// </summary>
        private int m_currencyAddedPerAdWatch = 5;
        private int m_maxAdvertWatchesAllowed = 10;
        private int m_advertServeRetryTimeInSeconds = 20;
        private float m_temporaryWaitTimeUntilVideoIsWatched = 10.0f;
        private float m_advertResetTimeInHours = 24f;
        private int m_roundsPlayedTillAdvert = 3;
        private string m_locationReachedForAdvert = "FRA_chateau";
        private int m_UpgradedUserExtraRounds = 10;
        private bool m_advertisingEnabled = false;
        private bool m_interstitialShowAgainIfNotCompletedWatch = true;
        /// <summary>
        /// 168 * 60 = 10080 minutes, that is seven days.
        /// </summary>
        private int m_iapAmnestyPeriodInMinutes = 168 * 60;

        /// <summary>
        /// Null until SetAdProviderData creates it. Keyed by trimmed provider name from the
        /// comma-separated "EnableProviders" value.
        /// </summary>
        private Dictionary<string, AdvertProviderData> m_advertisingAPIData;
        private string m_advertisingProvidersEnabled;
        private bool m_disableAdsOnAnyIAP;

        /// <summary>
        /// Holds exactly the six "&lt;country&gt;_border" entries added by SetBorderPointTaskData.
        /// </summary>
        private readonly Dictionary<string, BorderPointTaskData> m_borderPointTaskData = new Dictionary<string, BorderPointTaskData>();

        /// <summary>
        /// Filled in a fixed scene order by SetDialogueSceneConditionData.
        /// GetDialogueSceneConditionData(int) reads by position, so that order is part of the
        /// lookup contract.
        /// </summary>
        private readonly List<DialogueSceneConditionData> m_dialogueConditionData = new List<DialogueSceneConditionData>();
        /// <summary>
        /// Each mode list is rebuilt with a single ENG entry, so the Find...ModeData lookups return
        /// null for any other country prefix.
        /// </summary>
        private readonly List<ComboModeData> m_comboModeData = new List<ComboModeData>();
        private readonly List<ChainReactionModeData> m_chainReactionModeData = new List<ChainReactionModeData>();
        private readonly List<SelectionModeData> m_selectionModeData = new List<SelectionModeData>();
        private readonly List<CascadeModeData> m_cascadeModeData = new List<CascadeModeData>();

        /// <summary>
        /// Number of narrator lines the table declares. Lines that fail to parse are skipped, so
        /// m_hosNarratorLines can end up shorter.
        /// </summary>
        private int m_numberOfLines;
        private int m_minItemCountForChainReaction;

        private List<HOSNarratorLine> m_hosNarratorLines = new List<HOSNarratorLine>();
        /// <summary>
        /// Built in code at the end of SetHOSNarratorData, not read from the table.
        /// </summary>
        private HOSNarratorLine m_toadItemNarratorLine;

        private int m_facebookUpsellShowFrequency = 10;
        private bool m_shouldShowFacebookUpsell = false;

        /// <summary>
        /// These three stay null until their setters run. GetPowerUpData then returns null, while
        /// GetPlayerAbility and the character challenge methods dereference them and throw if
        /// called before the load.
        /// </summary>
        private PowerUpData m_powerUpData;
        private PlayerCategorisationData m_playerCategorisationData;
        private CharacterChallengeData m_characterChallengeData;

        /// <summary>
        /// Location and table section names, 29 in all: four for ENG and five for each other
        /// country. SetLocationUnlockData, SetUpgradeData and the NPC highscore reader iterate it
        /// in this order, and dictionary keys come from it, so each name must stay unique.
        /// </summary>
        internal static readonly string[] LocationNames = new string[]
        {
            "ENG_trainStation",
            "ENG_bankVault",
            "ENG_towerLondon",
            "ENG_border",

            "FRA_entrance",
            "FRA_chateau",
            "FRA_cookerySchool",
            "FRA_vineyard",
            "FRA_border",

            "SPA_entrance",
            "SPA_garden",
            "SPA_butterflyHouse",
            "SPA_beach",
            "SPA_border",

            "MOR_entrance",
            "MOR_market",
            "MOR_oasis",
            "MOR_hotel",
            "MOR_border",

            "EGY_entrance",
            "EGY_tent",
            "EGY_nileBoat",
            "EGY_museum",
            "EGY_border",

            "ITA_entrance",
            "ITA_artistStudio",
            "ITA_cityVenice",
            "ITA_gelatoCafe",
            "ITA_border"
        };

        /// <summary>
        /// Runs as a coroutine: each yield return null gives up one frame. It waits on three
        /// singletons, then loads every section synchronously in one frame and finally decides
        /// readiness.
        /// </summary>
        public override System.Collections.IEnumerator CoroutineInitialise()
        {
            // WaitingFor is updated before each wait so it names the dependency being waited on;
            // the extra yield gives at least one frame before the first readiness check.
            base.WaitingFor.SetIsWaitingFor<ServerGameDataManager>();
            yield return null;
            while (!SingletonManager.IsReady<ServerGameDataManager>())
            {
                yield return null;
            }

            // Application settings supply the bundle version that ShouldDoForcedUpgrade compares
            // against.
            base.WaitingFor.SetIsWaitingFor<ApplicationSettingsBehaviour>();
            while (!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
            {
                yield return null;
            }

            // Localisation must be ready because ShouldDoForcedUpgrade fetches its fatal-error
            // text through LocalisationBehaviour.
            base.WaitingFor.SetIsWaitingFor<LocalisationBehaviour>();
            while (!SingletonManager.IsReady<LocalisationBehaviour>())
            {
                yield return null;
            }

            // From here the coroutine names itself as the item being waited for while it parses
            // the table.
            base.WaitingFor.SetIsWaitingFor<SettingData>();
            GameDataTable serverData = SingletonManager.Get<ServerGameDataManager>().GameData;
            if (serverData != null)
            {
                // Version data is loaded first among the setters, and ShouldDoForcedUpgrade at the
                // end depends on it. The other setters each read their own table section and do
                // not read fields another setter filled. An exception thrown by any setter ends
                // the coroutine, leaving IsReady false.
                SetVersionData(serverData);

                SetTelemetryData(serverData);

                SetProviderManagerData(serverData);

                SetServerRequestSettings(serverData);

                SetCountDownRewardData(serverData);

                SetGeneralData(serverData);

                SetSocialData(serverData);

                SetEnergyData(serverData);

                SetPremiumCurrencyData(serverData);

                SetShopData(serverData);

                SetLocationUnlockData(serverData);

                SetUpgradeData(serverData);

                SetBorderPointTaskData(serverData);

                SetDialogueSceneConditionData(serverData);

                SetGameModeData(serverData);

                SetTipData(serverData);

                SetHOSNarratorData(serverData);

                SetAdProviderData(serverData);

                SetFacebookUpsellData(serverData);

                SetPowerUpData(serverData);

                SetPlayerCategorisationData(serverData);

                SetCharacterChallengeData(serverData);

                // When an upgrade is forced, IsReady is never set, so anything waiting on this
                // singleton keeps waiting while the fatal error is shown.
                if (!ShouldDoForcedUpgrade())
                {
                    base.IsReady = true;
                }
            }
            else
            {
                // With no table, none of the setters run and IsReady is never set; every field
                // keeps its default.
                Logging.LogError("SettingsData: Invalid server data");
            }

            yield return null;
        }

        /// <summary>
        /// Returns true only after it has logged the problem and shown the fatal-error screen;
        /// every skip path returns false so loading can finish.
        /// </summary>
        private bool ShouldDoForcedUpgrade()
        {
            // The server can switch the check off through ShouldDoVersionCheck, read in
            // SetVersionData.
            if (!ShouldDoVersionCheck)
            {
                Logging.Log("SettingsData: ShouldDoForcedUpgrade: Skipping game version check since it is disabled");
                return false;
            }

            ApplicationSettingsBehaviour applicationSettingsBehaviour = SingletonManager.Get<ApplicationSettingsBehaviour>();
            string currentGameVersion = applicationSettingsBehaviour.ApplicationSettings.bundleVersion;
            // Bundle versions beginning with "0.00" bypass the comparison entirely, whatever
            // LowestValidVersion says.
            if (currentGameVersion.StartsWith("0.00"))
            {
                Logging.LogWarning("SettingsData: ShouldDoForcedUpgrade: Skipping game version check since current game version is " + currentGameVersion);
                return false;
            }

            if (string.IsNullOrEmpty(LowestValidVersion))
            {
                Logging.LogWarning("SettingsData: ShouldDoForcedUpgrade: Skipping game version check since no valid LowestValidVersion");
                return false;
            }

            // The game is blocked when LowestValidVersion is newer than the current version,
            // as decided by GameVersionComparer.
            if (GameVersionComparer.IsCurrentVersionNewer(LowestValidVersion, currentGameVersion))
            {
                Logging.LogError("SettingsData: ShouldDoForcedUpgrade: Detected a fatal error: Newer version of game is out and player need to upgrade (currentGameVersion=" + currentGameVersion + ", LowestValidVersion=" + LowestValidVersion + ")");

                // Fetched through LocalisationBehaviour, which CoroutineInitialise waited for, so
                // the message is shown in the player's language.
                string localisedErrorMessage = SingletonManager.Get<LocalisationBehaviour>().GetText("FE_FatalErrorDlg_ForcedUpgrade");

                // TelemetryManager is not among the singletons the coroutine waits for; this call
                // obtains it from SingletonManager directly.
                SingletonManager.Get<TelemetryManager>().LogError("SettingsData", "ForcedUpgrade");

                // The error screen offers store, support and website buttons so the player has a
                // way forward.
                FatalErrorParameters fatalErrorParameters = new FatalErrorParameters();
                fatalErrorParameters.LocalisedErrorMessage = localisedErrorMessage;
                fatalErrorParameters.ShowStoreLinkButton = true;
                fatalErrorParameters.ShowSupportButton = true;
                fatalErrorParameters.ShowWebsiteButton = true;
                ShowFatalError.ShowNow(fatalErrorParameters);

                return true;
            }

            Logging.Log("SettingsData: ShouldDoForcedUpgrade: ShouldDoForcedUpgrade: Check passed");
            return false;
        }

        public int Version
        {
            get { return m_version; }
        }

        public DateTime LastUpdatedUtc
        {
            get { return m_lastUpdatedUtc; }
        }

        public bool ShouldDoVersionCheck
        {
            get { return m_shouldDoVersionCheck; }
        }

        public string LowestValidVersion
        {
            get { return m_lowestValidVersion; }
        }

        /// <summary>
        /// Reads the "Version" section. The two checks that ShouldDoForcedUpgrade consults are
        /// taken from the table here, replacing their defaults.
        /// </summary>
        private void SetVersionData(GameDataTable serverData)
        {
            m_version = serverData.GetValueAs<int>("Version", "Version");

            double lastUpdatedDouble = serverData.GetValueAs<double>("Version", "LastUpdated");
            // The table stores the time as an OLE Automation date: the whole part counts days from
            // a fixed epoch and the fraction is time of day, so a fraction of .5 means noon.
            // DateTime.FromOADate throws ArgumentException for values outside its range, which
            // would end the coroutine.
            m_lastUpdatedUtc = DateTime.FromOADate(lastUpdatedDouble);

            // F11 prints eleven decimal places so the time-of-day fraction is logged with full
            // precision beside the converted DateTime.
            Logging.Log("SettingData: Version Info: Version=" + m_version + ", LastUpdated=" + lastUpdatedDouble.ToString("F11") + " (" + m_lastUpdatedUtc + ")");

            m_shouldDoVersionCheck = serverData.GetValueAs<bool>("Version", "ShouldDoVersionCheck");
            m_lowestValidVersion = serverData.GetValueAs<string>("Version", "LowestValidVersion");
        }

        public bool ShouldLogTelemetry
        {
            get
            {
                return m_logTelemetry;
            }
        }

        public List<string> TelemetryFilterIgnoreEvents
        {
            get
            {
                return m_telemetryFilterIgnoreEvents;
            }
        }

        /// <summary>
        /// The ignore list is optional: without the key the list stays as it is. With "Boot,,Shop"
        /// the list gains "boot" and "shop"; empty entries are removed but spaces around names are
        /// not trimmed, so "a, b" yields "a" and " b".
        /// </summary>
        private void SetTelemetryData(GameDataTable serverData)
        {
            m_logTelemetry = serverData.GetValueAs<bool>("Telemetry", "ShouldLogTelemetry");
            if (serverData.HasValue("Telemetry", "FilterIgnoreEvent"))
            {
                string telemetryIgnoreString = serverData.GetValueAs<string>("Telemetry", "FilterIgnoreEvent");
                m_telemetryFilterIgnoreEvents.AddRange(telemetryIgnoreString.ToLower().Split(
                    new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
            }
        }

        public bool ShouldFilterProviders
        {
            get
            {
                return m_shouldFilterProviders;
            }
        }

        public List<string> DisabledProviderTypes
        {
            get
            {
                return m_disabledProviderTypes;
            }
        }

        public List<string> DisabledProviderNames
        {
            get
            {
                return m_disabledProviderNames;
            }
        }

        /// <summary>
        /// Splits both comma-separated keys the same way as the telemetry list: lowercased, empty
        /// entries removed, no trimming. A missing type list is logged as an error and a missing
        /// name list only as a warning, and in both cases the list keeps its previous contents.
        /// </summary>
        private void SetProviderManagerData(GameDataTable serverData)
        {
            m_shouldFilterProviders = serverData.GetValueAs<bool>("ProviderManager", "ShouldFilterProviders");
            if (serverData.HasValue("ProviderManager", "DisabledProviderType"))
            {
                string disabledProviderTypeString = serverData.GetValueAs<string>("ProviderManager", "DisabledProviderType");
                m_disabledProviderTypes.AddRange(disabledProviderTypeString.ToLower().Split(
                    new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                Logging.LogError("SettingsData: Failed to get Key ProviderManager : DisabledProviderType");
            }

            if (serverData.HasValue("ProviderManager", "DisabledProviderName"))
            {
                string disabledProviderNameString = serverData.GetValueAs<string>("ProviderManager", "DisabledProviderName");
                m_disabledProviderNames.AddRange(disabledProviderNameString.ToLower().Split(
                    new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
            }
            else
            {
                Logging.LogWarning("SettingsData: Failed to get Key ProviderManager : DisabledProviderName");
            }
        }

        public bool IsCloudSaveEnabled
        {
            get
            {
                return m_isCloudSaveEnabled;
            }
        }

        public float TimeRequestTimeoutInSeconds
        {
            get
            {
                return m_timeRequestTimeoutInSeconds;
            }
        }

        public float TimeRequestRetryWhenOnlineInSeconds
        {
            get
            {
                return m_timeRequestRetryWhenOnlineInSeconds;
            }
        }

        public float TimeRequestRetryWhenOfflineInSeconds
        {
            get
            {
                return m_timeRequestRetryWhenOfflineInSeconds;
            }
        }

        public float GamePauseRestartInSeconds
        {
            get
            {
                return m_gamePauseRestartInSeconds;
            }
        }

        public int TelemeteryThreadWaitTimeInMilliseconds
        {
            get
            {
                return m_telemeteryThreadWaitTimeInMilliseconds;
            }
        }

        public int TelemeteryLargeQueueSize
        {
            get
            {
                return m_telemeteryLargeQueueSize;
            }
        }

        public int TelemeterySmallQueueSize
        {
            get
            {
                return m_telemeterySmallQueueSize;
            }
        }

        public float IAPProductsRequestWaitTimeInSeconds
        {
            get
            {
                return m_iapProductsRequestWaitTimeInSeconds;
            }
        }

        public float SocialLoginWaitTimeInSeconds
        {
            get
            {
                return m_socialLoginWaitTimeInSeconds;
            }
        }

        public float FacebookLoginWaitTimeInSeconds
        {
            get
            {
                return m_facebookLoginWaitTimeInSeconds;
            }
        }

        public float UniBillInitialiseWaitTimeInSeconds
        {
            get
            {
                return m_uniBillInitialiseWaitTimeInSeconds;
            }
        }

        public float SplashMinimumWaitTimeInSeconds
        {
            get
            {
                return m_splashMinimumWaitTimeInSeconds;
            }
        }

        public float SaveWaitIntervalBetweenSyncInSeconds
        {
            get
            {
                return m_saveWaitIntervalBetweenSyncInSeconds;
            }
        }

        public float SocialWaitIntervalBetweenSyncInSeconds
        {
            get
            {
                return m_socialWaitIntervalBetweenSyncInSeconds;
            }
        }

        public float SocialSyncRequestTimeoutInSeconds
        {
            get
            {
                return m_socialSyncRequestTimeoutInSeconds;
            }
        }

        public float IAPProductsWaitIntervalBetweenRetriesInSeconds
        {
            get
            {
                return m_iapProductsWaitIntervalBetweenRetriesInSeconds;
            }
        }

        public float SocialRequestsWaitTimeoutInSeconds
        {
            get
            {
                return m_socialRequestsWaitTimeoutInSeconds;
            }
        }

        /// <summary>
        /// Every timing value here is read unconditionally, with no HasValue guard, so each key has
        /// to exist in the "ServerRequestSettings" section.
        /// </summary>
        private void SetServerRequestSettings(GameDataTable serverData)
        {
            m_timeRequestTimeoutInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "TimeRequestTimeoutInSeconds");
            m_timeRequestRetryWhenOnlineInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "TimeRequestRetryWhenOnlineInSeconds");
            m_timeRequestRetryWhenOfflineInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "TimeRequestRetryWhenOfflineInSeconds");
            m_gamePauseRestartInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "GamePauseRestartInSeconds");
            m_telemeteryThreadWaitTimeInMilliseconds = serverData.GetValueAs<int>("ServerRequestSettings", "TelemeteryThreadWaitTimeInMilliseconds");
            m_telemeteryLargeQueueSize = serverData.GetValueAs<int>("ServerRequestSettings", "TelemeteryLargeQueueSize");
            m_telemeterySmallQueueSize = serverData.GetValueAs<int>("ServerRequestSettings", "TelemeterySmallQueueSize");
            m_iapProductsRequestWaitTimeInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "IAPProductsRequestWaitTimeInSeconds");
            m_iapProductsWaitIntervalBetweenRetriesInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "IAPProductsWaitIntervalBetweenRetriesInSeconds");
            m_socialLoginWaitTimeInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "SocialLoginWaitTimeInSeconds");
            m_facebookLoginWaitTimeInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "FacebookLoginWaitTimeInSeconds");
            m_uniBillInitialiseWaitTimeInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "UniBillInitialiseWaitTimeInSeconds");
            m_splashMinimumWaitTimeInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "SplashMinimumWaitTimeInSeconds");
            // The cloud-save flag lives in this section even though it is not a timing value.
            m_isCloudSaveEnabled = serverData.GetValueAs<bool>("ServerRequestSettings", "CloudSaveEnabled");
            m_saveWaitIntervalBetweenSyncInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "SaveWaitIntervalBetweenSyncInSeconds");
            m_socialWaitIntervalBetweenSyncInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "SocialWaitIntervalBetweenSyncInSeconds");
            m_socialSyncRequestTimeoutInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "SocialSyncRequestTimeoutInSeconds");
            m_socialRequestsWaitTimeoutInSeconds = serverData.GetValueAs<float>("ServerRequestSettings", "SocialRequestsWaitTimeoutInSeconds");
        }

        public int EnergyRewardForConnectingToFacebook
        {
            get { return m_energyRewardForConnectingToFacebook; }
        }

        public int NumberOfNPCCharacters
        {
            get { return m_numberOfNPCCharacters; }
        }

        public int DetectiveBonusFriendLimit
        {
            get { return m_detectiveBonusFriendLimit; }
        }

        public int DetectiveBonusRewardPGCAmount
        {
            get { return m_detectiveBonusRewardPGCAmount; }
        }

        public int EnergyGiftAmount
        {
            get { return m_energyGiftAmount; }
        }

        public bool UseTwitterFriends
        {
            get { return m_useTwitterFriends; }
        }

        public bool UseTwitterPostForRequests
        {
            get { return m_useTwitterPostForRequests; }
        }

        public int GooglePlus_PagingSize
        {
            get { return m_GooglePlus_PagingSize; }
        }

        public int GooglePlus_PageLimit
        {
            get { return m_GooglePlus_PageLimit; }
        }

        public string GooglePlus_SortingAlgorithm
        {
            get { return m_GooglePlus_SortingAlgorithm; }
        }

        public bool GooglePlus_PermitWebPicasaFallback
        {
            get { return m_GooglePlus_PermitWebPicasaFallback; }
        }

        public int GooglePlus_SharePostRecipientCount
        {
            get { return m_GooglePlus_SharePostRecipientCount; }
        }

        public int NumberOfRoundsBeforeExplicitShare
        {
            get { return m_numberOfRoundsBeforeExplicitShare; }
        }

        /// <summary>
        /// Reads scalar social settings first, then builds one NPC profile per index. Profiles are
        /// appended to m_npcProfileData without clearing it first.
        /// </summary>
        private void SetSocialData(GameDataTable serverData)
        {
            m_energyRewardForConnectingToFacebook = serverData.GetValueAs<int>("Social", "EnergyRewardForConnectingToFacebook");
            m_detectiveBonusFriendLimit = serverData.GetValueAs<int>("Social", "DetectiveBonusFriendLimit");
            m_detectiveBonusRewardPGCAmount = serverData.GetValueAs<int>("Social", "DetectiveBonusRewardPGCAmount");
            m_energyGiftAmount = serverData.GetValueAs<int>("Social", "EnergyGiftAmount");
            m_detectiveBonusFriendLimit = serverData.GetValueAs<int>("Social", "DetectiveBonusFriendLimit");
            m_useTwitterFriends = serverData.GetValueAs<bool>("Social", "UseTwitterFriends");
            m_useTwitterPostForRequests = serverData.GetValueAs<bool>("Social", "UseTwitterPostForRequests");

            m_numberOfRoundsBeforeExplicitShare = serverData.GetValueAs<int>("Social", "NumberOfRoundsBeforeExplicitShare");

            // The NPC count is read before the loop below and sets how many LeaderboardNPC keys
            // are expected.
            m_numberOfNPCCharacters = serverData.GetValueAs<int>("Social", "NumberOfNPCCharacters");
            m_GooglePlus_PagingSize = serverData.GetValueAs<int>("Social", "GooglePlus_PagingSize");
            m_GooglePlus_PageLimit = serverData.GetValueAs<int>("Social", "GooglePlus_PageLimit");
            m_GooglePlus_SortingAlgorithm = serverData.GetValueAs<string>("Social", "GooglePlus_SortingAlgorithm");
            m_GooglePlus_PermitWebPicasaFallback = serverData.GetValueAs<bool>("Social", "GooglePlus_PermitWebPicasaFallback");
            m_GooglePlus_SharePostRecipientCount = serverData.GetValueAs<int>("Social", "GooglePlus_SharePostRecipientCount");

            // NPC indexes are 1-based because they form key suffixes: index 2 reads
            // "LeaderboardNPCName2" and "LeaderboardNPCId2".
            for (int index = 1; index <= m_numberOfNPCCharacters; index++)
            {
                NPCProfileData profileData = GetSocialProfileDataFor(serverData, index);
                m_npcProfileData.Add(profileData);
            }
        }

        /// <summary>
        /// Builds one NPC profile from the "Social" section plus that NPC's highscores from each
        /// location section.
        /// </summary>
        private NPCProfileData GetSocialProfileDataFor(GameDataTable serverData, int npcIndex)
        {
            NPCProfileData data = new NPCProfileData();
            data.Index = npcIndex;
            data.NamedTextName = serverData.GetValueAs<string>("Social", "LeaderboardNPCName" + npcIndex);
            // The Guid(string) constructor throws FormatException on a malformed id; nothing here
            // catches it, so a bad id ends the whole load.
            data.UserId = new Guid(serverData.GetValueAs<string>("Social", "LeaderboardNPCId" + npcIndex));
            data.Highscores = GetSocialProfileHighscoresDataFor(serverData, npcIndex);
            return data;
        }

        /// <summary>
        /// Only locations whose section has "LeaderboardNPCHighscore&lt;n&gt;" get an entry, so an
        /// NPC can have scores at some locations and none at others. LocationNames holds unique
        /// names, so Add never meets a duplicate key.
        /// </summary>
        private Dictionary<string, int> GetSocialProfileHighscoresDataFor(GameDataTable serverData, int npcIndex)
        {
            Dictionary<string, int> highscores = new Dictionary<string, int>();
            foreach (string locationName in LocationNames)
            {
                if (serverData.HasValue(locationName, "LeaderboardNPCHighscore" + npcIndex))
                {
                    int highscore = serverData.GetValueAs<int>(locationName, "LeaderboardNPCHighscore" + npcIndex);
                    highscores.Add(locationName, highscore);
                }
            }
            return highscores;
        }

        /// <summary>
        /// Returns a new list, in profile order, of every NPC with a score at the given location;
        /// it is empty when none has one.
        /// </summary>
        public List<NPCProfileData> FindNPCProfilesWithHighscoresAt(string locationName)
        {
            List<NPCProfileData> profileData = new List<NPCProfileData>();
            foreach (var npcProfile in m_npcProfileData)
            {
                int? highscore = npcProfile.GetHighscoreFor(locationName);
                if (highscore.HasValue)
                {
                    profileData.Add(npcProfile);
                }
            }
            return profileData;
        }

        /// <summary>
        /// Linear search by Guid; returns the first profile with that id, or null when no profile
        /// matches.
        /// </summary>
        public NPCProfileData FindNPCProfileFor(Guid userId)
        {
            foreach (var npcProfile in m_npcProfileData)
            {
                if (npcProfile.UserId == userId)
                {
                    return npcProfile;
                }
            }
            return null;
        }

        public int MaximumUpgradeLevel
        {
            get
            {
                return m_maximumUpgradeLevel;
            }
        }

        public float HintSystemRefillTimeSeconds
        {
            get
            {
                return m_hintSystemRefillTimeSeconds;
            }
        }

        public float HintSystemReminderTimeSeconds
        {
            get
            {
                return m_hintSystemReminderTimeSeconds;
            }
        }

        public float ScoreCountDurationInSeconds
        {
            get
            {
                return m_scoreCountDurationInSeconds;
            }
        }

        public float TimeBonusCountDurationInSeconds
        {
            get
            {
                return m_timeBonusCountDurationInSeconds;
            }
        }

        public float ClueFillPerSecond
        {
            get
            {
                return m_clueFillPerSecond;
            }
        }

        public int MaxClueLevel
        {
            get
            {
                return m_maxClueLevel;
            }
        }

        public int ComeBackNotificationDurationInSeconds
        {
            get
            {
                return m_comeBackNotificationDurationInSeconds;
            }
        }

        public bool AllowDialogueAutoScroll
        {
            get { return m_allowDialogueAutoScroll; }
        }

        public int GetTrainStationTutorialTimeLimit()
        {
            return m_trainStationTutorialTimeLimitExtendedGameplay;
        }

        public int GetBankVaultTutorialTimeLimit()
        {
            return m_bankVaultTutorialTimeLimitExtendedGameplay;
        }

        public int ReceiptValidationRetryLimit
        {
            get { return m_receiptValidationRetryLimit; }
        }

        public int BorderPointChallengeWaitTimeInSeconds
        {
            get { return m_borderPointChallengeWaitTimeInSeconds; }
        }

        public int FriendChallengeCoinsForWin
        {
            get { return m_friendChallengeCoinsForWin; }
        }

        public int FriendChallengeCoinsForLose
        {
            get { return m_friendChallengeCoinsForLose; }
        }

        /// <summary>
        /// Reads the "General" section plus the two hint timers from "HintSystem". Every key is
        /// read without a HasValue guard.
        /// </summary>
        private void SetGeneralData(GameDataTable serverData)
        {
            m_maximumUpgradeLevel = serverData.GetValueAs<int>("General", "MaximumUpgradeLevel");
            m_scoreCountDurationInSeconds = serverData.GetValueAs<float>("General", "ScoreCountDurationInSeconds");
            m_timeBonusCountDurationInSeconds = serverData.GetValueAs<float>("General", "TimeBonusCountDurationInSeconds");
            m_clueFillPerSecond = serverData.GetValueAs<float>("General", "ClueFillPerSecond");
            m_maxClueLevel = serverData.GetValueAs<int>("General", "MaxClueLevel");
            // The hint timers are read as whole seconds and widened to float, so a table value of
            // 5 becomes 5.0f.
            m_hintSystemRefillTimeSeconds = (float)serverData.GetValueAs<int>("HintSystem", "RefillTime");
            m_hintSystemReminderTimeSeconds = (float)serverData.GetValueAs<int>("HintSystem", "ReminderTime");
            m_comeBackNotificationDurationInSeconds = serverData.GetValueAs<int>("General", "ComeBackNotificationDurationInSeconds");
            m_receiptValidationRetryLimit = serverData.GetValueAs<int>("General", "ReceiptValidationRetryLimit");
            m_allowDialogueAutoScroll = serverData.GetValueAs<bool>("General", "AllowDialogueAutoScroll");
            m_trainStationTutorialTimeLimitExtendedGameplay = serverData.GetValueAs<int>("General", "TrainStationTutorialTimeLimitExtendedGameplay");
            m_bankVaultTutorialTimeLimitExtendedGameplay = serverData.GetValueAs<int>("General", "BankVaultTutorialTimeLimitExtendedGameplay");
            m_borderPointChallengeWaitTimeInSeconds = serverData.GetValueAs<int>("General", "BorderPointChallengeWaitTimeInSeconds");
            m_friendChallengeCoinsForWin = serverData.GetValueAs<int>("General", "FriendChallengeCoinsForWin");
            m_friendChallengeCoinsForLose = serverData.GetValueAs<int>("General", "FriendChallengeCoinsForLose");
        }

        public bool CountDownRewardEnabled
        {
            get
            {
                return m_countDownRewardEnabled;
            }
        }

        public int CountDownRewardDurationInMinutes
        {
            get
            {
                return m_countDownRewardDurationInMinutes;
            }
        }

        public int NumberOfCountDownRewards
        {
            get
            {
                return m_numberOfCountDownRewards;
            }
        }

        /// <summary>
        /// Reads the enable flag, the duration and the reward count, then rebuilds the reward list
        /// from keys RewardType1, RewardAmount1 up to the count.
        /// </summary>
        private void SetCountDownRewardData(GameDataTable serverData)
        {
            m_countDownRewardEnabled = serverData.GetValueAs<bool>("CountDownReward", "Enabled");
            m_countDownRewardDurationInMinutes = serverData.GetValueAs<int>("CountDownReward", "DurationInMinutes");
            m_numberOfCountDownRewards = serverData.GetValueAs<int>("CountDownReward", "NumberOfRewards");

            // Cleared so the list reflects only this table; the loop then appends in index order.
            m_countDownRewards.Clear();
            for (int index = 1; index <= m_numberOfCountDownRewards; index++)
            {
                try
                {
                    string rewardTypeString = serverData.GetValueAs<string>("CountDownReward", "RewardType" + index);
                    // Enum.Parse matches names case-sensitively and throws ArgumentException for
                    // an unknown name, which the catch below turns into a skipped reward.
                    CountDownRewardType rewardType = (CountDownRewardType)Enum.Parse(typeof(CountDownRewardType), rewardTypeString);
                    // RewardIndex is zero-based while the key suffix is one-based: keys ending in
                    // 3 give RewardIndex 2.
                    CountDownReward reward = new CountDownReward
                    {
                        RewardIndex = index - 1,
                        RewardType = rewardType,
                        RewardAmount = serverData.GetValueAs<int>("CountDownReward", "RewardAmount" + index),
                    };
                    m_countDownRewards.Add(reward);
                }
                catch (Exception)
                {
                    // Only the failing reward is dropped; later rewards still load, so list
                    // positions shift down past the gap.
                    Belviro.Logging.LogError("SettingData: Failed to parse countdown reward number " + index);
                }
            }
        }

        /// <summary>
        /// Wraps the index around the stored rewards so the sequence repeats. With 10 rewards,
        /// index 12 returns the third entry (position 2). Negative indexes and an empty list log an
        /// error and return null.
        /// </summary>
        public CountDownReward FindCountDownReward(int index)
        {
            if (index < 0)
            {
                Belviro.Logging.LogError("SettingData: FindCountDownReward: index out of bounds (" + index + ")");
                return null;
            }

            if (m_countDownRewards.Count == 0)
            {
                Belviro.Logging.LogError("SettingData: FindCountDownReward: m_countDownRewards.Count == 0");
                return null;
            }

            // If parsing dropped rewards, the modulus uses the smaller Count: with 8 stored, index
            // 12 gives position 4.
            int realIndex = (index % m_countDownRewards.Count);
            return m_countDownRewards[realIndex];
        }

        public float MinimumLoadTimeInSeconds
        {
            get
            {
                return m_minimumLoadTimeInSeconds;
            }
        }

        public int NumberOfTips
        {
            get
            {
                return m_numberOfTips;
            }
        }

        /// <summary>
        /// Tips are hidden everywhere when the server flag is set, otherwise only on devices whose
        /// name exactly matches a listed name.
        /// </summary>
        public bool ShouldShowTips()
        {
            if (m_shouldHideTipsOnAllDevices)
            {
                return false;
            }

            // Unity's name for the current GPU; the comparison below is ordinal and
            // case-sensitive.
            string deviceName = SystemInfo.graphicsDeviceName;
            for (int index = 0; index < m_numberOfHideTipsGraphicsDevices; index++)
            {
                if (m_hideTipsOnGraphicsDeviceList[index] == deviceName)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the device names from keys with a three-digit suffix, then the tip count. The
        /// device list is appended to, not cleared.
        /// </summary>
        private void SetTipData(GameDataTable serverData)
        {
            m_minimumLoadTimeInSeconds = serverData.GetValueAs<float>("Tips", "MinimumLoadTimeInSeconds");

            m_shouldHideTipsOnAllDevices = serverData.GetValueAs<bool>("Tips", "HideTipsOnAllDevices");
            m_numberOfHideTipsGraphicsDevices = serverData.GetValueAs<int>("Tips", "NumberOfHideTipsGraphicsDevices");
            for (int index = 1; index <= m_numberOfHideTipsGraphicsDevices; index++)
            {
                // The {0:000} format pads to three digits: index 7 reads
                // "HideTipsOnGraphicsDevice_007".
                string deviceNameWithSuffix = serverData.GetValueAs<string>("Tips", string.Format("HideTipsOnGraphicsDevice_{0:000}", index));
                m_hideTipsOnGraphicsDeviceList.Add(deviceNameWithSuffix);
            }

            m_numberOfTips = serverData.GetValueAs<int>("Tips", "NumberOfLoadingHints");
            // A zero or negative count is only logged here; GetTipText later returns an empty
            // string and IncrementTipTextIndex keeps resetting the index to 0.
            if (m_numberOfTips <= 0)
            {
                Logging.LogError("SettingData: m_numberOfTips = " + m_numberOfTips);
            }
        }

        /// <summary>
        /// Advances the saved tip index by one and wraps it to 0 at the tip count. With 10 tips, 9
        /// becomes 10 and wraps to 0. It silently does nothing when the save game is not ready or
        /// absent.
        /// </summary>
        public void IncrementTipTextIndex()
        {
            if (!SingletonManager.IsReady<SaveGameBehaviour>())
            {
                return;
            }
            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            if (saveGame == null)
            {
                return;
            }
            int oldIndex = saveGame.LastTipIndex;
            int newIndex = 0;
            // A negative saved index, such as the -1 that GetTipText also treats as unset,
            // restarts the cycle at 0 instead of adding one.
            if (oldIndex >= 0)
            {
                newIndex = oldIndex + 1;
            }
            if (newIndex >= m_numberOfTips)
            {
                newIndex = 0;
            }

            // Written to the save game, so the tip position persists between sessions.
            saveGame.SetLastTipIndex(newIndex);
        }

        /// <summary>
        /// Returns the localised text for the saved tip index. It does not advance the index;
        /// IncrementTipTextIndex does that separately.
        /// </summary>
        public string GetTipText()
        {
            if (m_numberOfTips <= 0)
            {
                Logging.LogError("SettingData: GetTipText: m_numberOfTips = " + m_numberOfTips);
                return string.Empty;
            }

            if (!SingletonManager.IsReady<SaveGameBehaviour>())
            {
                Logging.LogError("SettingData: GetTipText: SaveGameBehaviour not ready");
                return string.Empty;
            }
            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            if (saveGame == null)
            {
                Logging.LogError("SettingData: GetTipText: Invalid savegame");
                return string.Empty;
            }
            int currentIndex = saveGame.LastTipIndex;
            // -1 marks an unset index: it is replaced by 0 and saved, so the first tip shown is
            // tip 1.
            if (currentIndex == -1)
            {
                currentIndex = 0;
                saveGame.SetLastTipIndex(currentIndex);
            }


            if (!SingletonManager.IsReady<LocalisationBehaviour>())
            {
                Logging.LogError("SettingData: GetTipText: LocalisationBehaviour not ready");
                return string.Empty;
            }
            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            // Keys are 1-based with three digits, so saved index 0 looks up "LOADING_Hint_001".
            string key = string.Format("LOADING_Hint_{0:000}", (currentIndex + 1));
            string localisedText = localisationBehaviour.GetText(key);
            // A missing translation is logged, but whatever GetText returned is still passed back
            // to the caller.
            if (string.IsNullOrEmpty(localisedText))
            {
                Logging.LogError("SettingData: GetTipText: LocalisationBehaviour failed to find key " + key);
            }

            return localisedText;
        }

        public int MaximumCappedEnergyLevel
        {
            get
            {
                return m_maximumCappedEnergyLevel;
            }
        }

        public int EnergyIncreaseSecondsPerUnit
        {
            get { return m_energyIncreaseSecondsPerUnit; }
        }

        public int EnergyStartAmount
        {
            get { return m_energyStartAmount; }
        }

        public int MaxTotalEnergy
        {
            get { return m_maxTotalEnergy; }
        }

        /// <summary>
        /// All four energy values come from the "Energy" section and are read unconditionally.
        /// </summary>
        private void SetEnergyData(GameDataTable serverData)
        {
            m_maximumCappedEnergyLevel = serverData.GetValueAs<int>("Energy", "MaximumCappedEnergyLevel");
            m_energyIncreaseSecondsPerUnit = serverData.GetValueAs<int>("Energy", "EnergyIncreaseSecondsPerUnit");
            m_energyStartAmount = serverData.GetValueAs<int>("Energy", "EnergyStartAmount");
            m_maxTotalEnergy = serverData.GetValueAs<int>("Energy", "MaxTotalEnergy");
        }

        public int PremiumCurrencyStartAmount
        {
            get { return m_premiumCurrencyStartAmount; }
        }

        public int MaxPremiumCurrency
        {
            get { return m_maxPremiumCurrency; }
        }

        /// <summary>
        /// Start amount and cap for premium currency, both from the "PremiumCurrency" section.
        /// </summary>
        private void SetPremiumCurrencyData(GameDataTable serverData)
        {
            m_premiumCurrencyStartAmount = serverData.GetValueAs<int>("PremiumCurrency", "PremiumCurrencyStartAmount");
            m_maxPremiumCurrency = serverData.GetValueAs<int>("PremiumCurrency", "MaxPremiumCurrency");
        }

        public int NumberOfShopItems
        {
            get { return m_numberOfShopItems; }
        }

        public IEnumerable<Shop.ShopItems.ShopItemData> ShopItemData
        {
            get { return m_shopItemData; }
        }

        /// <summary>
        /// Rebuilds the shop list from items 1..NumberOfShopItems. Items that fail to parse come
        /// back null and are skipped, so the stored list can be shorter than the count.
        /// </summary>
        private void SetShopData(GameDataTable serverData)
        {
            m_numberOfShopItems = serverData.GetValueAs<int>("Shop", "NumberOfShopItems");
            m_shopItemData.Clear();

            for (int index = 1; index <= m_numberOfShopItems; index++)
            {
                Shop.ShopItems.ShopItemData shopItemData = ReadShopItem(index, serverData);
                if (shopItemData != null)
                {
                    m_shopItemData.Add(shopItemData);
                }
            }
        }

        /// <summary>
        /// Reads one item from keys carrying the item number as suffix, such as "ShopItemTitle3".
        /// Any exception, including an unknown enum name, is logged with its details and turns into
        /// a null result.
        /// </summary>
        private Shop.ShopItems.ShopItemData ReadShopItem(int number, GameDataTable serverData)
        {
            try
            {
                Shop.ShopItems.ShopItemData shopItemData = new Shop.ShopItems.ShopItemData();
                shopItemData.Title = serverData.GetValueAs<string>("Shop", "ShopItemTitle" + number);
                shopItemData.TitleMixedCase = serverData.GetValueAs<string>("Shop", "ShopItemMixedTitle" + number);
                shopItemData.Description = serverData.GetValueAs<string>("Shop", "ShopItemDescription" + number);
                shopItemData.NumberOfItems = serverData.GetValueAs<int>("Shop", "ShopItemNumberOfItems" + number);
                shopItemData.Price = serverData.GetValueAs<int>("Shop", "ShopItemPrice" + number);
                shopItemData.ProductId = serverData.GetValueAs<string>("Shop", "ShopItemProductId" + number);
                shopItemData.IconSpriteName = serverData.GetValueAs<string>("Shop", "ShopItemIconSpriteName" + number);
                shopItemData.Order = serverData.GetValueAs<string>("Shop", "ShopItemOrder" + number);

                string shopSectionString = serverData.GetValueAs<string>("Shop", "ShopItemShopSection" + number);
                string paymentTypeString = serverData.GetValueAs<string>("Shop", "ShopItemPaymentType" + number);
                string bannerString = serverData.GetValueAs<string>("Shop", "ShopItemBanner" + number);
                string platformString = serverData.GetValueAs<string>("Shop", "ShopItemPlatform" + number);
                string rewardTypeString = serverData.GetValueAs<string>("Shop", "ShopItemRewardType" + number);

                // Enum.Parse is case-sensitive, so each table string must match an enum member
                // name exactly.
                shopItemData.ShopSection = (Shop.ShopSection)Enum.Parse(typeof(Shop.ShopSection), shopSectionString);
                shopItemData.ShopItemPaymentType = (Shop.ShopItemPaymentType)Enum.Parse(typeof(Shop.ShopItemPaymentType), paymentTypeString);
                shopItemData.ShopItemBanner = (Shop.ShopItemBanner)Enum.Parse(typeof(Shop.ShopItemBanner), bannerString);
                shopItemData.ValidPlatform = (Shop.ShopItemPlatform)Enum.Parse(typeof(Shop.ShopItemPlatform), platformString);
                shopItemData.RewardType = (Shop.ShopItemRewardType)Enum.Parse(typeof(Shop.ShopItemRewardType), rewardTypeString);

                shopItemData.Enabled = serverData.GetValueAs<bool>("Shop", "ShopItemEnabled" + number);
                return shopItemData;
            }
            catch (Exception ex)
            {
                Logging.LogError("SettingData: Failed to parse Shop Item number " + number + ": " + ex.ToString());
            }
            return null;
        }

        /// <summary>
        /// Ordinal, case-sensitive match on ProductId; returns the first matching item in load
        /// order, or null. Null or empty ids are rejected with an error before searching.
        /// </summary>
        public Shop.ShopItems.ShopItemData FindShopItem(string productId)
        {
            if (string.IsNullOrEmpty(productId))
            {
                Logging.LogError("SettingData: FindShopItem: Cannot look for a (null) productId");
                return null;
            }
            foreach (var shopItem in m_shopItemData)
            {
                if (string.CompareOrdinal(productId, shopItem.ProductId) == 0)
                {
                    return shopItem;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds an entry for every name in LocationNames. A section with "CluesNeededToUnlock" gets
        /// parsed values; any other gets an object with all numbers zero.
        /// </summary>
        private void SetLocationUnlockData(GameDataTable serverData)
        {
            m_locationUnlockData.Clear();

            foreach (string locationName in LocationNames)
            {
                if (serverData.HasValue(locationName, "CluesNeededToUnlock"))
                {
                    m_locationUnlockData.Add(locationName, GetLocationDataFor(serverData, locationName));
                }
                else
                {
                    m_locationUnlockData.Add(locationName, GetHiddenLocationDataFor(serverData, locationName));
                }
            }
        }

        /// <summary>
        /// EnergyCost is optional and stays 0 without the key. The track build time is read as
        /// float and cast to int, which truncates toward zero: 90.9 becomes 90.
        /// </summary>
        private LocationUnlockData GetLocationDataFor(GameDataTable serverData, string locationName)
        {
            int energyCost = 0;
            if (serverData.HasValue(locationName, "EnergyCost"))
            {
                energyCost = serverData.GetValueAs<int>(locationName, "EnergyCost");
            }

            LocationUnlockData data = new LocationUnlockData();
            data.CluesNeededToUnlock = serverData.GetValueAs<int>(locationName, "CluesNeededToUnlock");
            data.EnergyCost = energyCost;
            data.TrackBuildTimeInSeconds = (int)serverData.GetValueAs<float>(locationName, "TrackBuildTimeInSeconds");
            data.PremiumCurrencyNeededToCompleteTrackBuilding = serverData.GetValueAs<int>(locationName, "PremiumCurrencyNeededToCompleteTrackBuilding");

            return data;
        }

        /// <summary>
        /// Returns an object whose numeric fields are all zero; the table is not read for these
        /// locations.
        /// </summary>
        private LocationUnlockData GetHiddenLocationDataFor(GameDataTable serverData, string locationName)
        {
            LocationUnlockData data = new LocationUnlockData();
            return data;
        }

        /// <summary>
        /// Returns null for names outside LocationNames; every listed name has an entry once
        /// loading is done.
        /// </summary>
        public LocationUnlockData FindLocationUnlockData(string locationName)
        {
            if (!m_locationUnlockData.ContainsKey(locationName))
            {
                return null;
            }
            return m_locationUnlockData[locationName];
        }

        /// <summary>
        /// Adds upgrade lists only for locations that have level-1 upgrade data, so
        /// FindLocationUpgradeData logs and returns null for the rest.
        /// </summary>
        private void SetUpgradeData(GameDataTable serverData)
        {
            m_locationUpgradeData.Clear();

            foreach (string locationName in LocationNames)
            {
                List<LocationUpgradeData> upgradeDatas = GetUpgradeDataFor(serverData, locationName);
                if (upgradeDatas != null)
                {
                    m_locationUpgradeData.Add(locationName, upgradeDatas);
                }
            }
        }

        /// <summary>
        /// The level-1 key, "ItemsNeededToCollectClue1" (1 is appended as text), decides whether
        /// the location has upgrades. When it exists, exactly five levels are read, so keys for
        /// levels 2 to 5 must exist as well.
        /// </summary>
        private List<LocationUpgradeData> GetUpgradeDataFor(GameDataTable serverData, string locationName)
        {
            if (serverData.HasValue(locationName, "ItemsNeededToCollectClue" + 1))
            {
                List<LocationUpgradeData> upgradeDatas = new List<LocationUpgradeData>();
                upgradeDatas.Add(GetUpgradeDataFor(serverData, locationName, 1));
                upgradeDatas.Add(GetUpgradeDataFor(serverData, locationName, 2));
                upgradeDatas.Add(GetUpgradeDataFor(serverData, locationName, 3));
                upgradeDatas.Add(GetUpgradeDataFor(serverData, locationName, 4));
                upgradeDatas.Add(GetUpgradeDataFor(serverData, locationName, 5));
                return upgradeDatas;
            }
            return null;
        }

        /// <summary>
        /// LevelToLoad has no level suffix, so all five levels of a location share one scene name.
        /// Mode, challenge type and target are read per level.
        /// </summary>
        private LocationUpgradeData GetUpgradeDataFor(GameDataTable serverData, string locationName, int level)
        {
            LocationUpgradeData data = new LocationUpgradeData();
            data.LocationName = locationName;
            data.UpgradeLevel = level;
            data.ItemsNeededToCollectClue = serverData.GetValueAs<int>(locationName, "ItemsNeededToCollectClue" + level);
            data.LevelToLoadName = serverData.GetValueAs<string>(locationName, "LevelToLoad");
            data.GameMode = Belviro.EnumExtensions.Parse<HOSMediator.GameMode>(serverData.GetValueAs<string>(locationName, "GameMode" + level));
            data.ChallengeType = Belviro.EnumExtensions.Parse<RegularChallengeType>(serverData.GetValueAs<string>(locationName, "ChallengeType" + level));
            data.ChallengeTarget = serverData.GetValueAs<int>(locationName, "ChallengeTarget" + level);
            return data;
        }

        /// <summary>
        /// Upgrade levels are 1-based: level 3 maps to list index 2. Level 0 gives index -1 and
        /// level 6 gives index 5, past the five stored entries; both log an error and return null.
        /// </summary>
        public LocationUpgradeData FindLocationUpgradeData(string locationName, int upgradeLevel)
        {
            int index = upgradeLevel - 1;
            if (index < 0)
            {
                Logging.LogError("SettingData: FindLocationUpgradeData: Failed to find upgrade level " + index + " (index=" + index + ") for location " + locationName);
                return null;
            }
            if (!m_locationUpgradeData.ContainsKey(locationName))
            {
                Logging.LogError("SettingData: FindLocationUpgradeData: Failed to find location " + locationName);
                return null;
            }
            List<LocationUpgradeData> upgradeDatas = m_locationUpgradeData[locationName];
            if (index < upgradeDatas.Count)
            {
                return upgradeDatas[index];
            }

            Logging.LogError("SettingData: FindLocationUpgradeData: upgradeLevel " + index + " (index=" + index + ") out of bounds (Count == " + upgradeDatas.Count + ") in location " + locationName);
            return null;
        }

        #region Advertising

        /// <summary>
        /// Public setter allows changing the flag at run time after SetAdProviderData has validated
        /// it.
        /// </summary>
        public bool AdvertisingEnabled
        {
            get
            {
                return m_advertisingEnabled;
            }
            set
            {
                m_advertisingEnabled = value;
            }
        }

        public Dictionary<string, AdvertProviderData> AdvertisingAPIData
        {
            get
            {
                return m_advertisingAPIData;
            }
        }

        public string AdvertisingProvidersEnabled
        {
            get
            {
                return m_advertisingProvidersEnabled;
            }
        }

        public int CurrencyAddedPerAdWatch
        {
            get
            {
                return m_currencyAddedPerAdWatch;
            }
        }

        public int MaxAdvertWatchesAllowed
        {
            get
            {
                return m_maxAdvertWatchesAllowed;
            }
        }

        public int AdvertServeRetryTimeInSeconds
        {
            get
            {
                return m_advertServeRetryTimeInSeconds;
            }
        }

        public float TemporaryWaitTimeUntilVideoIsWatched
        {
            get { return m_temporaryWaitTimeUntilVideoIsWatched; }
            set { m_temporaryWaitTimeUntilVideoIsWatched = value; }
        }

        public float AdvertResetTimeInHours
        {
            get { return m_advertResetTimeInHours; }
            set { m_advertResetTimeInHours = value; }
        }

        public int RoundsPlayedTillAdvert
        {
            get { return m_roundsPlayedTillAdvert; }
            set { m_roundsPlayedTillAdvert = value; }
        }

        public string LocationReachedForAdvert
        {
            get { return m_locationReachedForAdvert; }
            set { m_locationReachedForAdvert = value; }
        }

        public int UpgradedUserExtraRounds
        {
            get { return m_UpgradedUserExtraRounds; }
            set { m_UpgradedUserExtraRounds = value; }
        }

        public bool InterstitialShowAgainIfNotCompletedWatch
        {
            get { return m_interstitialShowAgainIfNotCompletedWatch; }
        }

        public int IAPAmnestyPeriodInMinutes
        {
            get { return m_iapAmnestyPeriodInMinutes; }
        }

        public bool DisableAdsOnAnyIAP
        {
            get { return true; }
        }

        /// <summary>
        /// Reads flags and the provider list, builds per-provider key data for the current
        /// platform, reads the remaining numbers, then turns ads off if no provider data was built.
        /// The dictionary is replaced on each call.
        /// </summary>
        private void SetAdProviderData(GameDataTable serverData)
        {
            m_advertisingEnabled = serverData.GetValueAs<bool>("Advertising", "Enabled");
            m_interstitialShowAgainIfNotCompletedWatch = serverData.GetValueAs<bool>("Advertising", "InterstitialShowAgainIfNotCompletedWatch");
            m_iapAmnestyPeriodInMinutes = serverData.GetValueAs<int>("Advertising", "IAPAmnestyPeriodInMinutes");
            m_disableAdsOnAnyIAP = serverData.GetValueAs<bool>("Advertising", "DisableAdsOnAnyIAP");

            m_advertisingProvidersEnabled = serverData.GetValueAs<string>("Advertising", "EnableProviders");

            // An empty provider list falls back to a single built-in provider name and forces ads
            // on; the validation below can still switch them off again.
            if (string.IsNullOrEmpty(m_advertisingProvidersEnabled))
            {
                Logging.LogWarning("SettingData: Advertising: Couldn't find a startup list/Debug mode, setting Fuseboxx on by default...");
                m_advertisingProvidersEnabled = "Fuseboxx";
                m_advertisingEnabled = true;
            }

            /* Initialize */
            Logging.Log("Advertising SettingData: Adverts enabled: '" + m_advertisingProvidersEnabled + "'");
            // Split on commas without trimming; each name is trimmed below, so "A, B" yields
            // providers "A" and "B".
            string[] splitProviders = m_advertisingProvidersEnabled.Split(',');
            m_advertisingAPIData = new Dictionary<string, AdvertProviderData>();

            /* Get keys */
            ProviderDevices device = ProviderDevicesHelper.GetDevice();
            foreach (var providerString in splitProviders)
            {
                /* Create provider setup data */
                AdvertProviderData data = new AdvertProviderData();
                data.Name = providerString.Trim();

                /* Get API keys */
                if (Application.platform == RuntimePlatform.Android)
                {
                    if (device == ProviderDevices.Kindle)
                    {
                        data.APIKey = serverData.GetValueAs<string>(data.Name, "APIKey_Kindle");
                        data.AdSpaceID = serverData.GetValueAs<string>(data.Name, "AdSpace_Kindle");
                    }
                    else
                    {
                        data.APIKey = serverData.GetValueAs<string>(data.Name, "APIKey_Android");
                        data.AdSpaceID = serverData.GetValueAs<string>(data.Name, "AdSpace_Android");
                    }
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    data.APIKey = serverData.GetValueAs<string>(data.Name, "APIKey_iOS");
                    data.AdSpaceID = serverData.GetValueAs<string>(data.Name, "AdSpace_iOS");
                }
                else
                {
                    // On any platform other than Android or iPhone, no provider is stored, which
                    // leaves the dictionary empty.
                    continue;
                }

                /* Store data from setup */
                if (m_advertisingAPIData.ContainsKey(data.Name))
                {
                    m_advertisingAPIData[data.Name] = data;
                }
                else
                {
                    m_advertisingAPIData.Add(data.Name, data);
                }

                Logging.Log("Advertising SettingData: Added '" + data.Name + "', AdSpace: " + data.AdSpaceID);
            }

            m_currencyAddedPerAdWatch = serverData.GetValueAs<int>("Advertising", "CurrencyAddedPerAdWatch");
            m_maxAdvertWatchesAllowed = serverData.GetValueAs<int>("Advertising", "MaxAdvertWatchesAllowed");
            m_roundsPlayedTillAdvert = serverData.GetValueAs<int>("Advertising", "RoundsPlayedTillAdvert");
            m_locationReachedForAdvert = serverData.GetValueAs<string>("Advertising", "LocationReachedForAdvert");
            m_UpgradedUserExtraRounds = serverData.GetValueAs<int>("Advertising", "UpgradedUserExtraRounds");

            m_temporaryWaitTimeUntilVideoIsWatched = serverData.GetValueAs<float>("Advertising", "TemporaryWaitTimeUntilVideoIsWatched");
            m_advertServeRetryTimeInSeconds = serverData.GetValueAs<int>("Advertising", "AdvertServeRetryTimeInSeconds");
            m_advertResetTimeInHours = serverData.GetValueAs<float>("Advertising", "AdvertAllocationResetTimeInHours");

            /* Validation */
            if (m_advertisingEnabled)
            {
                if (m_advertisingAPIData == null ||
                    m_advertisingAPIData.Count == 0)
                {
                    m_advertisingEnabled = false;
                    Logging.LogWarning("Advertising SettingData: Settings stated Ads enabled, however no ad provider was specified. Check gamedata settings");
                }
            }

            // Debug builds replace the server retry time with 10 seconds, after the table value
            // has been read.
            if (Debug.isDebugBuild)
            {
                m_advertServeRetryTimeInSeconds = 10;
            }

            // Log
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Advertising SettingData:");
            sb.AppendLine("\tAdverts enabled: " + m_advertisingEnabled);
            sb.AppendLine("\tLoad Providers: " + m_advertisingProvidersEnabled);
            sb.AppendLine("\tCurrency Per watch: " + m_currencyAddedPerAdWatch);
            sb.AppendLine("\tMax watches: " + m_maxAdvertWatchesAllowed);
            sb.AppendLine("\tRounds until available: " + m_roundsPlayedTillAdvert);
            sb.AppendLine("\tLocation unlock point: " + m_locationReachedForAdvert);

            Logging.Log(sb.ToString());
        }

        #endregion


        /// <summary>
        /// Each mode setter clears its list and loads a single ENG entry.
        /// </summary>
        private void SetGameModeData(GameDataTable serverData)
        {
            SetComboModeData(serverData);
            SetChainReactionModeData(serverData);
            SetSelectionModeData(serverData);
            SetCascadeModeData(serverData);
        }

        /// <summary>
        /// Cleared and filled with the six border locations in fixed order; Dictionary.Add would
        /// throw if a name repeated.
        /// </summary>
        private void SetBorderPointTaskData(GameDataTable serverData)
        {
            m_borderPointTaskData.Clear();

            m_borderPointTaskData.Add("ENG_border", GetBorderPointTaskDataFor(serverData, "ENG_border"));
            m_borderPointTaskData.Add("FRA_border", GetBorderPointTaskDataFor(serverData, "FRA_border"));
            m_borderPointTaskData.Add("SPA_border", GetBorderPointTaskDataFor(serverData, "SPA_border"));
            m_borderPointTaskData.Add("MOR_border", GetBorderPointTaskDataFor(serverData, "MOR_border"));
            m_borderPointTaskData.Add("EGY_border", GetBorderPointTaskDataFor(serverData, "EGY_border"));
            m_borderPointTaskData.Add("ITA_border", GetBorderPointTaskDataFor(serverData, "ITA_border"));
        }

        private BorderPointTaskData GetBorderPointTaskDataFor(GameDataTable serverData, string locationName)
        {
            BorderPointTaskData data = new BorderPointTaskData
            {
                LocationName = locationName,
                PremiumCurrencyNeededToAutoComplete = serverData.GetValueAs<int>(locationName, "PremiumCurrencyNeededToAutoComplete"),
                NumberOfFriendsNeeded = serverData.GetValueAs<int>(locationName, "NumberOfFriendsNeeded"),
            };

            data.BorderPointChallenges = new List<BorderPointChallengeData>();
            // Challenge keys are 1-based with two digits: loop index 0 reads
            // "ChallengeLocationName01", "ChallengeTarget01" and so on.
            int numberOfChallenges = serverData.GetValueAs<int>(locationName, "NumberOfChallenges");
            for (int index = 0; index < numberOfChallenges; index++)
            {
                BorderPointChallengeData challengeData = new BorderPointChallengeData
                {
                    LocationName = serverData.GetValueAs<string>(locationName, string.Format("ChallengeLocationName{0:00}", (index + 1))),
                    GameMode = Belviro.EnumExtensions.Parse<HOSMediator.GameMode>(serverData.GetValueAs<string>(locationName, string.Format("ChallengeGameMode{0:00}", (index + 1)))),
                    ChallengeType = Belviro.EnumExtensions.Parse<RegularChallengeType>(serverData.GetValueAs<string>(locationName, string.Format("ChallengeType{0:00}", (index + 1)))),
                    ChallengeTarget = serverData.GetValueAs<int>(locationName, string.Format("ChallengeTarget{0:00}", (index + 1))),
                    ChallengeTimeLimit = serverData.GetValueAs<int>(locationName, string.Format("ChallengeTimeLimit{0:00}", (index + 1))),
                };
                data.BorderPointChallenges.Add(challengeData);
            }

            return data;
        }

        /// <summary>
        /// Unknown location names, including every non-border location, log an error and return
        /// null.
        /// </summary>
        public BorderPointTaskData FindBorderPointTaskData(string locationName)
        {
            if (!m_borderPointTaskData.ContainsKey(locationName))
            {
                Logging.LogError("SettingData: FindBorderPointTaskData: Failed to find location " + locationName);
                return null;
            }
            return m_borderPointTaskData[locationName];
        }

        /// <summary>
        /// Loads 46 scenes in a fixed order: six for ENG and eight for each other country. That
        /// order is the index used by GetDialogueSceneConditionData(int), so inserting a scene
        /// shifts every later index.
        /// </summary>
        private void SetDialogueSceneConditionData(GameDataTable serverData)
        {
            m_dialogueConditionData.Clear();

            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ENG_BankVault_SC03"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ENG_BankVault_SC04"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ENG_TowerLondon_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ENG_TowerLondon_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ENG_TowerLondon_SC03"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ENG_Outro"));

            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "FRA_Intro"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "FRA_Chateau_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "FRA_Chateau_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "FRA_CookerySchool_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "FRA_CookerySchool_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "FRA_Vineyard_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "FRA_Vineyard_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "FRA_Outro"));

            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "SPA_Intro"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "SPA_Garden_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "SPA_Garden_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "SPA_ButterflyHouse_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "SPA_ButterflyHouse_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "SPA_Seaside_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "SPA_Seaside_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "SPA_Outro"));

            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "MOR_Intro"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "MOR_Market_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "MOR_Market_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "MOR_Oasis_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "MOR_Oasis_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "MOR_Hotel_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "MOR_Hotel_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "MOR_Outro"));

            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "EGY_Intro"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "EGY_Tent_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "EGY_Tent_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "EGY_NileBoat_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "EGY_NileBoat_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "EGY_Museum_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "EGY_Museum_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "EGY_Outro"));

            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ITA_Intro"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ITA_ArtistStudio_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ITA_ArtistStudio_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ITA_CityVenice_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ITA_CityVenice_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ITA_GelatoCafe_SC01"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ITA_GelatoCafe_SC02"));
            m_dialogueConditionData.Add(GetDialogueSceneConditionData(serverData, "ITA_Outro"));
        }

        /// <summary>
        /// Every scene name is its own table section holding the same seven keys.
        /// </summary>
        private DialogueSceneConditionData GetDialogueSceneConditionData(GameDataTable serverData, string sceneName)
        {
            DialogueSceneConditionData data = new DialogueSceneConditionData();
            data.SceneName = sceneName;
            data.PlayWhenLocationIsFullyUnlocked = serverData.GetValueAs<bool>(sceneName, "PlayWhenLocationIsFullyUnlocked");
            data.PlayWhenLocationIsUnlockedWithClues = serverData.GetValueAs<bool>(sceneName, "PlayWhenLocationIsUnlockedWithClues");
            data.LocationName = serverData.GetValueAs<string>(sceneName, "LocationName");
            data.PlayWhenCluePiecesAreReceived = serverData.GetValueAs<int>(sceneName, "PlayWhenCluePiecesAreReceived");
            data.LevelToLoadName = serverData.GetValueAs<string>(sceneName, "LevelToLoadName");
            data.TakesPlaceOnMap = serverData.GetValueAs<bool>(sceneName, "TakesPlaceOnMap");
            return data;
        }

        /// <summary>
        /// Index 0 is "ENG_BankVault_SC03" and index 45 is "ITA_Outro"; anything outside 0..Count-1
        /// returns null.
        /// </summary>
        public DialogueSceneConditionData GetDialogueSceneConditionData(int index)
        {
            if (index < 0 || index >= m_dialogueConditionData.Count)
            {
                return null;
            }

            return m_dialogueConditionData[index];
        }

        /// <summary>
        /// Only the ENG combo data is loaded, under the identifier "ENG_Combo".
        /// </summary>
        private void SetComboModeData(GameDataTable serverData)
        {
            m_comboModeData.Clear();
            m_comboModeData.Add(GetComboModeData(serverData, "ENG_Combo"));
        }

        private ComboModeData GetComboModeData(GameDataTable serverData, string identifier)
        {
            ComboModeData data = new ComboModeData();
            data.Identifier = identifier;
            data.TimeTapPenalty = serverData.GetValueAs<int>(identifier, "TimeTapPenalty");
            data.BaseScore = serverData.GetValueAs<int>(identifier, "BaseScore");
            data.ComboScore = serverData.GetValueAs<int>(identifier, "ComboScore");
            data.ComboLimit = serverData.GetValueAs<int>(identifier, "ComboLimit");
            data.ComboTimeSeconds = serverData.GetValueAs<int>(identifier, "ComboTimeSeconds");
            data.TimeRemainingBonusPerSecond = serverData.GetValueAs<int>(identifier, "TimeRemainingBonusPerSecond");
            data.RoundTimeLimitSeconds1 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds1");
            data.RoundTimeLimitSeconds2 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds2");
            data.RoundTimeLimitSeconds3 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds3");
            data.RoundTimeLimitSeconds4 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds4");
            data.RoundTimeLimitSeconds5 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds5");
            return data;
        }

        /// <summary>
        /// Builds the identifier from the country prefix: "ENG" looks up "ENG_Combo". Other
        /// prefixes find nothing and return null.
        /// </summary>
        public ComboModeData FindComboModeData(string countryIdentifier)
        {
            string identifier = countryIdentifier + "_Combo";
            foreach (var data in m_comboModeData)
            {
                if (data.Identifier == identifier)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the ENG chain reaction data is loaded, under "ENG_Chain".
        /// </summary>
        private void SetChainReactionModeData(GameDataTable serverData)
        {
            m_chainReactionModeData.Clear();
            m_chainReactionModeData.Add(GetChainReactionModeData(serverData, "ENG_Chain"));
        }

        private ChainReactionModeData GetChainReactionModeData(GameDataTable serverData, string identifier)
        {
            ChainReactionModeData data = new ChainReactionModeData();
            data.Identifier = identifier;
            data.TimeTapPenalty = serverData.GetValueAs<int>(identifier, "TimeTapPenalty");
            data.BaseScore = serverData.GetValueAs<int>(identifier, "BaseScore");
            data.ComboScore = serverData.GetValueAs<int>(identifier, "ComboScore");
            data.ComboLimit = serverData.GetValueAs<int>(identifier, "ComboLimit");
            data.FirstItemTimeSeconds = serverData.GetValueAs<int>(identifier, "FirstItemTimeSeconds");
            data.ItemTimeDropSeconds = serverData.GetValueAs<float>(identifier, "ItemTimeDropSeconds");
            data.TimeRemainingBonusPerSecond = serverData.GetValueAs<int>(identifier, "TimeRemainingBonusPerSecond");
            data.RoundTimeLimitSeconds1 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds1");
            data.RoundTimeLimitSeconds2 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds2");
            data.RoundTimeLimitSeconds3 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds3");
            data.RoundTimeLimitSeconds4 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds4");
            data.RoundTimeLimitSeconds5 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds5");
            return data;
        }

        /// <summary>
        /// "ENG" looks up "ENG_Chain"; any other prefix returns null.
        /// </summary>
        public ChainReactionModeData FindChainReactionModeData(string countryIdentifier)
        {
            string identifier = countryIdentifier + "_Chain";
            foreach (var data in m_chainReactionModeData)
            {
                if (data.Identifier == identifier)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the ENG selection data is loaded, under "ENG_Selection".
        /// </summary>
        private void SetSelectionModeData(GameDataTable serverData)
        {
            m_selectionModeData.Clear();
            m_selectionModeData.Add(GetSelectionModeData(serverData, "ENG_Selection"));
        }

        private SelectionModeData GetSelectionModeData(GameDataTable serverData, string identifier)
        {
            SelectionModeData data = new SelectionModeData();
            data.Identifier = identifier;
            data.BaseScore = serverData.GetValueAs<int>(identifier, "BaseScore");
            data.TimeItemAwardedSeconds = serverData.GetValueAs<int>(identifier, "TimeItemAwardedSeconds");
            data.TimeTapPenalty = serverData.GetValueAs<int>(identifier, "TimeTapPenalty");
            data.BigScore = serverData.GetValueAs<int>(identifier, "BigScore");
            data.ComboScore = serverData.GetValueAs<int>(identifier, "ComboScore");
            data.ComboLimit = serverData.GetValueAs<int>(identifier, "ComboLimit");
            data.TimeRemainingBonusPerSecond = serverData.GetValueAs<int>(identifier, "TimeRemainingBonusPerSecond");
            data.RoundTimeLimitSeconds1 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds1");
            data.RoundTimeLimitSeconds2 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds2");
            data.RoundTimeLimitSeconds3 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds3");
            data.RoundTimeLimitSeconds4 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds4");
            data.RoundTimeLimitSeconds5 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds5");
            data.ItemTypeToFind1 = serverData.GetValueAs<string>(identifier, "ItemTypeToFind1");
            data.ItemTypeToFind2 = serverData.GetValueAs<string>(identifier, "ItemTypeToFind2");
            data.ItemTypeToFind3 = serverData.GetValueAs<string>(identifier, "ItemTypeToFind3");
            data.ItemTypeToFind4 = serverData.GetValueAs<string>(identifier, "ItemTypeToFind4");
            data.ScoreProbability = serverData.GetValueAs<float>(identifier, "ScoreProbability");
            data.BigScoreProbability = serverData.GetValueAs<float>(identifier, "BigScoreProbability");
            data.TimeProbability = serverData.GetValueAs<float>(identifier, "TimeProbability");
            data.ComboProbability = serverData.GetValueAs<float>(identifier, "ComboProbability");
            return data;
        }

        /// <summary>
        /// "ENG" looks up "ENG_Selection"; any other prefix returns null.
        /// </summary>
        public SelectionModeData FindSelectionModeData(string countryIdentifier)
        {
            string identifier = countryIdentifier + "_Selection";
            foreach (var data in m_selectionModeData)
            {
                if (data.Identifier == identifier)
                {
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Only the ENG cascade data is loaded, under "ENG_Cascade".
        /// </summary>
        private void SetCascadeModeData(GameDataTable serverData)
        {
            m_cascadeModeData.Clear();
            m_cascadeModeData.Add(GetCascadeModeData(serverData, "ENG_Cascade"));
        }

        private CascadeModeData GetCascadeModeData(GameDataTable serverData, string identifier)
        {
            CascadeModeData data = new CascadeModeData();
            data.Identifier = identifier;
            data.BaseScore = serverData.GetValueAs<int>(identifier, "BaseScore");
            data.TimeItemAwardedSeconds = serverData.GetValueAs<int>(identifier, "TimeItemAwardedSeconds");
            data.TimeTapPenalty = serverData.GetValueAs<int>(identifier, "TimeTapPenalty");
            data.BigScore = serverData.GetValueAs<int>(identifier, "BigScore");
            data.SuperScore = serverData.GetValueAs<int>(identifier, "SuperScore");
            data.PremiumCurrencyAmountAwarded = serverData.GetValueAs<int>(identifier, "PremiumCurrencyAmountAwarded");
            data.TimeRemainingBonusPerSecond = serverData.GetValueAs<int>(identifier, "TimeRemainingBonusPerSecond");
            data.RoundTimeLimitSeconds1 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds1");
            data.RoundTimeLimitSeconds2 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds2");
            data.RoundTimeLimitSeconds3 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds3");
            data.RoundTimeLimitSeconds4 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds4");
            data.RoundTimeLimitSeconds5 = serverData.GetValueAs<int>(identifier, "RoundTimeLimitSeconds5");
            data.SubItemType = serverData.GetValueAs<string>(identifier, "SubItemType");
            data.ScoreProbability = serverData.GetValueAs<float>(identifier, "ScoreProbability");
            data.BigScoreProbability = serverData.GetValueAs<float>(identifier, "BigScoreProbability");
            data.TimeProbability = serverData.GetValueAs<float>(identifier, "TimeProbability");
            data.SuperScoreProbability = serverData.GetValueAs<float>(identifier, "SuperScoreProbability");
            data.PremiumCurrencyProbability = serverData.GetValueAs<float>(identifier, "PremiumCurrencyProbability");
            return data;
        }

        /// <summary>
        /// "ENG" looks up "ENG_Cascade"; any other prefix returns null.
        /// </summary>
        public CascadeModeData FindCascadeModeData(string countryIdentifier)
        {
            string identifier = countryIdentifier + "_Cascade";
            foreach (var data in m_cascadeModeData)
            {
                if (data.Identifier == identifier)
                {
                    return data;
                }
            }
            return null;
        }

        public int HOSNarratorMinItemCountForChainReaction
        {
            get { return m_minItemCountForChainReaction; }
        }

        public List<HOSNarratorLine> HOSNarratorLines
        {
            get { return m_hosNarratorLines; }
        }

        public HOSNarratorLine ToadItemNarratorLine
        {
            get { return m_toadItemNarratorLine; }
        }

        /// <summary>
        /// Rebuilds the narrator lines from keys NamedText1/ItemNumber1 up to NumberOfLines,
        /// mapping each to its game event. It then rebuilds the fixed toad line.
        /// </summary>
        private void SetHOSNarratorData(GameDataTable serverData)
        {
            m_numberOfLines = serverData.GetValueAs<int>("HOSNarrator", "NumberOfLines");
            m_minItemCountForChainReaction = serverData.GetValueAs<int>("HOSNarrator", "MinItemCountForChainReaction");

            m_hosNarratorLines.Clear();

            // A failure inside one iteration is caught and logged, so a bad line is skipped and
            // the rest still load.
            for (int index = 1; index <= m_numberOfLines; index++)
            {
                try
                {
                    HOSNarratorLine line = new HOSNarratorLine
                    {
                        NamedText = serverData.GetValueAs<string>("HOSNarrator", "NamedText" + index),
                        ItemNumber = serverData.GetValueAs<int>("HOSNarrator", "ItemNumber" + index),
                    };

                    // The line number comes from the named-text key itself. For example,
                    // "HOS_Narrator7" maps to NarratorLine001 + 6. A key that doesn't fit this pattern
                    // throws, and only that line is skipped.
                    string rawNumberText = line.NamedText.Replace("HOS_Narrator", string.Empty);
                    int rawNumber = int.Parse(rawNumberText);
                    // This relies on the Narrator event values being consecutive from NarratorLine001.
                    HOSNarratorLineEvent gameEvent = (HOSNarratorLineEvent)((int)HOSNarratorLineEvent.NarratorLine001 + (rawNumber - 1));
                    line.GameEvent = gameEvent;
                    m_hosNarratorLines.Add(line);
                }
                catch (Exception ex)
                {
                    Logging.LogError("SettingData: SetHOSNarratorData: " + "Unexpected error: " + ex.ToString());
                }
            }

            // The toad line is always rebuilt, even if every table line failed, with fixed text,
            // item number 0 and its own event.
            m_toadItemNarratorLine = new HOSNarratorLine
            {
                NamedText = "GUI_BlueToadFound",
                ItemNumber = 0,
                GameEvent = HOSNarratorLineEvent.NarratorLineToadItem,
            };
        }

        public bool ShouldShowFacebookUpsell()
        {
            return m_shouldShowFacebookUpsell;
        }

        public int GetFacebookUpsellShowFrequency()
        {
            return m_facebookUpsellShowFrequency;
        }

        /// <summary>
        /// Reads both upsell values from the "FacebookUpsell" section; the getters above return
        /// them unchanged.
        /// </summary>
        private void SetFacebookUpsellData(GameDataTable serverData)
        {
            m_shouldShowFacebookUpsell = serverData.GetValueAs<bool>("FacebookUpsell", "ShouldShow");
            m_facebookUpsellShowFrequency = serverData.GetValueAs<int>("FacebookUpsell", "ShowFrequency");
        }

        public PowerUpData GetPowerUpData()
        {
            return m_powerUpData;
        }

        /// <summary>
        /// Builds a new PowerUpData from the "PowerUps" section, replacing any earlier object.
        /// </summary>
        private void SetPowerUpData(GameDataTable serverData)
        {
            m_powerUpData = new PowerUpData()
            {
                TimeFreezeTimeInSeconds = serverData.GetValueAs<int>("PowerUps", "TimeFreezeTimeInSeconds"),
                HyperWatsonChargeTimeInSeconds = serverData.GetValueAs<int>("PowerUps", "HyperWatsonChargeTimeInSeconds"),
                HyperWatsonTimeBetweenPrints = serverData.GetValueAs<float>("PowerUps", "HyperWatsonTimeBetweenPrints"),
                CleanerSweepMultiplier = serverData.GetValueAs<float>("PowerUps", "CleanerSweepMultiplier"),
                ExtraTimeInSeconds = serverData.GetValueAs<int>("PowerUps", "ExtraTimeInSeconds"),
                TimeForScoreReplacementType = serverData.GetValueAs<string>("PowerUps", "TimeForScoreReplacementType"),
                BoostedComboLimit = serverData.GetValueAs<int>("PowerUps", "BoostedComboLimit"),
                HeadStartInitialComboValue = serverData.GetValueAs<int>("PowerUps", "HeadStartInitialComboValue"),
                TimeFreezeStartupNumber = serverData.GetValueAs<int>("PowerUps", "TimeFreezeStartupNumber"),
                HyperWatsonStartupNumber = serverData.GetValueAs<int>("PowerUps", "HyperWatsonStartupNumber"),
                CleanerSweepStartupNumber = serverData.GetValueAs<int>("PowerUps", "CleanerSweepStartupNumber"),
                ExtraTimeStartupNumber = serverData.GetValueAs<int>("PowerUps", "ExtraTimeStartupNumber"),
                TimeForScoreStartupNumber = serverData.GetValueAs<int>("PowerUps", "TimeForScoreStartupNumber"),
                BoostedComboStartupNumber = serverData.GetValueAs<int>("PowerUps", "BoostedComboStartupNumber"),
                HeadStartStartupNumber = serverData.GetValueAs<int>("PowerUps", "HeadStartStartupNumber")
            };
        }

        /// <summary>
        /// Plain value holder. The timings and multipliers tune each power-up, and the
        /// StartupNumber fields hold one count per power-up.
        /// </summary>
        public class PowerUpData
        {
            public int TimeFreezeTimeInSeconds;
            public int HyperWatsonChargeTimeInSeconds;

            public float HyperWatsonTimeBetweenPrints;
            public float CleanerSweepMultiplier;

            public int ExtraTimeInSeconds;

            public string TimeForScoreReplacementType;

            public int BoostedComboLimit;
            public int HeadStartInitialComboValue;

            // Powerups startup number
            public int TimeFreezeStartupNumber;
            public int HyperWatsonStartupNumber;
            public int CleanerSweepStartupNumber;
            public int ExtraTimeStartupNumber;
            public int TimeForScoreStartupNumber;
            public int BoostedComboStartupNumber;
            public int HeadStartStartupNumber;
        }

        /// <summary>
        /// Highscores maps location name to score for this NPC and only holds locations that had a
        /// score key.
        /// </summary>
        public class NPCProfileData
        {
            public string NamedTextName;
            public int Index;
            public System.Guid UserId;
            public Dictionary<string, int> Highscores = new Dictionary<string, int>();

            /// <summary>
            /// Returns null rather than 0 for a location with no score, so callers can tell a
            /// missing score from a score of zero.
            /// </summary>
            public int? GetHighscoreFor(string location)
            {
                if (Highscores.ContainsKey(location))
                {
                    return Highscores[location];
                }
                else
                {
                    return null;
                }
            }
        }

        public class LocationUnlockData
        {
            public string LocationName;
            public int CluesNeededToUnlock;
            public int EnergyCost;
            public int TrackBuildTimeInSeconds;
            public int PremiumCurrencyNeededToCompleteTrackBuilding;
        }

        public class LocationUpgradeData
        {
            public string LocationName;
            public int UpgradeLevel;
            public string LevelToLoadName;
            public HOSMediator.GameMode GameMode;
            public int ItemsNeededToCollectClue;
            public RegularChallengeType ChallengeType;
            public int ChallengeTarget;
        }

        public class BorderPointChallengeData
        {
            public string LocationName;
            public HOSMediator.GameMode GameMode;
            public RegularChallengeType ChallengeType;
            public int ChallengeTarget;
            public int ChallengeTimeLimit;
        }

        public class BorderPointTaskData
        {
            public string LocationName;
            public int PremiumCurrencyNeededToAutoComplete;
            public int NumberOfFriendsNeeded;
            /// <summary>
            /// In table order: element 0 came from the "...01" keys.
            /// </summary>
            public List<BorderPointChallengeData> BorderPointChallenges;
        }

        /// <summary>
        /// Parsed from table strings by name in the upgrade and border point loaders, so member
        /// names must match the table text.
        /// </summary>
        public enum RegularChallengeType
        {
            /// <summary>
            /// The player is being challenged on the number on items that they can find (e.g 50 items)
            /// </summary>
            Items,
            /// <summary>
            /// The player is being challenged on the number of points they can score during the round (e.g 50,000 score)
            /// </summary>
            Score,
            /// <summary>
            /// The player is being challenged on the multiplier they can reach in Chain Reaction mode (e.g Multiplier level 10)
            /// Only relevant in Chain Reaction mode.
            /// </summary>
            Multiplier,
            /// <summary>
            /// The player is being challenged to clean up all the items on screen before the round ends (e.g Leave nothing behind)
            /// Only relevant in Chain Reaction mode.
            /// </summary>
            CleanSweep
        }

        /// <summary>
        /// Member order sets the numeric values that ProbabilityIndex multiplies; reordering would
        /// change which table probabilities each ability reads.
        /// </summary>
        public enum PlayerAbility
        {
            Good,
            Medium,
            Bad
        }

        /// <summary>
        /// Member order and count feed ChallengeValueIndex; the loader fills values in this order.
        /// </summary>
        public enum CharacterChallengeType
        {
            Score,
            Items,
        }

        /// <summary>
        /// Easy must stay first: only Easy stores minimum values, and the Medium and Hard minimums
        /// are taken from the level just below.
        /// </summary>
        public enum CharacterChallengeLevel
        {
            Easy,
            Medium,
            Hard
        }

        /// <summary>
        /// Upper bounds, inclusive, used by GetPlayerAbility: scores up to BadScoreThreshold count
        /// as Bad, then up to MediumScoreThreshold as Medium.
        /// </summary>
        public class PlayerCategorisationData
        {
            public int BadScoreThreshold;
            public int MediumScoreThreshold;
        }

        /// <summary>
        /// The lists are flat arrays indexed by ProbabilityIndex and ChallengeValueIndex.
        /// ChallengeMinValues holds only the Easy block, so it is one third the length of
        /// ChallengeMaxValues.
        /// </summary>
        public class CharacterChallengeData
        {
            public int ChallengerCount;
            public List<string> Challengers;
            public int MinTimeBeforeNewChallengeInMinutes;
            public int MaxTimeBeforeNewChallengeInMinutes;
            public int ChallengeRemoveTimeInMinutes;
            public List<float> ChallengeProbabilites;

            public List<int> ChallengeMinValues;
            public List<int> ChallengeMaxValues;
        }

        /// <summary>
        /// With thresholds 1000 and 5000, a score of 1000 is Bad, 1001 is Medium and 5001 is Good.
        /// The Bad test comes first, so if the table made the Bad threshold larger, no score would
        /// be Medium.
        /// </summary>
        public PlayerAbility GetPlayerAbility(int averageScore)
        {
            if (averageScore <= m_playerCategorisationData.BadScoreThreshold)
            {
                return PlayerAbility.Bad;
            }
            if (averageScore <= m_playerCategorisationData.MediumScoreThreshold)
            {
                return PlayerAbility.Medium;
            }
            return PlayerAbility.Good;
        }

        private void SetPlayerCategorisationData(GameDataTable serverData)
        {
            m_playerCategorisationData = new PlayerCategorisationData()
            {
                BadScoreThreshold = serverData.GetValueAs<int>("PlayerCategorisation", "BadScoreThreshold"),
                MediumScoreThreshold = serverData.GetValueAs<int>("PlayerCategorisation", "MediumScoreThreshold"),
            };
        }

        /// <summary>
        /// Row-major index with one row per ability: Good=0, Medium=1, Bad=2, and levels Easy=0,
        /// Medium=1, Hard=2. Bad with Hard gives 2 * 3 + 2 = 8, the ninth probability.
        /// </summary>
        private int ProbabilityIndex(PlayerAbility playerAbility, CharacterChallengeLevel challengeLevel)
        {
            int abilityId = (int)playerAbility;
            int levelId = (int)challengeLevel;
            int numLevels = System.Enum.GetNames(typeof(CharacterChallengeLevel)).Length;

            int probabilityIndex = abilityId * numLevels + levelId;

            return probabilityIndex;
        }

        /// <summary>
        /// Row-major over level, then type, then mode. With M playable modes, Medium, Items and
        /// mode value g give 1 * 2 * M + 1 * M + g = 3M + g. Using the mode value directly assumes
        /// Unchanged sorts after every playable mode, and the assert in SetCharacterChallengeData
        /// checks this.
        /// </summary>
        private int ChallengeValueIndex(CharacterChallengeLevel challengeLevel, CharacterChallengeType challengeType, HOSMediator.GameMode gameMode)
        {
            int levelId = (int)challengeLevel;
            int typeId = (int)challengeType;
            int gameId = (int)gameMode;

            int numChallengeTypes = System.Enum.GetNames(typeof(CharacterChallengeType)).Length;
            // Unchanged is not a mode to play, so it has no challenge values.
            int numModes = System.Enum.GetNames(typeof(HOSMediator.GameMode)).Length - 1;

            int challengeValueIndex = levelId * numChallengeTypes * numModes + typeId * numModes + gameId;

            return challengeValueIndex;
        }

        /// <summary>
        /// Reads the three timing values, then fills the flat probability and challenge value lists
        /// in exactly the nested order the index helpers assume.
        /// </summary>
        private void SetCharacterChallengeData(GameDataTable serverData)
        {
            m_characterChallengeData = new CharacterChallengeData()
            {
                MinTimeBeforeNewChallengeInMinutes = serverData.GetValueAs<int>("CharacterChallenges", "MinTimeBeforeNewChallengeInMinutes"),
                MaxTimeBeforeNewChallengeInMinutes = serverData.GetValueAs<int>("CharacterChallenges", "MaxTimeBeforeNewChallengeInMinutes"),
                ChallengeRemoveTimeInMinutes = serverData.GetValueAs<int>("CharacterChallenges", "ChallengeRemoveTimeInMinutes"),
            };

            // Fill in probabilites
            m_characterChallengeData.ChallengeProbabilites = new List<float>();
            // Enum.GetValues yields members in value order, which makes the appended position
            // equal ProbabilityIndex.
            foreach (PlayerAbility ability in Enum.GetValues(typeof(PlayerAbility)))
            {
                foreach (CharacterChallengeLevel level in Enum.GetValues(typeof(CharacterChallengeLevel)))
                {
                    // Keys are built from enum names, for example
                    // "BadPlayer_HardChallenge_Probability", so renaming a member changes the key
                    // it reads.
                    float prob = serverData.GetValueAs<float>("CharacterChallenges", string.Format("{0}Player_{1}Challenge_Probability", ability, level));
                    m_characterChallengeData.ChallengeProbabilites.Add(prob);

                    int idx = ProbabilityIndex(ability, level);
                    // Checks that the value just appended sits at the index the lookup methods
                    // will compute.
                    DebugUtils.Assert(m_characterChallengeData.ChallengeProbabilites.Count == idx + 1, "Something went wrong with the indexing of ChallengeProbabilities!");
                }
            }

            // Fill in challenge values
            m_characterChallengeData.ChallengeMinValues = new List<int>();
            m_characterChallengeData.ChallengeMaxValues = new List<int>();
            foreach (CharacterChallengeLevel level in Enum.GetValues(typeof(CharacterChallengeLevel)))
            {
                foreach (CharacterChallengeType type in Enum.GetValues(typeof(CharacterChallengeType)))
                {
                    foreach (HOSMediator.GameMode mode in Enum.GetValues(typeof(HOSMediator.GameMode)))
                    {
                        // Unchanged is not played, so it gets no values; this matches the "- 1" in
                        // ChallengeValueIndex.
                        if (mode == HOSMediator.GameMode.Unchanged)
                        {
                            continue;
                        }

                        // Key example: "HardChallenge_Score_Max_" followed by the mode's enum
                        // name.
                        int maxChallengeValue = serverData.GetValueAs<int>("CharacterChallenges", string.Format("{0}Challenge_{1}_Max_{2}", level, type, mode));
                        m_characterChallengeData.ChallengeMaxValues.Add(maxChallengeValue);

                        // We only need Min for Easy step, the others can be deducued in code
                        if (level == CharacterChallengeLevel.Easy)
                        {
                            int minChallengeValue = serverData.GetValueAs<int>("CharacterChallenges", string.Format("{0}Challenge_{1}_Min_{2}", level, type, mode));
                            m_characterChallengeData.ChallengeMinValues.Add(minChallengeValue);
                        }

                        // Fails when the mode values do not line up with the skipped Unchanged,
                        // which is how a mismatch between fill order and index formula would
                        // surface.
                        int idx = ChallengeValueIndex(level, type, mode);
                        DebugUtils.Assert(m_characterChallengeData.ChallengeMaxValues.Count == idx + 1, "Something went wrong with the indexing of ChallengeValues!");
                    }
                }
            }
        }

        /// <summary>
        /// Picks a random target between the level's minimum and maximum, both inclusive. For
        /// Medium and Hard the minimum is the maximum of the level below, so the ranges step up
        /// without gaps.
        /// </summary>
        public int GetCharacterChallengeTarget(CharacterChallengeLevel challengeLevel, CharacterChallengeType challengeType, HOSMediator.GameMode gameMode)
        {
            int idx = ChallengeValueIndex(challengeLevel, challengeType, gameMode);
            int maxChallengeValue = m_characterChallengeData.ChallengeMaxValues[idx];

            int minChallengeValue = 0;
            switch(challengeLevel)
            {
                case CharacterChallengeLevel.Easy:
                    {
                        // Look up the min value of the challenge from the table
                        int easyIdx = idx;
                        // Easy entries occupy the first block of the flat layout, where levelId is
                        // 0, so the same index is valid in the shorter min list.
                        minChallengeValue = m_characterChallengeData.ChallengeMinValues[easyIdx];
                        break;
                    }
                case CharacterChallengeLevel.Medium:
                    {
                        // The min value is the max value of the level below
                        int easyIdx = ChallengeValueIndex(CharacterChallengeLevel.Easy, challengeType, gameMode);
                        minChallengeValue = m_characterChallengeData.ChallengeMaxValues[easyIdx];
                        break;
                    }
                case CharacterChallengeLevel.Hard:
                    {
                        // The min value is the max value of the level below
                        int mediumIdx = ChallengeValueIndex(CharacterChallengeLevel.Medium, challengeType, gameMode);
                        minChallengeValue = m_characterChallengeData.ChallengeMaxValues[mediumIdx];
                        break;
                    }
            }

            // Unity's integer Random.Range excludes its upper bound, hence the + 1 to make the
            // maximum reachable.
            int target = UnityEngine.Random.Range(minChallengeValue, maxChallengeValue + 1);

            if (challengeType == CharacterChallengeType.Score)
            {
                // Round the score target to nearest 10000
                int roundingValue = 10000;
                // CeilToInt rounds upward to the next multiple: 23456 / 10000 = 2.3456, ceiling 3,
                // giving 30000; an exact 20000 stays 20000.
                target = UnityEngine.Mathf.CeilToInt((float)target / (float)roundingValue) * roundingValue;
            }

            return target;
        }

        /// <summary>
        /// Builds cumulative thresholds in Hard, Medium, Easy order and compares one random draw
        /// against them.
        /// </summary>
        public CharacterChallengeLevel GetCharacterChallengeLevelForPlayerAbility(PlayerAbility playerAbility)
        {
            float probHard = m_characterChallengeData.ChallengeProbabilites[ProbabilityIndex(playerAbility, CharacterChallengeLevel.Hard)];
            float probMedium = m_characterChallengeData.ChallengeProbabilites[ProbabilityIndex(playerAbility, CharacterChallengeLevel.Medium)];
            float probEasy = m_characterChallengeData.ChallengeProbabilites[ProbabilityIndex(playerAbility, CharacterChallengeLevel.Easy)];

            // With Hard 0.2, Medium 0.3 and Easy 0.5, the thresholds are 0.2, 0.5 and 1.0.
            float thresholdHard = probHard;
            float thresholdMedium = thresholdHard + probMedium;
            float thresholdEasy = thresholdMedium + probEasy;

            // Normalise the thresholds, so that if they don't add up to 1.0 (because of human error or whatever),
            // at least the probabilites will still be relative to each other, even if they don't add up to 100%
            thresholdHard /= thresholdEasy;
            thresholdMedium /= thresholdEasy;
            thresholdEasy /= thresholdEasy;

            DebugUtils.Assert(Mathf.Abs(thresholdEasy - 1.0f) < 0.01f, "Challenge probability thresholds don't add up to 100%");

            // The float overload of Random.Range includes both ends, so r can equal 1.0, which
            // still falls through to Easy.
            float r = UnityEngine.Random.Range(0.0f, 1.0f);
            if (r < thresholdHard)
            {
                return CharacterChallengeLevel.Hard;
            }
            else if (r < thresholdMedium)
            {
                return CharacterChallengeLevel.Medium;
            }
            else
            {
                return CharacterChallengeLevel.Easy;
            }
        }

        /// <summary>
        /// The stored value is a whole number of minutes, returned widened to float.
        /// </summary>
        public float GetChallengeRemoveTimeInMinutes()
        {
            return m_characterChallengeData.ChallengeRemoveTimeInMinutes;
        }

        public int GetMinTimeBeforeNewChallengeInMinutes()
        {
            return m_characterChallengeData.MinTimeBeforeNewChallengeInMinutes;
        }

        public int GetMaxTimeBeforeNewChallengeInMinutes()
        {
            return m_characterChallengeData.MaxTimeBeforeNewChallengeInMinutes;
        }

        /// <summary>
        /// The field initialisers hold only until GetComboModeData, which assigns every field from
        /// the table.
        /// </summary>
        public class ComboModeData
        {
            public string Identifier = string.Empty;
            public int TimeTapPenalty = 1;
            public int BaseScore = 500;
            public int ComboScore = 500;
            public int ComboLimit = 5;
            public int ComboTimeSeconds = 5;
            public int TimeRemainingBonusPerSecond = 100;

            public int RoundTimeLimitSeconds1 = 60;
            public int RoundTimeLimitSeconds2 = 75;
            public int RoundTimeLimitSeconds3 = 90;
            public int RoundTimeLimitSeconds4 = 105;
            public int RoundTimeLimitSeconds5 = 120;

            /// <summary>
            /// Levels 1 to 5 map to the matching field; any other level returns 0 seconds. Level 3
            /// returns RoundTimeLimitSeconds3, 90 unless the table changed it.
            /// </summary>
            public int GetRoundTimeLimitSeconds(int upgradeLevel)
            {
                switch (upgradeLevel)
                {
                    case 1:
                        return RoundTimeLimitSeconds1;
                    case 2:
                        return RoundTimeLimitSeconds2;
                    case 3:
                        return RoundTimeLimitSeconds3;
                    case 4:
                        return RoundTimeLimitSeconds4;
                    case 5:
                        return RoundTimeLimitSeconds5;
                }
                return 0;
            }
        }

        /// <summary>
        /// GetChainReactionModeData assigns every field from the table, replacing these initial
        /// values.
        /// </summary>
        public class ChainReactionModeData
        {
            public string Identifier = string.Empty;
            public int TimeTapPenalty = 1;
            public int BaseScore = 500;
            public int ComboScore = 500;
            public int ComboLimit = 5;
            public int FirstItemTimeSeconds = 5;
            public float ItemTimeDropSeconds = 1.0f;
            public int TimeRemainingBonusPerSecond = 100;

            public int RoundTimeLimitSeconds1 = 60;
            public int RoundTimeLimitSeconds2 = 75;
            public int RoundTimeLimitSeconds3 = 90;
            public int RoundTimeLimitSeconds4 = 105;
            public int RoundTimeLimitSeconds5 = 120;

            /// <summary>
            /// Same mapping as the combo mode: levels 1 to 5 pick a field, anything else yields 0.
            /// </summary>
            public int GetRoundTimeLimitSeconds(int upgradeLevel)
            {
                switch (upgradeLevel)
                {
                    case 1:
                        return RoundTimeLimitSeconds1;
                    case 2:
                        return RoundTimeLimitSeconds2;
                    case 3:
                        return RoundTimeLimitSeconds3;
                    case 4:
                        return RoundTimeLimitSeconds4;
                    case 5:
                        return RoundTimeLimitSeconds5;
                }
                return 0;
            }
        }

        /// <summary>
        /// GetSelectionModeData assigns every field from the table, replacing these initial values.
        /// </summary>
        public class SelectionModeData
        {
            public string Identifier = string.Empty;
            public int BaseScore = 500;
            public int TimeItemAwardedSeconds = 10;
            public int TimeTapPenalty = 1;
            public int BigScore = 3000;
            public int ComboScore = 500;
            public int ComboLimit = 5;
            public int TimeRemainingBonusPerSecond = 100;

            public int RoundTimeLimitSeconds1 = 60;
            public int RoundTimeLimitSeconds2 = 75;
            public int RoundTimeLimitSeconds3 = 90;
            public int RoundTimeLimitSeconds4 = 105;
            public int RoundTimeLimitSeconds5 = 120;

            public string ItemTypeToFind1 = "Multiplier";
            public string ItemTypeToFind2 = "Big Score";
            public string ItemTypeToFind3 = "Score";
            public string ItemTypeToFind4 = "Time";

            /// <summary>
            /// The initial probabilities sum to 1.0 (0.3 + 0.3 + 0.2 + 0.2).
            /// </summary>
            public float ScoreProbability = 0.3f;
            public float BigScoreProbability = 0.3f;
            public float TimeProbability = 0.2f;
            public float ComboProbability = 0.2f;

            /// <summary>
            /// Levels 1 to 5 pick a field, anything else yields 0.
            /// </summary>
            public int GetRoundTimeLimitSeconds(int upgradeLevel)
            {
                switch (upgradeLevel)
                {
                    case 1:
                        return RoundTimeLimitSeconds1;
                    case 2:
                        return RoundTimeLimitSeconds2;
                    case 3:
                        return RoundTimeLimitSeconds3;
                    case 4:
                        return RoundTimeLimitSeconds4;
                    case 5:
                        return RoundTimeLimitSeconds5;
                }
                return 0;
            }
        }

        /// <summary>
        /// GetCascadeModeData assigns every field from the table, replacing these initial values.
        /// </summary>
        public class CascadeModeData
        {
            public string Identifier = string.Empty;
            public int BaseScore = 500;
            public int TimeItemAwardedSeconds = 20;
            public int TimeTapPenalty = 1;
            public int BigScore = 3000;
            public int SuperScore = 500;
            public int PremiumCurrencyAmountAwarded = 5;
            public int TimeRemainingBonusPerSecond = 200;

            public int RoundTimeLimitSeconds1 = 60;
            public int RoundTimeLimitSeconds2 = 75;
            public int RoundTimeLimitSeconds3 = 90;
            public int RoundTimeLimitSeconds4 = 105;
            public int RoundTimeLimitSeconds5 = 120;

            public string SubItemType = "Score";

            /// <summary>
            /// The initial probabilities sum to 1.0 (0.25 + 0.23 + 0.25 + 0.22 + 0.05).
            /// </summary>
            public float ScoreProbability = 0.25f;
            public float BigScoreProbability = 0.23f;
            public float TimeProbability = 0.25f;
            public float SuperScoreProbability = 0.22f;
            public float PremiumCurrencyProbability = 0.05f;

            /// <summary>
            /// Levels 1 to 5 pick a field, anything else yields 0.
            /// </summary>
            public int GetRoundTimeLimitSeconds(int upgradeLevel)
            {
                switch (upgradeLevel)
                {
                    case 1:
                        return RoundTimeLimitSeconds1;
                    case 2:
                        return RoundTimeLimitSeconds2;
                    case 3:
                        return RoundTimeLimitSeconds3;
                    case 4:
                        return RoundTimeLimitSeconds4;
                    case 5:
                        return RoundTimeLimitSeconds5;
                }
                return 0;
            }
        }

        /// <summary>
        /// One record per dialogue scene, filled from the section named after the scene and reached
        /// by position through GetDialogueSceneConditionData(int).
        /// </summary>
        public class DialogueSceneConditionData
        {
            public string SceneName;
            public bool PlayWhenLocationIsFullyUnlocked;
            public bool PlayWhenLocationIsUnlockedWithClues;
            public string LocationName;
            public int PlayWhenCluePiecesAreReceived;
            public string LevelToLoadName;
            public bool TakesPlaceOnMap;
        }
    }
}
