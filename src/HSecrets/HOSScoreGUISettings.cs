/*
 * Tunable scale amount, text colours and scale duration for score GUI elements. ScaleAmount has no
 * initialiser, so a new asset starts it at zero.
 */
using UnityEngine;

namespace HSecrets
{
    public class HOSScoreGUISettings : ScriptableObject
    {
        #region Public Fields

        public Vector3 ScaleAmount;
        public Color CoinDisplayTextColour = Color.yellow;
        public Color ScoreDisplayTextColour = Color.cyan;
        public Color RoundTimerTextColour = Color.green;
        public Color ComboBarTextColour = Color.yellow;
        public float ScaleTimeInSeconds = 0.3f;

        #endregion
    }
}
