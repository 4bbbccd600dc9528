/*
 * Registers OnDebugMenu with DebugMenuSubscribers when the component starts, and removes it again
 * when the component is destroyed.
 */
using System;
using UnityEngine;
using RsDebugMenu;
using HSecrets;
using static HSecrets.SettingData;

public class HOSChallengeTester : MonoBehaviour
{
    [SerializeField]
    private HOSMediator m_mediator;
    private PlayerAbility m_playerAbility  = PlayerAbility.Bad;

    void Start()
    {
        DebugMenuSubscribers.Register(OnDebugMenu);
    }
    /// <summary>
    /// Deregistering here stops the debug menu from calling back into a component that no longer
    /// exists.
    /// </summary>
    void OnDestroy()
    {
        DebugMenuSubscribers.Deregister(OnDebugMenu);
    }

    void OnDebugMenu(System.Enum evtType, GameObject gObj, params object[] parameters)
    {        
        
    }


}
