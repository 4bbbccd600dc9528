/*
 * Waits a fixed four seconds, then waits until the singleton manager reports all services ready.
 * After that it logs a telemetry event every half second, forever.
 */
using UnityEngine;
using System.Collections;
using Belviro;
using Belviro.Core;
using Belviro.Network.Analytics;

namespace HSecrets
{

public class TestSendTelemetery : MonoBehaviour
{
    void Awake()
    {
        StartCoroutine(WaitAndThenSendCoroutine());
    }

    IEnumerator WaitAndThenSendCoroutine()
    {
        Logging.Log("TestSendTelemetery: started");
        // Simulate all init time
        yield return new WaitForSeconds(4.0f);

        // Now wait for all services to be initialised
        bool continueWaiting = true;
        while(continueWaiting)
        {
            // The flag is refreshed before each yield, so at least one more frame passes even when
            // the services are already ready.
            continueWaiting = !SingletonManager.AllServicesReady();
            yield return null;
        }
        Logging.Log("TestSendTelemetery: finished waiting");

        TelemetryManager telemetryManager = SingletonManager.Get<TelemetryManager>();

        while(true)
        {
            telemetryManager.LogEvent("TestSendTelemetery");
            yield return new WaitForSeconds(0.5f);
        }
    }
}

}
