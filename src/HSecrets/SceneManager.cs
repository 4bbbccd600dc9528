/*
 * Runs each scene switch as one coroutine. A fade or keyhole transition covers the game, then an
 * empty scene and a loading-screen scene are loaded in turn. The target scene loads next, along
 * with an optional additive scene, and its sprites and labels are refreshed. Finally the loading
 * screen is removed and the transition plays in reverse. Game events mark each phase,
 * m_isSwitching and m_isNearlyFinished report progress, and the loading-screen fields carry state
 * from LoadLoadingScreen to RemoveLoadingScreen.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;

namespace HSecrets
{
    public class SceneManager : SingletonBehaviour
    {
        /// <summary>
        /// Duration in seconds of each fade or keyhole tween, read through GetFadeTime.
        /// </summary>
        [SerializeField] float m_fadeTime = 0.5f;

        /// <summary>
        /// Loaded before the loading screen so the old scene's objects are gone before unused
        /// assets are unloaded; when null, that step is skipped.
        /// </summary>
        [SerializeField] LevelReference m_deliberatelyEmptyScene = null;
        [SerializeField] LevelReference m_loadingScreenScene = null;

        [SerializeField] UIWidget m_faderSprite = null;

        [SerializeField] GameObject m_fadeTransitionRoot = null;
        [SerializeField] GameObject m_keyholeTransitionRoot = null;

		[SerializeField] KeyholeScaler m_keyholeScaler = null;

        [SerializeField] GameObject m_loadingScreenRoot = null;
        [SerializeField] GameObject m_loadingBackground = null;
        /// <summary>
        /// Name of the most recently requested scene; null until the first switch, and sent as the
        /// previous scene name in screen events.
        /// </summary>
        private string m_currentScene = null;

        private bool m_isSwitching = false;

        public bool IsSwitching()
        {
            return m_isSwitching;
        }

        /// <summary>
        /// Starts true, goes false when a switch begins, and turns true again once the new scene
        /// has been entered and the loading screen removed, before the fade back into the game.
        /// </summary>
        private bool m_isNearlyFinished = true;

        public bool IsNearlyFinished()
        {
            return m_isNearlyFinished;
        }
        
        float m_loadStartTime;

        /// <summary>
        /// Reports ready only after the event router and atlas manager are ready, then announces
        /// the scene loaded at startup as entered, with an empty previous name.
        /// </summary>
        public override IEnumerator CoroutineInitialise() 
        {
            while (!SingletonManager.IsReady<GameEventRouter>())
            {
                yield return null;
            }

            while (!SingletonManager.IsReady<AtlasManager>())
            {
                yield return null;
            }

            IsReady = true;

            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenEnter, gameObject, string.Empty, Application.loadedLevelName);
        }

        void Start()
        {
            gameObject.SetLayerInChildren(20);
        }

        /// <summary>
        /// A request made while a switch is running is logged and dropped, not queued.
        /// </summary>
        public void TransitionTo(SceneTransition sceneTransition)
        {
            if(m_isSwitching)
            {
                Logging.LogError("SceneManager: Trying to transition to scene '" + sceneTransition.SceneName + "' when already transitioning");
                return;
            }

            StartCoroutine(DoSwitchScene(sceneTransition));        
        }

        /// <summary>
        /// Set by LoadLoadingScreen, then used and cleared by RemoveLoadingScreen; both stay null
        /// when the loading-screen scene or its root object is missing.
        /// </summary>
        GameObject m_loadingScreen_ROOT;
        LoadingScreenBehaviour m_loadingScreenBehaviour;

        /// <summary>
        /// Loads the loading-screen scene and waits a frame for the load to finish before finding
        /// its root object by name. Tips show only on keyhole transitions with tips enabled; in
        /// that case the tip index is advanced and an extra second passes before the compass
        /// appears. The clock used by WaitForMinimumLoadTime starts at the end.
        /// </summary>
        private IEnumerator LoadLoadingScreen(object parameters)
        {
            LoadingScreenData loadingScreenData = (LoadingScreenData)parameters;

            if (null != m_loadingScreenScene)
            {
                Application.LoadLevel(m_loadingScreenScene.SceneName);
                yield return null;
            }

            if(null != m_loadingScreenScene)
            {
                m_loadingScreen_ROOT = GameObject.Find("LoadingScreen_ROOT");
                if(null != m_loadingScreen_ROOT)
                {
                    m_loadingScreenBehaviour = m_loadingScreen_ROOT.GetComponent<LoadingScreenBehaviour>();
                    if(null != m_loadingScreenBehaviour)
                    {
                        yield return new WaitForSeconds(0.2f);
                        m_loadingScreenBehaviour.ShowMainFadeItems(loadingScreenData.isKeyholeTransition && loadingScreenData.shouldShowTips);

                        if(loadingScreenData.isKeyholeTransition)
                        {
                            if(loadingScreenData.shouldShowTips && SingletonManager.IsReady<SettingData>())
                            {
                                var sd = SingletonManager.Get<SettingData>();
                                sd.IncrementTipTextIndex();
                            }
                            yield return new WaitForSeconds(1.0f);
                        }
                        m_loadingScreenBehaviour.ShowCompass();
                    }
                }
            }
            m_loadStartTime = Time.realtimeSinceStartup;
            yield return new WaitForSeconds(0.2f);
        }

        /// <summary>
        /// Only keyhole transitions with tips enabled are held back. If less than
        /// MinimumLoadTimeInSeconds has passed since m_loadStartTime, it waits that full minimum.
        /// For example, a minimum of 3 and a load of 1.2 adds a 3 second wait, and a fade
        /// transition never waits.
        /// </summary>
        private IEnumerator WaitForMinimumLoadTime(bool isKeyholeTransition, bool shouldShowTips)
        {
            float loadEndTime = Time.realtimeSinceStartup;
            float loadTime = loadEndTime - m_loadStartTime;

            float minimumLoadTimeInSeconds = SingletonManager.Get<SettingData>().MinimumLoadTimeInSeconds;
            if (shouldShowTips)
            {
                if(isKeyholeTransition && loadTime < minimumLoadTimeInSeconds)
                {
                    yield return new WaitForSeconds(minimumLoadTimeInSeconds);
                }
            }
        
            yield return null;        
        }

        /// <summary>
        /// Hides the compass and starts the fade-down animations, allowing one second for them,
        /// then destroys the loading-screen root. It does nothing when no loading-screen scene is
        /// set.
        /// </summary>
        private IEnumerator RemoveLoadingScreen(object parameters)
        {
            LoadingScreenData loadingScreenData = (LoadingScreenData)parameters;

            if(null != m_loadingScreenScene)
            {
                if(null != m_loadingScreenBehaviour)
                {
                    m_loadingScreenBehaviour.HideCompass();
                    m_loadingScreenBehaviour.HideMainFadeItems(loadingScreenData.isKeyholeTransition && loadingScreenData.shouldShowTips);
                    yield return new WaitForSeconds(1.0f);
                }

                if(null != m_loadingScreen_ROOT)
                {
                    Destroy(m_loadingScreen_ROOT);
                }
                m_loadingScreen_ROOT        = null;
                m_loadingScreenBehaviour    = null;
                yield return null;
            }
        }

        /// <summary>
        /// Carries the transition kind and tip choice into the loading-screen coroutines; these are
        /// started by name, so each takes a single object argument.
        /// </summary>
        class LoadingScreenData
        {
            public bool isKeyholeTransition;
            public bool shouldShowTips;
        }

        private IEnumerator DoSwitchScene(SceneTransition sceneTransition)
        {
            #region setup
            // Both flags change first, so IsSwitching rejects new requests for the whole
            // coroutine.
            m_isSwitching           = true;
            m_isNearlyFinished      = false;
            string newSceneName     = sceneTransition.SceneName;
            string newAdditiveSceneName = sceneTransition.AdditiveSceneName;
            string oldSceneName     = m_currentScene;
            SceneTransitionType typeOfTransition = sceneTransition.SceneTransitionType;
            m_currentScene          = newSceneName;       
            // Dump memory to log
            DebugAssetProfiler assetProfiler = SingletonManager.Get<DebugAssetProfiler>();
            if (assetProfiler)
            {
                assetProfiler.TakeSample();
            }

            // From here on only the copied names and type are used, not the transition object.
            sceneTransition         = null;
            #endregion
        
            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenExit, gameObject, oldSceneName, newSceneName);

            yield return null;
            
            if(null != m_loadingScreenRoot)
            {
                m_loadingScreenRoot.SetActive(true);
            }

            yield return null;

            // Defaults to keyhole and only the Fade case clears it. A transition type matched by
            // neither case plays no cover animation but is treated as keyhole for tips and timing.
            bool isKeyholeTransition = true;

            // Fade out and wait
            switch (typeOfTransition) 
            {
                case SceneTransitionType.Fade:
	                isKeyholeTransition = false;
                    yield return StartCoroutine(FadeGameToLoadingScreen());
                break;

                case SceneTransitionType.KeyHole:       
                    yield return StartCoroutine(KeyholeGameToLoadingScreen());
                break;
            }
            
            #region load the deliberately empty scene, then load the loading screen scene
            // Switching to an empty scene first lets the old scene's objects be destroyed before
            // atlases are cleared and unused assets unloaded.
            if (null != m_deliberatelyEmptyScene)
            {
                yield return Application.LoadLevelAsync(m_deliberatelyEmptyScene.SceneName);
                yield return null;
            }

            // cleanup
            SingletonManager.Get<AtlasManager>().ClearReferencedAtlases(false);
            yield return Resources.UnloadUnusedAssets();
            
            // Tips stay off when settings are not ready yet.
            bool shouldShowTips = false;
            if(SingletonManager.IsReady<SettingData>())
            {
                shouldShowTips = SingletonManager.Get<SettingData>().ShouldShowTips();
            }
            LoadingScreenData loadingScreenData = new LoadingScreenData(){isKeyholeTransition = isKeyholeTransition, shouldShowTips = shouldShowTips};

            yield return StartCoroutine("LoadLoadingScreen", loadingScreenData);
            #endregion

            // Atlas references are cleared a second time, with the loading screen now in place,
            // before the target scene loads.
            SingletonManager.Get<AtlasManager>().ClearReferencedAtlases(false);
            yield return Application.LoadLevelAsync(newSceneName);            
            yield return new WaitForSeconds(0.2f);
            
            // load the scene, possibly additively
            if (!string.IsNullOrEmpty(newAdditiveSceneName))
            {
                yield return Application.LoadLevelAdditiveAsync(newAdditiveSceneName);
            }

            // Sprites and labels are refreshed only after the additive scene has loaded, so both
            // scenes are covered.
            SingletonManager.Get<AtlasManager>().UpdateAllSpritesInScene();
            SingletonManager.Get<FontManager>().UpdateAllLabelsInScene();

            yield return new WaitForSeconds(0.2f);

            yield return StartCoroutine(WaitForMinimumLoadTime(isKeyholeTransition, shouldShowTips));

            yield return null;
            
            // ScreenEnter is sent while the loading screen is still showing, before it is removed
            // and before the fade into the game.
            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenEnter, gameObject, oldSceneName, newSceneName);

            yield return StartCoroutine("RemoveLoadingScreen", loadingScreenData);

            yield return Resources.UnloadUnusedAssets();
            System.GC.Collect();
            m_isNearlyFinished = true;

            switch (typeOfTransition)
            {
                case SceneTransitionType.Fade:
                    yield return StartCoroutine(FadeLoadingScreenToGame());
                break;

                case SceneTransitionType.KeyHole:
                    yield return StartCoroutine(KeyholeLoadingScreenToGame());
                break;
            }

            if(null != m_loadingScreenRoot)
            {
                m_loadingScreenRoot.SetActive(false);
            }

            // Dump memory to log
            if (assetProfiler)
            {
                assetProfiler.TakeSample();
            }

            // Cleared only after the fade back in, so a new TransitionTo succeeds only once the
            // whole sequence has finished.
            m_isSwitching = false;
        }
        
        private float GetFadeTime() 
        {
            return m_fadeTime;
        }

        private void ShowLoadingIcon(GameObject gameObject)
        {
            if(null != m_loadingBackground)
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenLoadingIconShow, gameObject);
                m_loadingBackground.SetActive(true);
            }
            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenLoadingIconShow, gameObject);
        }

        /// <summary>
        /// Hides the background and sends the hide event only when a loading background is set.
        /// </summary>
        private void HideLoadingIcon(GameObject gameObject)
        {
            if(null != m_loadingBackground)
            {
                m_loadingBackground.SetActive(false);
                SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenLoadingIconHide, gameObject);
            }
        }

        #region keyhole transitions
        /// <summary>
        /// Enables the keyhole root and starts the scaler's outward tween, then polls each frame
        /// until the tween's callback shows the loading icon and clears isTweening. The do-while
        /// waits at least one frame even if the callback fires at once.
        /// </summary>
        private IEnumerator KeyholeGameToLoadingScreen()
        {
            if (null != m_keyholeTransitionRoot)
            {
                m_keyholeTransitionRoot.SetActive(true);
            }

            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenStartFadeDown, gameObject);

			bool isTweening = true;
            m_keyholeScaler.TransitionOut(GetFadeTime(), () => {ShowLoadingIcon(gameObject); isTweening = false;});

			do
			{
				yield return null;
			}
			while(isTweening);

            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenStartLevelLoad, gameObject);

            if (null != m_keyholeTransitionRoot)
            {
                m_keyholeTransitionRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Mirrors the outward keyhole: hides the loading icon a frame after enabling the keyhole
        /// root, then waits for the scaler's inward tween before sending ScreenEndFadeup.
        /// </summary>
        private IEnumerator KeyholeLoadingScreenToGame()
        {
            if(null != m_keyholeTransitionRoot)
            {
                m_keyholeTransitionRoot.SetActive(true);
            }

            yield return null;
            HideLoadingIcon(gameObject);

            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenStartFadeup, gameObject);

            // Start keyhole_fading in          
            bool isTweening = true;
            m_keyholeScaler.TransitionIn(GetFadeTime(), () => {isTweening = false;});
            while(isTweening)
            {
                yield return null;
            }

            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenEndFadeup, gameObject);

            if (null != m_keyholeTransitionRoot)
            {
                m_keyholeTransitionRoot.SetActive(false);
            }

            yield return null;
        }

        private IEnumerator KeyholeLoadingScene(float alpha0, float alpha1, float span)
        {
        	double start = AudioSettings.dspTime;
            double time = 0U;
            do 
            {
                float ratio = Mathf.Clamp01((float)time / span);
                float alpha = Mathf.Lerp(alpha0, alpha1, ratio);
                SetFadeAmount(alpha);
                yield return null;
                time = AudioSettings.dspTime - start;
            }
            while (time < span);

            SetFadeAmount(alpha1);
        }
        #endregion

        #region fade transitions

        /// <summary>
        /// Sets the fader fully transparent before enabling its root so it does not appear at an
        /// old alpha, then fades it to opaque over the fade time.
        /// </summary>
        private IEnumerator FadeGameToLoadingScreen()
        {
            if(null != m_fadeTransitionRoot) 
            {
                SetFadeAmount(0.0f);                
                m_fadeTransitionRoot.SetActive(true);
            }

            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenStartFadeDown, gameObject);
            yield return StartCoroutine(FadeLoadingScene(0.0f, 1.0f, GetFadeTime()));

            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenStartLevelLoad, gameObject);

            yield return null;
            ShowLoadingIcon(gameObject);

            if (null != m_fadeTransitionRoot) 
            {
                m_fadeTransitionRoot.SetActive(false);
            }
        }

        private IEnumerator FadeLoadingScreenToGame()
        {
            if(null != m_fadeTransitionRoot)
            {
                m_fadeTransitionRoot.SetActive(true);
            }

            yield return null;
            HideLoadingIcon(gameObject);

            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenStartFadeup, gameObject);
            yield return StartCoroutine(FadeLoadingScene(1.0f, 0.0f, GetFadeTime()));

            SingletonManager.Get<GameEventRouter>().SendEvent(SceneManagerGameEvents.ScreenEndFadeup, gameObject);

            if (null != m_fadeTransitionRoot) 
            {
                SetFadeAmount(0.0f);                
                m_fadeTransitionRoot.SetActive(false);
            }

            yield return null;
        }

        /// <summary>
        /// Sets the fader alpha by elapsed audio DSP time; for example, with a span of 0.5, at 0.25
        /// seconds the alpha is halfway between the two values. The loop runs at least once. The
        /// end alpha is set after the loop because the last value inside it was set before the
        /// elapsed time reached span.
        /// </summary>
        private IEnumerator FadeLoadingScene(float alpha0, float alpha1, float span)
        {
        	double start = AudioSettings.dspTime;
            double time = 0U;
            do 
            {
                float ratio = Mathf.Clamp01((float)time / span);
                float alpha = Mathf.Lerp(alpha0, alpha1, ratio);
                SetFadeAmount(alpha);
                yield return null;
                time = AudioSettings.dspTime - start;
            }
            while (time < span);

            SetFadeAmount(alpha1);
        }

        /// <summary>
        /// m_faderSprite must be assigned; it is used without a null check.
        /// </summary>
        private void SetFadeAmount(float alpha)
        {
            m_faderSprite.alpha = alpha;
        }
        #endregion
    }
}
