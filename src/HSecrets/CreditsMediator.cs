/*
 * Builds the credits screen from numbered localisation keys and scrolls them upward, then returns
 * to settings. InitialiseCredits stacks one label per key downward under m_creditsRoot and records
 * the total height. StartCreditsScrolling needs that height to work out how far and how long to
 * tween. A timer coroutine and the Escape handler both end the screen through
 * OnBackToSettingsButtonPressed.
 */
using UnityEngine;
using System.Collections;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Localisation;

namespace HSecrets
{
    public class CreditsMediator : MonoBehaviour
    {
        [SerializeField]
        private SceneTransition m_backToSettingsSceneTransition;

        /// <summary>
        /// Scroll speed in local units per second; the tween duration is distance divided by this,
        /// so zero would make the duration infinite.
        /// </summary>
        [SerializeField]
        float m_scrollSpeed = 100f;

        [SerializeField]
        private GameObject m_creditsRoot;

        [SerializeField]
        private GameObject m_creditsLabelPrefab;

        /// <summary>
        /// Scale applied to each label and also to its measured height, so changing it spaces the
        /// lines to match.
        /// </summary>
        [SerializeField]
        public float m_TextSize = 1.3f;

        /// <summary>
        /// Sum of scaled label heights, set by InitialiseCredits and read by StartCreditsScrolling,
        /// so the two must run in that order.
        /// </summary>
        float m_totalCreditsHeight;

        void Start()
        {
            InitialiseCredits();
            StartCreditsScrolling();
            StartCoroutine(HandleBackButtonCoroutine());
        }

        /// <summary>
        /// Reads keys CREDITS_000, CREDITS_001 and so on, zero-padded to three digits, until
        /// GetText returns the key unchanged, which is taken as a missing entry. With no
        /// CREDITS_000 entry, no labels are made and the height stays 0.
        /// </summary>
        void InitialiseCredits()
        {
            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();

            bool loop = true;
            int counter = 0;

            Vector3 position = Vector3.zero;

            while(loop)
            {
                string key = string.Format("CREDITS_{0:000}", counter);
                string returnResult = localisationBehaviour.GetText(key);

                if(key == returnResult)
                {
                    loop = false;
                }

                if(loop)
                {
                    GameObject instance = (GameObject)Instantiate(m_creditsLabelPrefab);
                    instance.transform.parent = m_creditsRoot.transform;
                    instance.transform.localScale = Vector3.one * m_TextSize;

                    UILabel label = instance.GetComponentInChildren<UILabel>();
                    label.text = returnResult;
                    // Turns the literal two-character sequence backslash-n from the localised text
                    // into real line breaks.
                    label.text = label.text.Replace("\\n", "\n");
                    label.pivot = UIWidget.Pivot.Top;

                    // Each label's top sits at the running y, which then drops by the label's
                    // measured height times m_TextSize, so labels stack downward without overlap.
                    instance.transform.localPosition = new Vector3(0f, position.y, 0f);

                    Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(instance.transform);
                    position.y = position.y - bounds.size.y * m_TextSize;
                }

                counter++;
            }

            m_totalCreditsHeight = -position.y;
        }

        /// <summary>
        /// Starts the root at -768, half of viewHeight, then tweens it up by viewHeight plus the
        /// credits height. For example, with 2000 units of credits at speed 100, it moves 3536
        /// units over 35.36 seconds.
        /// </summary>
        void StartCreditsScrolling()
        {
            float viewHeight = 1536;
            float topInvisibleHeight = viewHeight / 2f;

            // Move the start of the credits to just off screen at the bottom
            Vector3 position = m_creditsRoot.transform.localPosition;
            position.y = -topInvisibleHeight;
            m_creditsRoot.transform.localPosition = position;

            // Move it up slowly
            float creditTotalSize = viewHeight + m_totalCreditsHeight; // not quite right, but eh

            float duration = creditTotalSize / m_scrollSpeed;

            TweenPosition.Begin(m_creditsRoot, duration, new Vector3(0f, position.y + creditTotalSize, 0f));

            // Return the the settings menu when this is done
            // this doesn't exactly scroll off the top of the screen
            StartCoroutine(WaitBeforeGoingBackToMenu(duration));
        }

        /// <summary>
        /// Leaves the screen after the tween's duration, whether or not the player has already left
        /// with Escape.
        /// </summary>
        IEnumerator WaitBeforeGoingBackToMenu(float duration)
        {
            yield return new WaitForSeconds(duration);
            OnBackToSettingsButtonPressed();
        }

        /// <summary>
        /// Sends the event through GameEventRouter with this GameObject as sender; if the router is
        /// not ready the event is dropped and only an assert is raised.
        /// </summary>
        public void SendGameEvent(System.Enum eventType)
        {
            if( SingletonManager.IsReady<GameEventRouter>() )
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, this.gameObject);
            }
            else
            {
                DebugUtils.Assert( false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType) );
            }
        }

        public void OnBackToSettingsButtonPressed()
        {
            SendGameEvent( MapGameEvent.DialogGenericButtonPressed );
            m_backToSettingsSceneTransition.TransitionToScene();
        }

        /// <summary>
        /// Polls Escape once per frame, ignoring it during a scene switch and when SetupNetworking
        /// consumes it; otherwise it leaves immediately.
        /// </summary>
        private IEnumerator HandleBackButtonCoroutine()
        {
            while (true)
            {
                yield return null;

                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    SceneManager sceneManager = SingletonManager.Get<SceneManager>();
                    if (!sceneManager.IsSwitching())
                    {
                        bool backButtonWasHandledBySomethingElse = false;
                        backButtonWasHandledBySomethingElse = SingletonManager.Get<SetupNetworking>().HandleBackButton();

                        if (!backButtonWasHandledBySomethingElse)
                        {
                            OnBackToSettingsButtonPressed();
                        }
                    }
                }
            }
        }
    }
}
