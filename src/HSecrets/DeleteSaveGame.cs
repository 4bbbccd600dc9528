/*
 * Deletes every PlayerPrefs key on start and saves, wiping locally stored data.
 */
using UnityEngine;
using Belviro;

namespace HSecrets
{
public class DeleteSaveGame : MonoBehaviour 
{
    void Start()
    {
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
        Logging.Log("Deleted local Playerprefs");
    }
}

}
