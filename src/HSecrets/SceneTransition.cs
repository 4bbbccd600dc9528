/*
 * Describes one scene switch set up in the editor, with optional string overrides, and passes
 * itself to SceneManager when triggered. SceneManager reads the scene names and transition type
 * once, at the start of the switch.
 */
using UnityEngine;
using Belviro;
using Belviro.Core;

namespace HSecrets 
{
    public class SceneTransition : MonoBehaviour
    {
        [SerializeField] private LevelReference m_sceneToTransitionTo;
        [SerializeField] private LevelReference m_sceneToLoadAdditively;
        [SerializeField] private SceneTransitionType m_sceneTransitionType;
		[SerializeField] bool m_ignoreAdditiveScene;

        private string m_sceneToTransitionToOverride = string.Empty;
        public void SetSceneToLoadAdditivelyOverride(string sceneToLoadAdditivelyOverride) { m_sceneToLoadAdditivelyOverride = sceneToLoadAdditivelyOverride; }

        private string m_sceneToLoadAdditivelyOverride = string.Empty;
        public void SetSceneToTransitionToOverride(string sceneToTransitionToOverride) { m_sceneToTransitionToOverride = sceneToTransitionToOverride; }

        public SceneTransitionType SceneTransitionType { get { return m_sceneTransitionType; } }

        /// <summary>
        /// A non-empty override wins; otherwise the editor reference's name is returned, or an
        /// empty string when there is no reference.
        /// </summary>
        public string SceneName
        {
            get
            {
                if (m_sceneToTransitionToOverride != string.Empty)
                {
                    return m_sceneToTransitionToOverride;
                }

                if (null == m_sceneToTransitionTo)
                {
                    return string.Empty;
                }

                return m_sceneToTransitionTo.SceneName;
            }
        }

        /// <summary>
        /// The override wins even when m_ignoreAdditiveScene is set, since the flag only suppresses
        /// the editor reference. An empty result means no additive load.
        /// </summary>
        public string AdditiveSceneName
        {
            get
            {
                if (m_sceneToLoadAdditivelyOverride != string.Empty)
                {
                    return m_sceneToLoadAdditivelyOverride;
                }

                if (null == m_sceneToLoadAdditively || m_ignoreAdditiveScene)
                {
                    return string.Empty;
                }

                return m_sceneToLoadAdditively.SceneName;
            }
        }

        /// <summary>
        /// While another switch is running, this request is logged and dropped like any other.
        /// </summary>
        public void TransitionToScene()     
        {
            SingletonManager.Get<SceneManager>().TransitionTo(this);
        }
    }
}
