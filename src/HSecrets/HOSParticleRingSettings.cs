/*
 * Pool size and active duration for particle rings, tunable in the asset.
 */
using UnityEngine;

namespace HSecrets
{
    public class HOSParticleRingSettings : ScriptableObject
    {
        public int PoolSize = 25;
        public float ActiveTime = 0.5f;
    }
}
