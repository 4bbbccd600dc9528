/*
 * Waits until the social manager singleton is ready, then opens the friend-challenge chooser
 * popup. The popup is opened for a fixed location with the friends the manager reports for it.
 * When the popup closes, the callback logs the profile it receives.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Belviro;
using Belviro.Core;

namespace HSecrets
{

public class TestFriendChallengePopup : MonoBehaviour 
{
    [SerializeField]
    private FriendChallengeChoosePopup m_popup;

    IEnumerator Start()
    {
        while(!SingletonManager.IsReady<Belviro.Social.SocialManager>())
        {
            yield return null;
        }

        if(m_popup != null)
        {
            string locationName = "ENG_trainStation";
            List<LeaderboardData> availableFriendsList = SingletonManager.Get<Belviro.Social.SocialManager>().GetFriendsPlayingFor(locationName);
            m_popup.Initialise(locationName, FriendChallengeChoosePopupClose, availableFriendsList);
        }
    }

    /// <summary>
    /// This is the close callback handed to Initialise. A null profile is logged separately instead
    /// of being dereferenced.
    /// </summary>
    void FriendChallengeChoosePopupClose(Belviro.Social.Data.UserProfile selectedFriendUserProfile)
    {
        if(selectedFriendUserProfile != null)
        {
            Logging.Log("Selected Profile " + selectedFriendUserProfile.Name);
        }
        else
        {
            Logging.Log("Selected Profile is null");
        }
    }
}

}
