/*
 * On start, adds the current activity to ImmersiveMode.
 */
using UnityEngine;

public class NotP31ImmersiveMode : MonoBehaviour
{
    void Start()
    {
        ImmersiveMode.AddCurrentActivity();
    }
}
