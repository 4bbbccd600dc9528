/*
 * Shows a clue count as text on a label and gives the clue icon's world position so other map code
 * can use it as a point in scene space.
 */
using UnityEngine;

namespace HSecrets
{
    public class MapClueDisplay : MonoBehaviour
    {
        #region Editor Variables

        [SerializeField]
        private UILabel m_label;

        [SerializeField]
        private UISprite m_clueIcon;

        #endregion Editor Variables

        public void Initialise(MapMediator mediator, int clues)
        {
            SetLabel(clues, mediator);
        }

        public void SetLabel(int clues, MapMediator mediator)
        {
            m_label.text = clues.ToString();
        }

        /// <summary>
        /// Reads the icon's world position on each call, so the result follows the icon if the UI
        /// moves.
        /// </summary>
        public Vector3 GetCluePosition() {
            return m_clueIcon.transform.position;
        }
    }
}
