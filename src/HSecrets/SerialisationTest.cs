/*
 * Serialises a newly constructed default SaveGame to a JSON string on start and logs it.
 */
using UnityEngine;
using Belviro;

namespace HSecrets
{

public class SerialisationTest : MonoBehaviour 
{
    void Start()
    {
        SaveGame saveGame = new SaveGame();

        string test = JSONSerialiserAlternative.AsString(saveGame);

        Logging.Log(test);
    }
}

}
