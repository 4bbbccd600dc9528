/*
 * Groups the eight GUI settings assets behind one ScriptableObject, so code can reach all of them
 * from a single asset reference. Each field is assigned in the Inspector and stays null if left
 * empty.
 */
using UnityEngine;

namespace HSecrets
{
	public class HOSGUISettings : ScriptableObject
	{
		public HOSClickedItemSettings       ClickedItemSettings;
		public HOSItemDisplaySettings       ItemDisplaySettings;
        public HOSColliderSettings          ColliderSettings;
		public HOSClickedPositionSettings   ClickedPositionSettings;
        public HOSChainedPositionSettings   ChainedPositionSettings;
        public HOSScoreGUISettings          ScoreGUISettings;
        public HOSParticleTrailSettings     ParticleTrailSettings;
        public HOSParticleRingSettings      ParticleRingSettings;
	}
}
