using UnityEngine;
using System.Collections;

namespace Belviro
{
    /// <summary>
    /// Base for one achievement with ids on several platforms; subclasses override Check, while
    /// progress and unlock state come from LoadProgress and HasReported.
    /// </summary>
    public abstract class Achievement : MonoBehaviour
    {
        [SerializeField]
        private string m_achievementId;
        [SerializeField]
        private string m_gameCenterId;
        [SerializeField]
        private string m_googlePlayId;
        [SerializeField]
        private string m_gameCircleId;

        private bool m_socialLinkFound = false;
        private float m_progress = 0;
        /// <summary>
        /// Starts hidden; revealed by LoadProgress once progress is positive, or by a subclass
        /// through IsHidden.
        /// </summary>
        private bool m_isHidden = true;
        private bool m_isUnlocked = false;
        private bool m_isValid = true;
        protected bool IsValid { get { return m_isValid; } set { m_isValid = value; } }

        public string AchievementId { get { return m_achievementId; } }
        public string GameCenterId { get { return m_gameCenterId; } }
        /// <summary>
        /// "grp.win_first" becomes "win_first". Replace removes every "grp." occurrence, not just
        /// the prefix. GameCenterId must not be null.
        /// </summary>
        public string GameCenterIdWithoutGroup
        {
            get
            {
                string result = GameCenterId;
                // If the achievement belongs to a group the GameCenter achievement identifier will be prefixed with grp.
                // In such a case we'll have to identify the achievement by removing the prefix if there is one
                if (result.StartsWith("grp."))
                {
                    result = result.Replace("grp.", string.Empty);
                }
                return result;
            }
        }
        public string GooglePlayId { get { return m_googlePlayId; } }
        public string GameCircleId { get { return m_gameCircleId; } }
        public bool IsUnlocked { get { return m_isUnlocked; } }
        public bool IsHidden { get { return m_isHidden; } protected set { m_isHidden = value; } }
        public float Progress { get { return m_progress; } protected set { m_progress = value; } }
        public bool SocialLinkFound { get { return m_socialLinkFound; } set { m_socialLinkFound = value; } }

        public virtual IEnumerator Check()
        {
            Logging.Log("Achievement: Check for " + AchievementId);
            yield return null;
        }

        /// <summary>
        /// percentCompleted is a percentage; 50 becomes 0.5. Progress only rises, and unlocking is
        /// never undone here.
        /// </summary>
        public void LoadProgress(float percentCompleted, bool isComplete)
        {
            // Give priority to progress tracked by the game
            // If there is no progress registered by the game check what the Achievements manager has to say
            float progress = percentCompleted / 100;
            if (progress > m_progress)
            {
                m_progress = progress;
            }

            // Achievement Complete is local, don't let Social Providers override this
            if (isComplete) { m_isUnlocked = true;}

            // Note: This is the only place in the game where we un-hide achievements
            // Either the progress has been loaded locally or from a social provider
            if (Progress > 0) { m_isHidden = false; }
        }

        /// <summary>
        /// Only ever sets unlocked; a false report leaves earlier state unchanged.
        /// </summary>
        public void HasReported(bool isComplete)
        {
            if(isComplete) { m_isUnlocked = true; }
        }

        /// <summary>
        /// Ordinal, case-sensitive match against any stored id, or the GameCenter id with its group
        /// prefix removed.
        /// </summary>
        public bool CheckId(string providerAchievementId)
        {
            if (string.CompareOrdinal(AchievementId, providerAchievementId) == 0)
            {
                return true;
            }

            if (string.CompareOrdinal(GameCenterId, providerAchievementId) == 0)
            {
                return true;
            }

            if (string.CompareOrdinal(GameCenterIdWithoutGroup, providerAchievementId) == 0)
            {
                return true;
            }

            if (string.CompareOrdinal(GooglePlayId, providerAchievementId) == 0)
            {
                return true;
            }

            if (string.CompareOrdinal(GameCircleId, providerAchievementId) == 0)
            {
                return true;
            }

            return false;
        }
    }
}
