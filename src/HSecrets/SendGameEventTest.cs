/*
 * Draws a column of immediate-mode GUI buttons, one per configured game event enum value. Pressing
 * a button sends that event from this GameObject, so events can be fired by hand.
 */
using UnityEngine;
using Belviro;
using Belviro.GameEvents;

namespace HSecrets
{

public class SendGameEventTest : MonoBehaviour
{
    /// <summary>
    /// The attribute limits entries to enum types from the game-event set, and each entry becomes
    /// one button labelled with its value.
    /// </summary>
    [SerializeField]
    [SerialisableType.ValidTypes(SerialisableType.ValidTypes.StandardTypeSets.GameEventEnums)]
    public SerialisableEnum[] m_gameEventTypes;

    void OnGUI()
    {
        // Pushes the buttons 90 pixels down from the top of the screen.
        GUILayout.Space(90.0f);

        GUILayout.BeginHorizontal();
        {
            GUILayout.BeginVertical();
            {
                foreach(SerialisableEnum gameEventType in m_gameEventTypes)
                {
                    string gameEventTypeString = gameEventType.Value.ToString();
                    if(GUILayout.Button(gameEventTypeString))
                    {
                        this.gameObject.SendGameEvent(gameEventType.Value);
                    }
                    GUILayout.Space(2.0f);
                }
            }
            GUILayout.EndVertical();
        }
        GUILayout.EndHorizontal();
    }
}

}
