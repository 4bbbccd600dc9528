using UnityEngine;

/// <summary>
/// A button on the scene replay popup. It names the scene it replays and passes its click to the
/// popup it sits under.
/// </summary>
public class SceneReplayButton : MonoBehaviour
{
    /// <summary>
    /// The story scenes of one country, in playing order.
    /// </summary>
    public enum SceneIdentifier
    {
        Intro,
        Scene01,
        Scene02,
        Scene03,
        Scene04,
        Scene05,
        Scene06,
        Outro
    }

    [SerializeField] SceneIdentifier            m_sceneIdentifier;

// ----------------------------------------------------------------------------
    public SceneIdentifier Identifier
    {
        get { return m_sceneIdentifier; }
    }

// ----------------------------------------------------------------------------
    void OnClick()
    {
        SceneReplayPopup popup = NGUITools.FindInParents<SceneReplayPopup>(gameObject);
        if(popup != null)
        {
            popup.OnSceneButtonClicked(m_sceneIdentifier);
        }
    }
}
