using System.Collections;
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Base of the pooled particle trails (hidden-object scene and map). A subclass builds its own
    /// trail particles and picks which to show in StartParticleSystem; this base moves the trail to
    /// its end point, optionally scales it in and out, plays the impact particles at the start
    /// and/or end, and calls the finished callback on arrival.
    /// </summary>
    public abstract class ParticleTrail : MonoBehaviour
    {
        public delegate void FinishedHandler(ParticleTrail particleTrail);

        /// <summary>
        /// Optional burst played where the trail starts and/or lands. Built once as a child in
        /// Awake and kept hidden until an impact.
        /// </summary>
        [SerializeField]
        private GameObject m_impactPrefab;

        private GameObject m_impactObject;
        private ParticleSystem[] m_impactParticleSystems;

        private FinishedHandler m_finishedCallback;
        private bool m_hasImpactAtStart;
        private bool m_hasImpactAtEnd;
        private iTween.EaseType m_easeType = iTween.EaseType.easeInExpo;
        private bool m_scaleInOut;
        private Vector3 m_originalScale = Vector3.one;

        protected virtual void Awake()
        {
            iTween.Init(gameObject);
            m_originalScale = transform.localScale;

            if(m_impactPrefab != null)
            {
                m_impactObject = Instantiate(m_impactPrefab) as GameObject;
                m_impactObject.transform.parent = transform;
                m_impactObject.transform.localPosition = Vector3.zero;
                m_impactParticleSystems = m_impactObject.GetComponentsInChildren<ParticleSystem>();
                DisableParticleSystems(m_impactParticleSystems);
            }
        }

        /// <summary>
        /// Subclasses store their trail type before calling this, because the trail particles are
        /// started here. The move itself starts with TransitionCoroutine.
        /// </summary>
        protected void Initialise(FinishedHandler finishedCallback, bool hasImpactAtStart, bool hasImpactAtEnd, iTween.EaseType easeType, bool scaleInOut)
        {
            m_finishedCallback = finishedCallback;
            m_hasImpactAtStart = hasImpactAtStart;
            m_hasImpactAtEnd = hasImpactAtEnd;
            m_easeType = easeType;
            m_scaleInOut = scaleInOut;

            // A pooled trail may come back shrunk from an earlier scale-out.
            transform.localScale = m_scaleInOut ? Vector3.zero : m_originalScale;

            StartParticleSystem();
        }

        /// <summary>
        /// Shows the particles of the subclass's current trail type.
        /// </summary>
        protected virtual void StartParticleSystem()
        {
        }

        /// <summary>
        /// Moves from the current position to endPosition in moveTime seconds, then calls the
        /// finished callback once. With scale in/out the trail grows during the first half of the
        /// move and shrinks during the second half.
        /// </summary>
        protected IEnumerator TransitionCoroutine(Vector3 endPosition, float moveTime)
        {
            if(m_hasImpactAtStart)
            {
                PlayImpact();
            }

            iTween.MoveTo(gameObject, iTween.Hash("position", endPosition, "time", moveTime, "easetype", m_easeType));

            if(m_scaleInOut)
            {
                float halfTime = moveTime * 0.5f;
                iTween.ScaleTo(gameObject, iTween.Hash("scale", m_originalScale, "time", halfTime, "easetype", iTween.EaseType.linear));
                yield return new WaitForSeconds(halfTime);
                iTween.ScaleTo(gameObject, iTween.Hash("scale", Vector3.zero, "time", halfTime, "easetype", iTween.EaseType.linear));
                yield return new WaitForSeconds(halfTime);
            }
            else
            {
                yield return new WaitForSeconds(moveTime);
            }

            // The tween may end a frame later than the wait; the trail lands exactly on the target.
            transform.position = endPosition;

            if(m_hasImpactAtEnd)
            {
                PlayImpact();
            }

            FinishedHandler finishedCallback = m_finishedCallback;
            m_finishedCallback = null;
            if(finishedCallback != null)
            {
                finishedCallback(this);
            }
        }

        private void PlayImpact()
        {
            if(m_impactObject != null)
            {
                m_impactObject.transform.position = transform.position;
                EnableParticleSystems(m_impactParticleSystems);
            }
        }

        /// <summary>
        /// Stops emitting and lets the live particles die out. With stopOnlyTrailParticles the
        /// impact burst keeps playing.
        /// </summary>
        public virtual void Stop(bool stopOnlyTrailParticles = false)
        {
            if(!stopOnlyTrailParticles)
            {
                StopParticleSystems(m_impactParticleSystems);
            }
        }

        /// <summary>
        /// Hides every particle at once and makes the trail ready to go back to its pool.
        /// </summary>
        public virtual void Shutdown()
        {
            StopAllCoroutines();
            m_finishedCallback = null;
            ShutdownParticleSystems(m_impactParticleSystems);
            transform.localScale = m_originalScale;
        }

        #region Particle system helpers

        protected void DisableParticleSystems(ParticleSystem[] particleSystems)
        {
            if(particleSystems == null)
            {
                return;
            }

            foreach(ParticleSystem particleSystem in particleSystems)
            {
                if(particleSystem != null)
                {
                    particleSystem.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Clears particles left from an earlier use before playing, so a reused trail shows no
        /// stale ones.
        /// </summary>
        protected void EnableParticleSystems(ParticleSystem[] particleSystems)
        {
            if(particleSystems == null)
            {
                return;
            }

            foreach(ParticleSystem particleSystem in particleSystems)
            {
                if(particleSystem != null)
                {
                    particleSystem.Clear();
                    particleSystem.gameObject.SetActive(true);
                    particleSystem.Play();
                }
            }
        }

        protected void StopParticleSystems(ParticleSystem[] particleSystems)
        {
            if(particleSystems == null)
            {
                return;
            }

            foreach(ParticleSystem particleSystem in particleSystems)
            {
                if(particleSystem != null)
                {
                    particleSystem.Stop();
                }
            }
        }

        protected void ShutdownParticleSystems(ParticleSystem[] particleSystems)
        {
            if(particleSystems == null)
            {
                return;
            }

            foreach(ParticleSystem particleSystem in particleSystems)
            {
                if(particleSystem != null)
                {
                    particleSystem.Stop();
                    particleSystem.gameObject.SetActive(false);
                }
            }
        }

        #endregion
    }
}
