/*
 * Waits once per frame until the SaveGameBehaviour singleton reports ready, then logs and sets a
 * ready flag. OnGUI and CreateSaveGameForVersion have empty bodies.
 */
using UnityEngine;
using System.Collections;
using Belviro;
using Belviro.Core;

namespace HSecrets
{

public class SaveGameUpgradeTest : MonoBehaviour
{
    private bool m_isReady = false;

    private IEnumerator Start()
    {
        Logging.Log("SaveGameUpgradeTest: waiting for Savegame ...");
        // Start runs as a coroutine, so each yield resumes on the next frame.
        while (!SingletonManager.Get<SaveGameBehaviour>().IsReady)
        {
            yield return null;
        }
        Logging.Log("SaveGameUpgradeTest: Savegame ready");
        m_isReady = true;
    }

    void OnGUI()
    {
    } 

    void CreateSaveGameForVersion(int version)
    {
    }
}

}
