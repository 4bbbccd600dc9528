/*
 * Forwards a UI click to the score panel supplied through Initialise; clicks that arrive before
 * Initialise are logged and ignored.
 */
using UnityEngine;

using Belviro;

namespace HSecrets
{
    public class ScorePanelClicked : MonoBehaviour 
    {
        HOSScorePanel m_scorePanel;

        public void Initialise(HOSScorePanel scorePanel)
        {
            m_scorePanel = scorePanel;
        }

        public void OnClick()
        {
            Logging.Log("ScorePanelClicked: OnClick");
            if (m_scorePanel != null)
            {
                m_scorePanel.OnScorePanelClicked();
            }
        }
    }
}
