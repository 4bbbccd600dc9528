namespace Belviro
{
    using System.Collections;
    using UnityEngine;

    public class ShowFatalError : MonoBehaviour
    {
        private FatalErrorParameters m_fatalErrorParameters;

        public FatalErrorParameters FatalErrorParameters
        {
            get { return this.m_fatalErrorParameters; }
        }

        /// <summary>
        /// The object must persist, because LoadCoroutine spans two level loads and
        /// FatalErrorMediator in FatalErrorScene looks it up with FindObjectOfType.
        /// </summary>
        private void Awake()
        {
            // This object should live for the entire application lifetime
            DontDestroyOnLoad(this);

            StartCoroutine(LoadCoroutine());
        }

        public void Initialise(FatalErrorParameters fatalErrorParameters)
        {
            this.m_fatalErrorParameters = fatalErrorParameters;
        }

        private IEnumerator LoadCoroutine()
        {
            // Wait until the end of this frame
            yield return null;

            // Load a blank scene, which will unload the current level
            Application.LoadLevel("DeliberatelyEmptyScene");

            // Wait until the end of this frame
            yield return null;

            // Destroy the Fabric audio
            Logging.Log("FatalError: About to stop music");
            // By the time of this lookup, the blank scene has replaced the previous level.
            GameObject fabricHierarchyGameObject = GameObject.Find("AudioFabricHierachyDOM");
            if (fabricHierarchyGameObject != null)
            {
                // Destroy the Fabric hierarchy, which will also stop any mixers/busses
                Destroy(fabricHierarchyGameObject);
            }
            else
            {
                Logging.LogError("RestartGame: Failed to find AudioFabricHierachyDOM");
            }

            // Load the fatal error scene
            Application.LoadLevel("FatalErrorScene");
        }

        /// <summary>
        /// AddComponent runs Awake at once, and the coroutine pauses at its first yield, so
        /// Initialise sets the parameters before any level loads. Each call creates another
        /// persistent object.
        /// </summary>
        public static void ShowNow(FatalErrorParameters fatalErrorParameters)
        {
            GameObject showFatalErrorGameObject = new GameObject("TMP_FATALERROR");

            ShowFatalError showFatalError = showFatalErrorGameObject.AddComponent<ShowFatalError>();
            showFatalError.Initialise(fatalErrorParameters);
        }
    }

    // End of ShowFatalError.cs
}
