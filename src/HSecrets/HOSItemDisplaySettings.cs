/*
 * Public tunable offset and transition durations for item display, serialised into a
 * ScriptableObject asset.
 */
using UnityEngine;

namespace HSecrets
{
    public class HOSItemDisplaySettings : ScriptableObject
    {
        #region Public Fields

        public float OffscreenPositionOffsetY = -0.3f;
        public float TransitionOffTime = 0.2f;
        public float TransitionOnTime = 0.2f;
        
        #endregion
    }
}
