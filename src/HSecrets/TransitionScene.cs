/*
 * Waits until the scene manager singleton is ready, then waits three more seconds before starting
 * the serialized scene transition.
 */
using UnityEngine;
using System.Collections;
using Belviro.Core;

namespace HSecrets
{

public class TransitionScene : MonoBehaviour 
{
    [SerializeField]
    private SceneTransition m_transition;

    IEnumerator Start()
    {
        while(!SingletonManager.IsReady<SceneManager>())
        {
            yield return null;
        }

        yield return new WaitForSeconds(3.0f);

        m_transition.TransitionToScene();
    }
}

}
