/*
 * Specialises ParticleTrail for the map by creating its own clue particle effect from a prefab and
 * moving from a start to an end position. Awake instantiates the prefab under this object and
 * disables its particle systems before the base Awake runs. Initialise records the trail type and
 * registers a completion callback that hands the finished trail to the mediator. The start, stop
 * and shutdown overrides act on the particle systems of the selected trail type, and Stop and
 * Shutdown then defer to the base class.
 */
using UnityEngine;

namespace HSecrets
{
    public class MapParticleTrail : ParticleTrail
    {
        /// <summary>
        /// Only Clue exists, so every switch below has a single branch.
        /// </summary>
        public enum TrailType
        {
            Clue,
        };

        #region Editor Variables

        [SerializeField]
        private GameObject m_clueTrailPrefab;

        #endregion Editor Variables
        
        #region Private Variables

        private ParticleSystem[] m_clueParticleSystems;

        private TrailType m_trailType;

        private MapMediator m_mapMediator;

        #endregion Private Variables

        protected override void Awake()
        {
            GameObject clueTrail = null;

            clueTrail = Instantiate(m_clueTrailPrefab) as GameObject;
            clueTrail.transform.parent = transform;
            m_clueParticleSystems = clueTrail.GetComponentsInChildren<ParticleSystem>();
            DisableParticleSystems(m_clueParticleSystems);

            // The base Awake runs after the clue systems exist and are disabled.
            base.Awake();
        }

        private void OnDestroy()
        {
            m_mapMediator = null;
        }

        public void Initialise(Vector3 startPosition, Vector3 endPosition, TrailType trailType, float moveTime, MapMediator mediator, bool hasImpactAtStart, bool hasImpactAtEnd, bool scaleInOut)
        {
            m_mapMediator = mediator;
            m_trailType = trailType;

            Initialise(
                delegate(ParticleTrail particleTrail) 
                {
                    // The callback reads m_mapMediator when the trail finishes, not when it is
                    // registered, and casts the trail back to MapParticleTrail.
                    m_mapMediator.OnParticleTrailFinished(particleTrail as MapParticleTrail); 
                }, 
                hasImpactAtStart, 
                hasImpactAtEnd,
                iTween.EaseType.easeInCubic,
                scaleInOut);

            // The position is set before the coroutine starts, so the move begins from
            // startPosition.
            transform.position = startPosition;

            // TransitionCoroutine is inherited from ParticleTrail.
            StartCoroutine(TransitionCoroutine(endPosition, moveTime));
        }

        protected override void StartParticleSystem()
        {
            switch (m_trailType)
            {
                case TrailType.Clue:
                {
                    EnableParticleSystems(m_clueParticleSystems);
                }
                break;
            }
        }

        public override void Stop(bool stopOnlyTrailParticles)
        {
            switch (m_trailType)
            {
                case TrailType.Clue:
                {
                    StopParticleSystems(m_clueParticleSystems);
                }
                break;
            }

            // The clue systems are stopped first, then the base stop runs with the same flag.
            base.Stop(stopOnlyTrailParticles);
        }

        public override void Shutdown()
        {
            switch (m_trailType)
            {
                case TrailType.Clue:
                {
                    ShutdownParticleSystems(m_clueParticleSystems);
                }
                break;
            }
            
            base.Shutdown();
        }
    }
}
