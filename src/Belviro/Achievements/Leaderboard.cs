/*
 * Per-leaderboard component holding one general id and one id per platform, all set in the Unity
 * inspector, plus a score and report flag set at runtime. CheckId lets provider callbacks match
 * any of these ids regardless of case, and subclasses can override Check and IsLeaderboardFor to
 * refresh state or claim a context.
 */
using UnityEngine;
using System.Collections;

namespace Belviro.Achievements
{
    public abstract class Leaderboard : MonoBehaviour
    {
        [SerializeField]
        private string      m_leaderboardId     = null;

        [SerializeField]
        private string      m_gameCenterId      = null;

        [SerializeField]
        private string      m_googlePlayId      = null;

        [SerializeField]
        private string      m_gameCircleId      = null;

        /// <summary>
        /// Not serialized, so the flag and score start at false and 0 each run and are set only at
        /// runtime.
        /// </summary>
        private bool        m_reportScore       = false;
        private long        m_score             = 0L;


        // Functions

        public string LeaderboardId
        {
            get { return m_leaderboardId; }
        }

        public string GameCenterId
        {
            get { return m_gameCenterId; }
        }

        public string GameCenterIdWithoutGroup
        {
            get
            {
                string gameCenterId = GameCenterId;
                // Replace removes every "grp." in the id, not just the prefix; e.g. "grp.best"
                // becomes "best".
                if (gameCenterId.StartsWith("grp."))
                {
                    gameCenterId = gameCenterId.Replace("grp.", string.Empty);
                }

                return gameCenterId;
            }
        }

        public string GooglePlayId
        {
            get { return m_googlePlayId; }
        }

        public string GameCircleId
        {
            get { return m_gameCircleId; }
        }

        public bool ReportScore
        {
            get { return m_reportScore; }
            set { m_reportScore = value; }
        }

        public long Score
        {
            get { return m_score; }
            set { m_score = value; }
        }

        // Public virtuals

        public virtual IEnumerator Check()
        {
            Logging.Log("Leaderboard: Check for " + LeaderboardId);
            // The default check waits one frame and changes nothing.
            yield return null;
        }

        // Public functions

        public bool CheckId(string providerLeaderboardId)
        {
            // Null or empty input is rejected first, so it can never match an unset id field.
            if (string.IsNullOrEmpty(providerLeaderboardId))
            {
                return false;
            }

            // With ignoreCase true, "BEST" matches a stored "best"; the ids are tried in order,
            // the first equal one returns true, and a null field compares unequal.
            if (string.Compare(LeaderboardId, providerLeaderboardId, true) == 0)
            {
                return true;
            }

            if (string.Compare(GameCenterId, providerLeaderboardId, true) == 0)
            {
                return true;
            }

            if (string.Compare(GameCenterIdWithoutGroup, providerLeaderboardId, true) == 0)
            {
                return true;
            }

            if (string.Compare(GooglePlayId, providerLeaderboardId, true) == 0)
            {
                return true;
            }

            if (string.Compare(GameCircleId, providerLeaderboardId, true) == 0)
            {
                return true;
            }

            return false;
        }

        public virtual bool IsLeaderboardFor(string context)
        {
            return false;
        }
    }
}
