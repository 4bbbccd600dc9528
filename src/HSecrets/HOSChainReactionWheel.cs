/*
 * Animates a chain reaction wheel widget and its glow, reporting each phase to the mediator as
 * events. RotateForward turns the wheel linearly from 0 to 60 degrees over about 0.2 s. It then
 * snaps back to 0, plays the glow, sends the stop event and resets the item timer.
 * StartSpinningBackwards spins the wheel each frame until StopSpinningBackwards clears the shared
 * flag. SetMediator must run before either rotation, because both coroutines send events through
 * it.
 */
namespace HSecrets
{
    using System.Collections;
    using UnityEngine;

    public class HOSChainReactionWheel : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_blueGlow;

        [SerializeField]
        private Animation m_glowAnimation;

        /// <summary>
        /// Read once per frame by SpinBackwards; clearing it ends that coroutine on its next frame.
        /// </summary>
        private bool m_isSpinningBackwards;
        private HOSMediator m_mediator;

        public void SetMediator(HOSMediator mediator)
        {
            m_mediator = mediator;
        }

        public void Start()
        {
            RemoveGlows();
        }

        public void RotateForward(int comboAmount)
        {
            StartCoroutine(RotateForwardCoroutine(comboAmount));
        }

        private IEnumerator RotateForwardCoroutine(int comboAmount)
        {
            m_mediator.SendGameEvent(ChainReactionEvent.ChainRotateSlowStart, comboAmount);
            RemoveGlows();
            float startRotationZ = 0f;
            float endRotationZ = 60f;
            float rotationTime = 0f;
            float endRotationTime = 0.2f;

            while (rotationTime <= endRotationTime)
            {
                // Example: at 0.1 s the angle is 0 + 60 × 0.1 / 0.2 = 30 degrees.
                float rotationZ = startRotationZ + (endRotationZ - startRotationZ) * rotationTime / endRotationTime;
                SetRotationZ(rotationZ);
                rotationTime += Time.deltaTime;
                yield return null;
            }

            // Frame steps can end the loop short of 60 degrees, and the wheel is put back to 0
            // regardless.
            SetRotationZ(0f);
            PlayGlowAnimation();

            m_mediator.SendGameEvent(ChainReactionEvent.ChainRotateSlowStop);
            m_mediator.ResetItemTimer();
        }

        public void RemoveGlows()
        {
            m_blueGlow.SetActive(false);
            m_glowAnimation.gameObject.SetActive(false);
        }

        public void PlayGlowAnimation()
        {
            m_glowAnimation.gameObject.SetActive(true);
            m_glowAnimation.Play("GUI_ChainReactionHighlightFade");
            m_blueGlow.SetActive(true);
        }

        private void SetRotationZ(float rotationZ)
        {
            Vector3 localEulerAngles = Vector3.zero;
            localEulerAngles.z = rotationZ;
            transform.localEulerAngles = localEulerAngles;
        }

        public void StartSpinningBackwards()
        {
            m_isSpinningBackwards = true;
            StartCoroutine(SpinBackwards());
        }

        private IEnumerator SpinBackwards()
        {
            m_mediator.SendGameEvent(ChainReactionEvent.FastRotateStart);
            float rotationZ = 0f;
            // The step is applied per frame rather than per second, so the spin speed follows the
            // frame rate.
            float rotationStep = 10f;

            while (m_isSpinningBackwards)
            {
                // A time scale of 0 freezes the spin without ending the coroutine.
                if (Time.timeScale > 0f)
                {
                    rotationZ -= rotationStep;
                    SetRotationZ(rotationZ);
                }
                yield return null;
            }
        }

        public void StopSpinningBackwards()
        {
            m_isSpinningBackwards = false;
            // The rotation is reset here at once, since the coroutine only notices the cleared
            // flag a frame later.
            SetRotationZ(0f);
            m_mediator.SendGameEvent(ChainReactionEvent.FastRotateStop);
        }
    }
}
