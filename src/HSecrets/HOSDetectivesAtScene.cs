/*
 * Runs the results-screen step that shows friends' slots and awards premium currency per friend.
 * Awake shows every slot and hides the collect button and coin panel. Initialise fills slots from
 * the list in order and marks the rest empty. One frame after Start, RevealSequence reveals the
 * slots and shows the collect and continue buttons; it uses the score panel, so Initialise must
 * have run by then. Pressing collect runs CollectSequence, which animates each filled slot and
 * adds its reward to the label. It then credits the total to the save data, plays the end
 * animation and hands back to the score panel.
 */
using System.Globalization;
using UnityEngine;
using System.Collections;
using Belviro.Core;
using Belviro.GameEvents;

namespace HSecrets
{
    public class HOSDetectivesAtScene : MonoBehaviour
    {
        [SerializeField]
        private HOSDetectiveAtScene[] m_detectivesAtScene;
        [SerializeField]
        private GameObject m_collectButton;
        [SerializeField]
        private GameObject m_coinPanel;
        [SerializeField]
        private GameObject m_coinVFX;
        [SerializeField]
        private UILabel m_coinLabel;

        private HOSScorePanel m_hosScorePanel;

        private void Awake()
        {
            foreach (HOSDetectiveAtScene detectiveAtScene in m_detectivesAtScene)
            {
                detectiveAtScene.gameObject.SetActive(true);
            }

            m_collectButton.SetActive(false);
            m_coinPanel.SetActive(false);
        }

        private void Start()
        {
            StartCoroutine(RevealSequence());
        }

        public void Initialise(HOSScorePanel hosScorePanel, System.Collections.Generic.List<LeaderboardData> friendProgressList)
        {
            m_hosScorePanel = hosScorePanel;

            int i = 0;
            foreach (LeaderboardData leaderboardData in friendProgressList)
            {
                // Friends beyond the number of slots are ignored.
                if (i >= m_detectivesAtScene.Length)
                {
                    break;
                }

                m_detectivesAtScene[i].UpdateUI(leaderboardData.UserProfile);
                i++;
            }

            // Continues from where the list ran out; with 3 slots and 1 friend, slots 1 and 2 get
            // null and become empty.
            for (; i < m_detectivesAtScene.Length;i++)
            {
                m_detectivesAtScene[i].UpdateUI(null);
            }

            m_coinLabel.text = "0";
        }

        public void OnCollectButtonPressed()
        {
            m_hosScorePanel.HideContinueButton();
            SendGameEvent(HOSGameEvent.GenericButtonPressed);
            StartCoroutine(CollectSequence());
        }

        private IEnumerator RevealSequence()
        {
            yield return null;

            foreach (HOSDetectiveAtScene detectiveAtScene in m_detectivesAtScene)
            {
                detectiveAtScene.Reveal();
            }

            m_collectButton.SetActive(true);
            m_hosScorePanel.ShowContinueButton();
        }

        public void SendGameEvent(System.Enum eventType)
        {
            if (SingletonManager.IsReady<GameEventRouter>())
            {
                GameEventRouter eventRouter = SingletonManager.Get<GameEventRouter>();
                eventRouter.SendEvent(eventType, gameObject);
            }
            else
            {
                // The event is dropped and an assertion raised instead of throwing.
                DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
            }
        }

        private IEnumerator CollectSequence()
        {
            yield return null;

            m_collectButton.SetActive(false);
            m_coinPanel.SetActive(true);
            yield return new WaitForSeconds(0.5f);

            // Counts every slot, empty ones included, so a slot's coin animation matches its
            // position: slot 2 plays the right-hand one even if slot 1 is empty.
            int currentDetectiveIndex = 0;
            // Each filled slot is worth this fixed amount, read from SettingData when collection
            // starts.
            int numberOfPGCPerDetective = SingletonManager.Get<SettingData>().DetectiveBonusRewardPGCAmount;
            int totalPGCCollected = 0;
            m_coinLabel.text = totalPGCCollected.ToString(CultureInfo.InvariantCulture);

            foreach (HOSDetectiveAtScene detectiveAtScene in m_detectivesAtScene)
            {
                if (!detectiveAtScene.IsEmpty)
                {
                    bool isSlamPlaying = detectiveAtScene.PlaySlamAnimation();
                    string animationName = GetAnimNameForDetectiveIndex(currentDetectiveIndex);
                    bool isCoinAnimPlaying = GetComponent<Animation>().Play(animationName);
                    SendGameEvent(HOSGameEvent.CoinAwarded);

                    // Only clips that actually started are waited on, so a clip that failed to
                    // play cannot hold the loop forever.
                    bool isAnyAnimPlaying = (isCoinAnimPlaying && GetComponent<Animation>().isPlaying) ||
                                  (isSlamPlaying && detectiveAtScene.GetComponent<Animation>().isPlaying);

                    while (isAnyAnimPlaying)
                    {
                        yield return null;
                        isAnyAnimPlaying = (isCoinAnimPlaying && GetComponent<Animation>().isPlaying) ||
                                      (isSlamPlaying && detectiveAtScene.GetComponent<Animation>().isPlaying);
                    }

                    // Example: two filled slots at 5 each show 5, then 10, and 10 is credited
                    // below.
                    totalPGCCollected += numberOfPGCPerDetective;
                    m_coinLabel.text = totalPGCCollected.ToString(CultureInfo.InvariantCulture);
                    yield return new WaitForSeconds(0.3f);
                }

                currentDetectiveIndex++;
            }

            // Currency is credited once, with the total, after every slot has been counted.
            SingletonManager.Get<SaveGameBehaviour>().Data.IncreasePremiumCurrency(totalPGCCollected, true);
            if (GetComponent<Animation>().Play("GUI_animCoin_endPosn"))
            {
                while (GetComponent<Animation>().isPlaying)
                {
                    yield return null;
                }
            }

            yield return null;

            m_coinVFX.SetActive(false);
            m_hosScorePanel.OnShareButtonPressed();
            m_hosScorePanel.ShowContinueButton();
        }

        private string GetAnimNameForDetectiveIndex(int detectiveIndex)
        {
            switch (detectiveIndex)
            {
                case 0:
                    return "GUI_animCoin_Left";

                case 1:
                    return "GUI_animCoin_Middle";

                case 2:
                    return "GUI_animCoin_Right";

            }

            // Any index past 2 falls back to the end-position clip name.
            return "GUI_animCoin_endPosn";
        }
    }
}
