/*
 * Defines thirteen game event enums, each tagged with GameEventEnum, and every member has an
 * explicit number, so a member keeps its value when others are added or reordered. The numbering
 * leaves gaps, and in one enum the members are not declared in numeric order, so code cannot
 * assume the values are contiguous or sorted. Some names appear in more than one enum with
 * different numbers, so a value is only meaningful together with its enum type. Every enum has a
 * member at 0, and a default-initialised field of that type holds that member.
 */
using Belviro.GameEvents;

namespace HSecrets
{
    [GameEventEnum]
    public enum DialogueSceneGameEvent
    {
        NONE = 0,
        DialogueSceneStarted = 1,
        DialogueSceneFinished = 2,
        DialogueLine_01_A = 5,
        DialogueLine_01_B = 6,
        DialogueLine_02_A = 7,
        DialogueLine_02_B = 8,
        DialogueLine_03_A = 9,
        DialogueLine_03_B = 10,
        DialogueLine_04_A = 11,
        DialogueLine_04_B = 12,
        DialogueLine_05_A = 13,
        DialogueLine_05_B = 14,
        DialogueLine_06_A = 15,
        DialogueLine_06_B = 16,
        DialogueLine_07_A = 17,
        DialogueLine_07_B = 18,
        DialogueLine_08_A = 19,
        DialogueLine_08_B = 20,
        DialogueLine_09_A = 21,
        DialogueLine_09_B = 22,
        DialogueLine_10_A = 23,
        DialogueLine_10_B = 24,
        DialogueLine_11_A = 25,
        DialogueLine_11_B = 26,
        DialogueLine_12_A = 27,
        DialogueLine_12_B = 28,
        DialogueLine_13_A = 29,
        DialogueLine_13_B = 30,
        DialogueLine_14_A = 31,
        DialogueLine_14_B = 32,
        DialogueLine_15_A = 33,
        DialogueLine_15_B = 34,
        DialogueLine_16_A = 35,
        DialogueLine_16_B = 36,
        DialogueLine_17_A = 37,
        DialogueLine_17_B = 38,
        DialogueLine_18_A = 39,
        DialogueLine_18_B = 40,
        DialogueLine_19_A = 41,
        DialogueLine_19_B = 42,
        /// <summary>
        /// These two members are declared before 80 and 81 but hold 240 and 241, so declaration
        /// order differs from numeric order; Enum.GetValues returns them sorted by value.
        /// </summary>
        PlayerDialogueCharacterTyped = 240,
        PlayerDialogueEndOfText = 241,
        /// <summary>
        /// Values 80 and 81 sit between the dialogue lines and 240, which leaves 43 to 79 and 82 to
        /// 239 unused.
        /// </summary>
        ToadButtonPressed = 80,
        NextLineBegins = 81,
    }
    
    /// <summary>
    /// From 1 to 24, round-flow events come in Started/Finished pairs on consecutive numbers, with
    /// Started on the odd number; for example, GivingScoreStarted is 17 and GivingScoreFinished is
    /// 18.
    /// </summary>
    [GameEventEnum]
    public enum HOSGameEvent
    {
        GenericButtonPressed = 0,
        WaitingForRoundStartStarted = 1,
        WaitingForRoundStartFinished = 2,
        PlayingGameStarted = 3,
        PlayingGameFinished = 4,
        ShowingResultsStarted = 5,
        ShowingResultsFinished = 6,
        CorrectItemClicked = 7,
        WrongItemClicked = 8,
        InRoundScoreAwarded = 9,
        ComboIncreased = 10,
        ComboTimedOut = 11,
        RoundTimedOut = 12,
        GivingTimeBonusStarted = 13,
        GivingTimeBonusFinished = 14,
        RoundAnticipationStarted = 15,
        RoundAnticipationFinished = 16,
        GivingScoreStarted = 17,
        GivingScoreFinished = 18,
        GivingCluesStarted = 19,
        GivingCluesFinished = 20,
        ShowLeaderboardStarted = 21,
        ShowLeaderboardFinished = 22,
        CluesUnlockStarted = 23,
        CluesUnlockFinished = 24,
        ItemTimedOut = 25,
        CluePieceChallengeFailed = 26,
        CharacterChallengePassed = 27,
        CharacterChallengeFailed = 28,
        /// <summary>
        /// Values 29 to 31 are unused, and the two timer alerts take 32 and 33.
        /// </summary>
        Timer10SecondsLeftAlert = 32,
        Timer20SecondsLeftAlert = 33,
        /// <summary>
        /// From here the values fall into separate blocks: 80 to 84 plus 88, 112 to 114, and 128 to
        /// 132. Values 85 to 87 are unused.
        /// </summary>
        CoinAwarded = 80,
        TimeHitsCorner = 81,
        BubblePop = 82,
        TimeItemFound = 83,
        SuperScoreItemFound = 84,
        CoinItemFound = 88,
        TimeFreezeStarted = 112,
        TimeFreezeFinished = 113,
        TimeFreezePercentageComplete = 114,
        ShopPopupStarted = 128,
        ShopPopupFinished = 129,
        ShopPremiumCurrencyButtonPressed = 130,
        /// <summary>
        /// MapGameEvent has members with the same two names at 97 and 98, so these cannot be
        /// matched to those by number.
        /// </summary>
        SUB_Tutorial_CluePieceChallenge = 131,
        SUB_Tutorial_PowerUpIntro = 132,
    }
    
    /// <summary>
    /// Each NarratorLineNNN equals NNN minus one, so NarratorLine001 is 0 and NarratorLine100 is
    /// 99. The remaining members start at 512, leaving 100 to 511 unused.
    /// </summary>
    [GameEventEnum]
    public enum HOSNarratorLineEvent
    {
        NarratorLine001 = 0,
        NarratorLine002 = 1,
        NarratorLine003 = 2,
        NarratorLine004 = 3,
        NarratorLine005 = 4,
        NarratorLine006 = 5,
        NarratorLine007 = 6,
        NarratorLine008 = 7,
        NarratorLine009 = 8,
        NarratorLine010 = 9,
        NarratorLine011 = 10,
        NarratorLine012 = 11,
        NarratorLine013 = 12,
        NarratorLine014 = 13,
        NarratorLine015 = 14,
        NarratorLine016 = 15,
        NarratorLine017 = 16,
        NarratorLine018 = 17,
        NarratorLine019 = 18,
        NarratorLine020 = 19,
        NarratorLine021 = 20,
        NarratorLine022 = 21,
        NarratorLine023 = 22,
        NarratorLine024 = 23,
        NarratorLine025 = 24,
        NarratorLine026 = 25,
        NarratorLine027 = 26,
        NarratorLine028 = 27,
        NarratorLine029 = 28,
        NarratorLine030 = 29,
        NarratorLine031 = 30,
        NarratorLine032 = 31,
        NarratorLine033 = 32,
        NarratorLine034 = 33,
        NarratorLine035 = 34,
        NarratorLine036 = 35,
        NarratorLine037 = 36,
        NarratorLine038 = 37,
        NarratorLine039 = 38,
        NarratorLine040 = 39,
        NarratorLine041 = 40,
        NarratorLine042 = 41,
        NarratorLine043 = 42,
        NarratorLine044 = 43,
        NarratorLine045 = 44,
        NarratorLine046 = 45,
        NarratorLine047 = 46,
        NarratorLine048 = 47,
        NarratorLine049 = 48,
        NarratorLine050 = 49,
        NarratorLine051 = 50,
        NarratorLine052 = 51,
        NarratorLine053 = 52,
        NarratorLine054 = 53,
        NarratorLine055 = 54,
        NarratorLine056 = 55,
        NarratorLine057 = 56,
        NarratorLine058 = 57,
        NarratorLine059 = 58,
        NarratorLine060 = 59,
        NarratorLine061 = 60,
        NarratorLine062 = 61,
        NarratorLine063 = 62,
        NarratorLine064 = 63,
        NarratorLine065 = 64,
        NarratorLine066 = 65,
        NarratorLine067 = 66,
        NarratorLine068 = 67,
        NarratorLine069 = 68,
        NarratorLine070 = 69,
        NarratorLine071 = 70,
        NarratorLine072 = 71,
        NarratorLine073 = 72,
        NarratorLine074 = 73,
        NarratorLine075 = 74,
        NarratorLine076 = 75,
        NarratorLine077 = 76,
        NarratorLine078 = 77,
        NarratorLine079 = 78,
        NarratorLine080 = 79,
        NarratorLine081 = 80,
        NarratorLine082 = 81,
        NarratorLine083 = 82,
        NarratorLine084 = 83,
        NarratorLine085 = 84,
        NarratorLine086 = 85,
        NarratorLine087 = 86,
        NarratorLine088 = 87,
        NarratorLine089 = 88,
        NarratorLine090 = 89,
        NarratorLine091 = 90,
        NarratorLine092 = 91,
        NarratorLine093 = 92,
        NarratorLine094 = 93,
        NarratorLine095 = 94,
        NarratorLine096 = 95,
        NarratorLine097 = 96,
        NarratorLine098 = 97,
        NarratorLine099 = 98,
        NarratorLine100 = 99,
        NarratorLineToadItem = 512,
        NewHighScore = 513,
        TimeUp = 514,
        CleanSweep = 515,
        OhCrumpets = 516,
    }
    
    /// <summary>
    /// Contiguous from 0 to 4 with no gaps.
    /// </summary>
    [GameEventEnum]
    public enum HintGameEvent
    {
        WatsonAppears = 0,
        PawPrintsStarted = 1,
        PawPrintsFinished = 2,
        TargetWoof = 3,
        TargetTapped = 4,
    }
    
    /// <summary>
    /// Values are sparse: 2 to 9, 13, 16 to 19, 21 to 28, 30, 57 to 79 and 85 to 95 are unused.
    /// </summary>
    [GameEventEnum]
    public enum MapGameEvent
    {
        DialogGenericButtonPressed = 0,
        DialogCloseButtonPressed = 1,
        BuyMoreEnergyStarted = 10,
        BuyMoreEnergyFinished = 11,
        EnergyIncreased = 12,
        MapShopPopupStarted = 14,
        MapShopPopupFinished = 15,
        PremiumCurrencyIncreased = 20,
        UnlockingCluePieceTrail = 29,
        UnlockingLockUnlocking = 31,
        LockedLockWobble = 32,
        GenericMapInfoBoxOpens = 33,
        GenericMapInfoBoxCloses = 34,
        /// <summary>
        /// Each country's navigation pair has Started on an odd number and Ended one above it: ENG
        /// is 35/36, FRA 37/38, SPA 39/40 and MOR 41/42.
        /// </summary>
        MapNavigationENGStarted = 35,
        MapNavigationENGEnded = 36,
        MapNavigationFRAStarted = 37,
        MapNavigationFRAEnded = 38,
        MapNavigationSPAStarted = 39,
        MapNavigationSPAEnded = 40,
        MapNavigationMORStarted = 41,
        MapNavigationMOREnded = 42,
        TrackBuildingStarted = 43,
        TrackBuildingFinished = 44,
        TrainAnimationAboutToStart = 45,
        TrainBecameVisible = 46,
        TrainBecameHidden = 47,
        UnlockLocationParticles = 48,
        DialogEnergyButtonPressed = 49,
        DialogPremiumCurrencyButtonPressed = 50,
        GenericMapStarted = 51,
        StartMapMusic = 52,
        /// <summary>
        /// EGY and ITA continue the same odd/even pairing at 53 to 56, after the other map events
        /// at 43 to 52.
        /// </summary>
        MapNavigationEGYStarted = 53,
        MapNavigationEGYEnded = 54,
        MapNavigationITAStarted = 55,
        MapNavigationITAEnded = 56,
        StopBorderPointMessage = 80,
        /// <summary>
        /// Border messages take 81 to 84 in the order ENG, FRA, MOR, SPA, which differs from the
        /// navigation order, where SPA comes before MOR.
        /// </summary>
        MAP_BorderMessage_ENG = 81,
        MAP_BorderMessage_FRA = 82,
        MAP_BorderMessage_MOR = 83,
        MAP_BorderMessage_SPA = 84,
        OtherGenericButtonPressed = 96,
        SUB_Tutorial_CluePieceChallenge = 97,
        SUB_Tutorial_PowerUpIntro = 98,
        MAP_ReplayStory = 99,
    }
    
    /// <summary>
    /// General narrator comments use 0 to 5 and unlock events use 10 to 34; 6 to 9 and 29 are
    /// unused.
    /// </summary>
    [GameEventEnum]
    public enum NarratorGameEvent
    {
        FirstEverCluePiece = 0,
        AnotherCluePiece = 1,
        PlayerPerformedWell = 2,
        PlayerReturnedToTheGame = 3,
        GeneralComment = 4,
        PlayerReachedTopOfLeaderboard = 5,
        LocationUnlockedBankVault = 10,
        LocationUnlockedTowerOfLondon = 11,
        LocationUnlockedBorderEngland = 12,
        /// <summary>
        /// After England's three location members (10 to 12), each country starts with its
        /// CountryUnlocked member, followed by its locations and its border; for example, France
        /// runs 13, 14, 15, 16 and Spain runs 17 to 20.
        /// </summary>
        CountryUnlockedFrance = 13,
        LocationUnlockedCookerySchool = 14,
        LocationUnlockedVineyard = 15,
        LocationUnlockedBorderFrance = 16,
        CountryUnlockedSpain = 17,
        LocationUnlockedButterflyHouse = 18,
        LocationUnlockedBeach = 19,
        LocationUnlockedBorderSpain = 20,
        CountryUnlockedMorocco = 21,
        LocationUnlockedOasis = 22,
        LocationUnlockedHotel = 23,
        LocationUnlockedBorderMorocco = 24,
        CountryUnlockedEgypt = 25,
        LocationUnlockedNileBoat = 26,
        LocationUnlockedMuseum = 27,
        LocationUnlockedBorderEgypt = 28,
        CountryUnlockedItaly = 30,
        LocationUnlockedCityVenice = 31,
        LocationUnlockedGelatoCafe = 32,
        LocationUnlockedBorderItaly = 33,
        PreviouslyOnTheEnigmaExpress = 34,
    }
    
    /// <summary>
    /// Per-location track messages take 0 to 14, ordered alphabetically by full name, first by
    /// country code and then by location; 15 to 18 are unused.
    /// </summary>
    [GameEventEnum]
    public enum RustyGameEvent
    {
        MAP_TrackCompleteMessage_ENG_bankVault = 0,
        MAP_TrackCompleteMessage_ENG_border = 1,
        MAP_TrackCompleteMessage_ENG_towerLondon = 2,
        MAP_TrackCompleteMessage_FRA_border = 3,
        MAP_TrackCompleteMessage_FRA_chateau = 4,
        MAP_TrackCompleteMessage_FRA_cookerySchool = 5,
        MAP_TrackCompleteMessage_FRA_vineyard = 6,
        MAP_TrackCompleteMessage_MOR_border = 7,
        MAP_TrackCompleteMessage_MOR_hotel = 8,
        MAP_TrackCompleteMessage_MOR_market = 9,
        MAP_TrackCompleteMessage_MOR_oasis = 10,
        MAP_TrackCompleteMessage_SPA_beach = 11,
        MAP_TrackCompleteMessage_SPA_border = 12,
        MAP_TrackCompleteMessage_SPA_butterflyHouse = 13,
        MAP_TrackCompleteMessage_SPA_garden = 14,
        /// <summary>
        /// Each Generic_LineNN equals NN plus 18, so Line01 is 19 and Line08 is 26.
        /// </summary>
        MAP_TrackCompleteMessage_Generic_Line01 = 19,
        MAP_TrackCompleteMessage_Generic_Line02 = 20,
        MAP_TrackCompleteMessage_Generic_Line03 = 21,
        MAP_TrackCompleteMessage_Generic_Line04 = 22,
        MAP_TrackCompleteMessage_Generic_Line05 = 23,
        MAP_TrackCompleteMessage_Generic_Line06 = 24,
        MAP_TrackCompleteMessage_Generic_Line07 = 25,
        MAP_TrackCompleteMessage_Generic_Line08 = 26,
        TracksBeingBuildRandomComment = 80,
        /// <summary>
        /// This is the highest value in the enum; 27 to 79 and 81 to 254 are unused.
        /// </summary>
        StopAnyRustyAudio = 255,
    }
    
    /// <summary>
    /// Contiguous from 0 to 7. Each fade has Start and End members on consecutive numbers: FadeOut
    /// is 4/5 and FadeIn is 6/7.
    /// </summary>
    [GameEventEnum]
    public enum MessageBoxManagerGameEvents 
    {
        Initialise = 0,
        ShowMessageBox = 1,
        HideMessageBox = 2,
        AllMessageBoxesHidden = 3,
        StartFadeOut = 4,
        EndFadeOut = 5,
        StartFadeIn = 6,
        EndFadeIn = 7,
    }
    
    /// <summary>
    /// Press, success and failure take 0, 1 and 2 with no gaps.
    /// </summary>
    [GameEventEnum]
    public enum ShareGameEvent
    {
        ShareButtonPressed = 0,
        ShareSucceeded = 1,
        ShareFailed = 2,
    }
    
    /// <summary>
    /// Contiguous from 0 to 8. The names mix casing, with ScreenStartFadeDown alongside
    /// ScreenStartFadeup and ScreenEndFadeup, so a case-sensitive Enum.Parse needs these exact
    /// spellings.
    /// </summary>
    [GameEventEnum]
    public enum SceneManagerGameEvents
    {
        ScreenEnter = 0,
        ScreenExit = 1,
        ScreenStartFadeDown = 2,
        ScreenStartLevelLoad = 3,
        ScreenStartAssetBundlesLoad = 4,
        ScreenStartFadeup = 5,
        ScreenEndFadeup = 6,
        ScreenLoadingIconShow = 7,
        ScreenLoadingIconHide = 8,
    }
    
    /// <summary>
    /// Contiguous from 0 to 4: the three volume adjustments come first, then pause and unpause.
    /// </summary>
    [GameEventEnum]
    public enum SettingsGameEvents
    {
        AdjustMusicVolume = 0,
        AdjustSoundEffectsVolume = 1,
        AdjustVoiceOverVolume = 2,
        PauseAllAudio = 3,
        UnpauseAllAudio = 4,
    }
    
    /// <summary>
    /// Contiguous from 0 to 3; GenericButtonPressed is 3 here but 0 in HOSGameEvent.
    /// </summary>
    [GameEventEnum]
    public enum SplashGameEvents
    {
        SplashLoading = 0,
        StopTitleLoop = 1,
        PlayButtonPressed = 2,
        GenericButtonPressed = 3,
    }
    
    /// <summary>
    /// Contiguous from 0 to 15. Each of the two _Extended entries sits right after its base line,
    /// so box numbers do not map directly to values: box 1 is 1, box 3 is 4, and from box 4 onward
    /// the value is the box number plus 2, so box 13 is 15.
    /// </summary>
    [GameEventEnum]
    public enum TutorialGameEvent
    {
        GreenArrowAppeared = 0,
        HOS_Tutorial_DialogueBox_1_LN01_A = 1,
        HOS_Tutorial_DialogueBox_1_LN01_A_Extended = 2,
        HOS_Tutorial_DialogueBox_2_LN01_A = 3,
        HOS_Tutorial_DialogueBox_3_LN01_A = 4,
        HOS_Tutorial_DialogueBox_3_LN01_A_Extended = 5,
        HOS_Tutorial_DialogueBox_4_LN01_A = 6,
        HOS_Tutorial_DialogueBox_5_LN01_A = 7,
        HOS_Tutorial_DialogueBox_6_LN01_A = 8,
        HOS_Tutorial_DialogueBox_7_LN01_A = 9,
        HOS_Tutorial_DialogueBox_8_LN01_A = 10,
        HOS_Tutorial_DialogueBox_9_LN01_A = 11,
        HOS_Tutorial_DialogueBox_10_LN01_A = 12,
        HOS_Tutorial_DialogueBox_11_LN01_A = 13,
        HOS_Tutorial_DialogueBox_12_LN01_A = 14,
        HOS_Tutorial_DialogueBox_13_LN01_A = 15,
    }
}
