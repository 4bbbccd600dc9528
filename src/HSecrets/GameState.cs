using System.Collections.Generic;
using Belviro.Social.Data;

namespace HSecrets
{
    /// <summary>
    /// What the game is doing right now, shared between scenes (it lives on the persistent
    /// services object): which area the player is in, the hidden-object scene being played and
    /// how (mode, power-ups, challenge), what it earned, and how dialogue scenes were started.
    /// Nothing here is saved.
    /// </summary>
    public class GameState : SingletonBehaviour
    {
        public enum GameArea
        {
            Startup,
            Map,
            HiddenObjectScene
        }

        /// <summary>
        /// The kind of challenge the current hidden-object scene is played as; None for an
        /// ordinary round (which may be the location's clue-piece challenge).
        /// </summary>
        public enum HOSChallengeType
        {
            None,
            BorderPointChallenge,
            CharacterChallengeAttempt,
            FriendChallengeAttempt,
            FriendChallengeCreation
        }

        /// <summary>
        /// A power-up taken into the round, and whether it has been used yet.
        /// </summary>
        public class PowerUpUsage
        {
            public PowerUps.PowerUpType PowerUpType;
            public bool WasUsed;
        }

        private GameArea m_currentGameArea = GameArea.Startup;
        private HOSChallengeType m_hosChallengeType = HOSChallengeType.None;
        private readonly List<PowerUpUsage> m_currentPowerUps = new List<PowerUpUsage>();

        /// <summary>
        /// Entering a hidden-object scene starts its counts of earned clues and premium currency
        /// from zero.
        /// </summary>
        public GameArea CurrentGameArea
        {
            get { return m_currentGameArea; }
            set
            {
                m_currentGameArea = value;
                if (value == GameArea.HiddenObjectScene)
                {
                    CluesEarntDuringHiddenObjectScene = 0;
                    PGCEarntDuringHiddenObjectScene = 0;
                }
            }
        }

        public HOSMediator.GameMode GameMode { get; set; }

        public string HiddenObjectSceneName { get; set; }

        /// <summary>
        /// The named-text key of the location's name.
        /// </summary>
        public string CurrentLocationDisplayName { get; set; }

        public List<PowerUpUsage> CurrentPowerUps
        {
            get { return m_currentPowerUps; }
        }

        /// <summary>
        /// The request of the friend or character challenge being attempted.
        /// </summary>
        public SocialRequest ChallengeSocialRequest { get; private set; }

        /// <summary>
        /// The friend a challenge is being created for.
        /// </summary>
        public UserProfile ChallengeUserProfile { get; private set; }

        public int CluesEarntDuringHiddenObjectScene { get; set; }
        public int PGCEarntDuringHiddenObjectScene { get; set; }

        /// <summary>
        /// True until the map has been entered for the first time since the game started.
        /// </summary>
        public bool HasGameJustStarted { get; set; }
        public bool HasReturnedFromDialogueScene { get; set; }
        public bool HasTriggeredPlayerReturnedToTheGameEvent { get; set; }

        public bool DialogueSceneIsTakingPlaceOnTheMap { get; set; }
        public bool DialogueSceneWasStartedFromTheMap { get; set; }
        public bool DialogueSceneWasStartedFromReplayStory { get; set; }
        public bool DialogueSceneWasTriggeredByEarningClues { get; set; }
        public string DialogueSceneTriggerLocationName { get; set; }

        /// <summary>
        /// The location the map camera moves to after a dialogue scene replayed from the map.
        /// </summary>
        public string DialogueSceneReplayLocationToMoveCameraTo { get; set; }

        public bool DEBUG_PassNextBorderChallenge { get; set; }
        public bool DEBUG_SkipNextBorderChallengeWait { get; set; }
        public bool DEBUG_QuickFillCluePieces { get; set; }
        public bool DEBUG_ShouldPauseHiddenObjectSceneTimer { get; set; }

        protected override void Awake()
        {
            HasGameJustStarted = true;
            base.Awake();
        }

        /// <summary>
        /// Sets how the next hidden-object scene is played, with the friend a challenge is
        /// created for or the request of the challenge attempted (null when not needed).
        /// </summary>
        public void SetHOSChallengeType(HOSChallengeType challengeType, UserProfile challengeUserProfile = null, SocialRequest challengeSocialRequest = null)
        {
            m_hosChallengeType = challengeType;
            ChallengeUserProfile = challengeUserProfile;
            ChallengeSocialRequest = challengeSocialRequest;
        }

        public bool IsAttemptingBorderPointChallenge()
        {
            return m_hosChallengeType == HOSChallengeType.BorderPointChallenge;
        }

        public bool IsAttemptingCharacterChallenge()
        {
            return m_hosChallengeType == HOSChallengeType.CharacterChallengeAttempt;
        }

        public bool IsAttemptingFriendChallenge()
        {
            return m_hosChallengeType == HOSChallengeType.FriendChallengeAttempt;
        }

        public bool IsCreatingFriendChallenge()
        {
            return m_hosChallengeType == HOSChallengeType.FriendChallengeCreation;
        }

        /// <summary>
        /// True for every challenge kind (border point, character, friend, or creating a friend
        /// challenge), none of which earns clue pieces.
        /// </summary>
        public bool IsAttemptingNonCluePieceChallenge()
        {
            return m_hosChallengeType != HOSChallengeType.None;
        }
    }
}
