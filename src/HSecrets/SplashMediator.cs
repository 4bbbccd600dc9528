/*
 * Runs the splash screen from one coroutine started in Awake. It shows the version label and waits
 * until every service registered with the singleton manager reports ready and a minimum display
 * time has passed. It then restores saved volume levels, sends startup audio telemetry and loads
 * the HD or SD title scene. WaitForGameDataAndGetTimeoutSettings reads the minimum time first.
 * IterateServices then runs once per frame to count ready services and update the progress bar and
 * text, measuring time from the shared start time.
 */
using System.Collections;
using System.Text;
using Belviro;
using Belviro.Core;
using UnityEngine;

namespace HSecrets
{    
    using Belviro.GameEvents;

    public class SplashMediator : MonoBehaviour
    {             
        [SerializeField]
        private UISlider m_progressBar;
         
        [SerializeField]
        private UILabel m_progressText;

        [SerializeField]
        private UILabel m_versionText;

        /// <summary>
        /// Time.time when the splash coroutine began; every elapsed-time check measures from here,
        /// so the fixed one-second waits count toward the minimum.
        /// </summary>
        private float m_startedWaitingInSeconds;
        /// <summary>
        /// Default minimum splash time, replaced only by a positive value from SettingData.
        /// </summary>
        private float m_minimumWaitTimeInSeconds = 2.0f;
        /// <summary>
        /// Last whole second at which progress was logged; starting at -1 means the first eligible
        /// second is always logged.
        /// </summary>
        private int m_lastLogSeconds = -1;

        private void Awake() 
        {      
            EtceteraAndroidManager.alertCancelledEvent += this.EtceteraAndroidManager_alertCancelledEvent;
            EtceteraAndroidManager.alertCancelledEvent -= this.EtceteraAndroidManager_alertCancelledEvent;
            EtceteraAndroid.setSystemUiVisibilityToLowProfile(true);
            EtceteraAndroid.setAlertDialogTheme(4);

            Prime31.TwitterManager.loginSucceededEvent += this.TwitterManager_loginSucceededEvent;
            Prime31.TwitterManager.loginSucceededEvent -= this.TwitterManager_loginSucceededEvent;
       
            StartCoroutine(SplashWaitingCoroutine());        
        }
        


        private void TwitterManager_loginSucceededEvent(string obj)
        {
        }

        private void TwitterManager_twitterInitializedEvent()
        {



        }

        private void EtceteraAndroidManager_alertCancelledEvent()
        {
    
        }                    
        
        private IEnumerator WaitForGameDataAndGetTimeoutSettings() 
        {   
            yield return new WaitForSeconds(1.0f);
            while (!SingletonManager.IsReady<SettingData>())
            {
                yield return null;
            }
            
            SettingData settingData = SingletonManager.Get<SettingData>();
            // A zero or negative setting leaves the 2 second default in place.
            if (settingData.SplashMinimumWaitTimeInSeconds > 0.0f)
            {
                m_minimumWaitTimeInSeconds = settingData.SplashMinimumWaitTimeInSeconds;
            }

            Logging.Log("GamePauseDetection: m_minimumWaitTimeInSeconds = " + m_minimumWaitTimeInSeconds);
        }

        private IEnumerator SplashWaitingCoroutine() 
        {            
            Logging.Log("Splash: started");
            m_startedWaitingInSeconds = Time.time;
            yield return new WaitForSeconds(1.0f);
           
            while(!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
            {
                yield return null;
            }                
            ApplicationSettings appSettings = SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings;            

            bool shouldDisplayProgressText = false;
            // Only the Development profile shows the per-service progress text; otherwise the
            // label keeps whatever state it has in the scene.
            if (appSettings.friendlyProfileName == ProfileFriendlyName.Development)
            {
                shouldDisplayProgressText = true;
            }

            if (shouldDisplayProgressText && (m_progressText != null))
            {
                m_progressText.gameObject.SetActive(true);
            }

            // Set the version.
            string appVersionDescription = string.Format("v{0}", appSettings.bundleVersion);
            if (m_versionText != null)
            {
                m_versionText.text = appVersionDescription;
            }
            
            yield return null;

            while (!SingletonManager.IsReady<GameEventRouter>())
            {
                yield return null;
            }            
            SingletonManager.Get<GameEventRouter>().SendEvent(SplashGameEvents.SplashLoading, this.gameObject);

            // Monitor all services
            int total = SingletonManager.GetTotalNumberOfServices();
            Logging.Log("Splash: Number of services " + total);
            
            // Must finish before the wait loop, so the loop compares against the configured
            // minimum rather than the default.
            yield return StartCoroutine(WaitForGameDataAndGetTimeoutSettings());

            bool continueWaiting = true;

            // Loops once per frame while any service is not ready or the minimum time has not
            // passed. With a 3 second minimum and every service ready after 1.5 seconds, it keeps
            // running until 3 seconds have elapsed since the start.
            while (continueWaiting)
            {
                continueWaiting = IterateServices();

                // Check elapsed time
                float currentWaitTime = Time.time - m_startedWaitingInSeconds;
                if (m_minimumWaitTimeInSeconds > currentWaitTime)
                {
                    continueWaiting = true;
                }

                yield return null;
            }

            // Apply saved audio volume levels.
            if (SingletonManager.IsReady<SaveGameBehaviour>())
            {
                // Runs before the frame wait and the telemetry call below, so the telemetry
                // follows the restored volumes.
                SingletonManager.Get<SaveGameBehaviour>().Data.RestoreVolumeLevelsFromSaveGame();
            }

            // After loading (and applying) the volume levels from the save game, send the audio telemetry.
            yield return null;
            if (SingletonManager.IsReady<HardwareVolumeMeter>())
            {
                SingletonManager.Get<HardwareVolumeMeter>().SendStartupAudioTelemetry();
            }

            // Falls back to the SD title scene when the atlas manager is not ready, because
            // readiness is only checked here, not waited on.
            if (SingletonManager.IsReady<AtlasManager>() && SingletonManager.Get<AtlasManager>().IsUsingHDTextures)
            {    
                yield return Application.LoadLevelAsync("TitleScreenHD");
            }
            else
            {
                yield return Application.LoadLevelAsync("TitleScreenSD");
            }
            Logging.Log("Splash finished");
        }

        /// <summary>
        /// Is there more processing?
        /// </summary>
        /// <returns>returns true if we need to continue waiting</returns>
        private bool IterateServices()
        {
            // Define all output variables
            int total = 0;
            int totalReady = 0;
            StringBuilder progressText = new StringBuilder();

            // Find all objects first
            SingletonManager.IterateServices(delegate(SingletonBehaviour singletonBehaviour)
            {
                if (singletonBehaviour == null)
                {
                    return;
                }
                    
                total++;
                bool isReady = singletonBehaviour.IsReady;
                if (isReady)
                {
                    totalReady++;
                }
                
                string gameObjectName = "<unknown>";
                if (!string.IsNullOrEmpty(singletonBehaviour.name))
                {
                    gameObjectName = singletonBehaviour.name;
                    if (string.IsNullOrEmpty(gameObjectName))
                    {
                        gameObjectName = "<unknown>";
                    }
                }
                
                string waitingFor = "<unknown>";
                if (singletonBehaviour.WaitingFor != null)
                {
                    waitingFor = singletonBehaviour.WaitingFor.GetIsWaitingFor();
                    if (string.IsNullOrEmpty(waitingFor))
                    {
                        waitingFor = "<unknown>";
                    }   
                }                                     
                
                // Each service adds one line: its name, Ready or Not Ready, and what it is waiting
                // for.
                progressText.AppendFormat("{0} ({1}, {2})\n", 
                        gameObjectName, 
                        isReady ? "Ready" : "Not Ready",
                        waitingFor);
            });

            float currentWaitTime = Time.time - m_startedWaitingInSeconds;

            // Don't print anything if we're still displaying the loading logo
            if (currentWaitTime > this.m_minimumWaitTimeInSeconds)
            {
                // Logged only after the minimum time, and at most once for each whole second that
                // is a multiple of five. At 5.3 s and 5.8 s the floor is 5 both times, so only the
                // first call logs, and the next log comes at 10 s.
                int currentLogSeconds = Mathf.FloorToInt(currentWaitTime);
                int currentModSeconds = currentLogSeconds % 5;
                if (currentModSeconds == 0 && this.m_lastLogSeconds != currentLogSeconds)
                {
                    this.m_lastLogSeconds = currentLogSeconds;
                    Logging.Log("Splash: " + progressText.ToString());    
                }
            }

            float progress = 0.0f;
            if (total > 0)
            {
                // Ready services give 90 percent and elapsed time relative to the minimum gives
                // the other 10 percent. With 3 of 4 ready after 1 of 2 seconds: 0.9 * 3 / 4 + 0.1
                // * 1 / 2 = 0.725. With no registered services the bar stays at 0.
                progress = 0.9f * totalReady / total + 0.1f * currentWaitTime / m_minimumWaitTimeInSeconds;
            }

            if (m_progressBar != null)
            {
                m_progressBar.value = progress;
            }

            if (m_progressText != null)
            {
                m_progressText.text = progressText.ToString();
            }
            
            // Waiting continues while some registered services are not ready.
            return totalReady < total;
        }
    }
}
