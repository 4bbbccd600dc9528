/*
 * Waits until the application settings singleton is ready and, when running in the editor, sets
 * the logging level from those settings. It then waits for the atlas manager and loads the HD or
 * SD splash scene, depending on whether HD textures are in use. All of it runs as one coroutine
 * started from Awake, so each wait spans frames instead of blocking.
 */
namespace HSecrets
{
    using System.Collections;
    using Belviro;
    using Belviro.Core;
    using UnityEngine;

    public class InitialLoadingScreenMediator : MonoBehaviour
    {
        private void Awake() 
        {
            StartCoroutine(InitialLoadingCoroutine());
        }

        private IEnumerator InitialLoadingCoroutine() 
        {
            Logging.Log("InitialLoading: started");

            // Checks once per frame, so the settings are read only after the singleton reports
            // ready.
            while (!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
            {
                yield return null;
            }

            ApplicationSettings appSettings = SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings;
            
            // Outside the editor the logging level is left as it was.
            if (Application.isEditor)
            {
                if (appSettings.EnableLoggingInEditor)
                {
                    //turn on detailed logging
                    Logging.CurrentLoggingLevel = Logging.LoggingLevel.All;
                }
                else
                {
                    //turn off detailed logging
                    Logging.CurrentLoggingLevel = Logging.LoggingLevel.Warnings;
                }
            }            
            Logging.LogError("InitialLoading: CurrentLoggingLevel=" + Logging.CurrentLoggingLevel);
            yield return null;
            
            //wait for atlas load to finish to determine whether we load hd or sd
            while (!SingletonManager.IsReady<AtlasManager>())
            {
                yield return null;
            }

            if (SingletonManager.Get<AtlasManager>().IsUsingHDTextures)
            {
                yield return Application.LoadLevelAsync("SplashHD");
            }
            else
            {
                yield return Application.LoadLevelAsync("SplashSD");
            }        
    
            Logging.Log("InitialLoading: finished");
        }
    }
}
