/*
 * Pool size and move duration for particle trails, tunable in the asset.
 */
using UnityEngine;

namespace HSecrets
{
    public class HOSParticleTrailSettings : ScriptableObject
    {
        public int PoolSize = 25;
        public float MoveTime = 0.5f;
    }
}
