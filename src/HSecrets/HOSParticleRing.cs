/*
 * Shows one particle ring effect at a point for a configured time. Awake creates a child from each
 * of the four prefabs, keeps its particle system and deactivates it. Initialise moves the ring,
 * clears and plays the system matching the RingType, then waits ActiveTime and reports to the
 * mediator with OnParticleRingFinished. The ring does not end itself. Stop and Shutdown act on the
 * system chosen by the last Initialise: Stop halts emission, and Shutdown deactivates the object.
 * Combo and PremiumCurrency share one system.
 */
namespace HSecrets
{
    using System;
    using System.Collections;
    using UnityEngine;

    public class HOSParticleRing : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_scoreRingPrefab;

        [SerializeField]
        private GameObject m_comboRingPrefab;

        [SerializeField]
        private GameObject m_timeRingPrefab;

        [SerializeField]
        private GameObject m_wrongClickRingPrefab;

        private ParticleSystem m_scoreParticleSystem;
        private ParticleSystem m_comboParticleSystem;
        private ParticleSystem m_timeParticleSystem;
        private ParticleSystem m_wrongClickParticleSystem;

        /// <summary>
        /// Remembers the type from Initialise so Stop and Shutdown reach the same system; it is
        /// Score until Initialise runs.
        /// </summary>
        private RingType m_ringType;
        private HOSMediator m_mediator;

        private void Awake()
        {
            GameObject particleGameObject = null;
            particleGameObject = Instantiate(m_scoreRingPrefab) as GameObject;
            particleGameObject.transform.parent = transform;
            // Only the first particle system found in the instance is kept.
            m_scoreParticleSystem = particleGameObject.GetComponentInChildren<ParticleSystem>();

            particleGameObject = Instantiate(m_comboRingPrefab) as GameObject;
            particleGameObject.transform.parent = transform;
            m_comboParticleSystem = particleGameObject.GetComponentInChildren<ParticleSystem>();

            particleGameObject = Instantiate(m_timeRingPrefab) as GameObject;
            particleGameObject.transform.parent = transform;
            m_timeParticleSystem = particleGameObject.GetComponentInChildren<ParticleSystem>();

            particleGameObject = Instantiate(m_wrongClickRingPrefab) as GameObject;
            particleGameObject.transform.parent = transform;
            m_wrongClickParticleSystem = particleGameObject.GetComponentInChildren<ParticleSystem>();

            // All systems stay hidden until StartParticleSystem picks one.
            m_scoreParticleSystem.gameObject.SetActive(false);
            m_comboParticleSystem.gameObject.SetActive(false);
            m_timeParticleSystem.gameObject.SetActive(false);
            m_wrongClickParticleSystem.gameObject.SetActive(false);
        }

        public void Initialise(Vector3 position, RingType ringType, HOSGUISettings guiSettings, HOSMediator mediator)
        {
            m_mediator = mediator;
            transform.position = position;
            StartParticleSystem(ringType);

            StartCoroutine(Transition(guiSettings));
        }

        private void StartParticleSystem(ParticleSystem particleSystem)
        {
            if (particleSystem != null && particleSystem.gameObject != null)
            {
                // Clearing first removes particles left from an earlier play before the system is
                // shown again.
                particleSystem.Clear();
                particleSystem.gameObject.SetActive(true);
                particleSystem.Play();
            }
        }

        private void StartParticleSystem(RingType ringType)
        {
            m_ringType = ringType;
            switch (ringType)
            {
                case RingType.Score:
                    StartParticleSystem(m_scoreParticleSystem);
                    break;
                case RingType.Combo:
                // PremiumCurrency has no system of its own and uses the combo ring.
                case RingType.PremiumCurrency:
                    StartParticleSystem(m_comboParticleSystem);
                    break;
                case RingType.Time:
                    StartParticleSystem(m_timeParticleSystem);
                    break;
                case RingType.WrongClick:
                    StartParticleSystem(m_wrongClickParticleSystem);
                    break;
            }
        }

        public void Stop()
        {
            switch (m_ringType)
            {
                case RingType.Score:
                    StopParticleSystem(m_scoreParticleSystem);
                    break;
                case RingType.Combo:
                case RingType.PremiumCurrency:
                    StopParticleSystem(m_comboParticleSystem);
                    break;
                case RingType.Time:
                    StopParticleSystem(m_timeParticleSystem);
                    break;
                case RingType.WrongClick:
                    StopParticleSystem(m_wrongClickParticleSystem);
                    break;
            }
        }

        private void StopParticleSystem(ParticleSystem particleSystem)
        {
            if (particleSystem != null && particleSystem.gameObject != null)
            {
                // Halts the system while its object stays active; Shutdown is what hides it.
                particleSystem.Stop();
            }
        }

        public void Shutdown()
        {
            switch (m_ringType)
            {
                case RingType.Score:
                    ShutdownParticleSystem(m_scoreParticleSystem);
                    break;
                case RingType.Combo:
                case RingType.PremiumCurrency:
                    ShutdownParticleSystem(m_comboParticleSystem);
                    break;
                case RingType.Time:
                    ShutdownParticleSystem(m_timeParticleSystem);
                    break;
                case RingType.WrongClick:
                    ShutdownParticleSystem(m_wrongClickParticleSystem);
                    break;
            }
        }

        private void ShutdownParticleSystem(ParticleSystem particleSystem)
        {
            // Any exception here is swallowed, so Shutdown never throws to its caller.
            try
            {
                if (particleSystem != null && particleSystem.gameObject != null)
                {
                    particleSystem.gameObject.SetActive(false);
                }
            }
            catch (Exception) { }
        }

        private IEnumerator Transition(HOSGUISettings guiSettings)
        {
            float activeTime = guiSettings.ParticleRingSettings.ActiveTime;
            // WaitForSeconds uses scaled time, so a paused game also delays the finish report.
            yield return new WaitForSeconds(activeTime);
            // The ring itself is not stopped; the mediator decides what happens next.
            m_mediator.OnParticleRingFinished(this);
        }

        public enum RingType
        {
            Score,
            Combo,
            Time,
            WrongClick,
            PremiumCurrency
        }
    }
}
