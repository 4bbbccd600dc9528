/*
 * Shows the player's pending social requests as a scrolling list of entry objects and handles
 * accepting them one at a time or all together. UpdateSocialRequests pulls the current requests
 * from SocialRequestManager and creates or repositions one entry per unaccepted request, keyed by
 * UniqueId in m_requestObjects. It also destroys entries for requests that have gone and toggles
 * the empty and non-empty views. It runs once from Initialise and again on every requests-updated
 * notification from the base class. Accepting either closes the screen and hands challenge
 * requests to the MapSocialMediator, or replies through the manager, whose per-request callback
 * hides the processed entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Debug = UnityEngine.Debug;
using UnityEngine;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using Belviro.Social;
using Belviro.Social.Data;

namespace HSecrets
{
    /// <summary>
    /// Depends on SocialMediatorBase to call the two overridden handlers at the end of the class.
    /// </summary>
    public class SocialRequestsScreen : SocialMediatorBase
    {
        // DELEGATES
        private delegate void OnFinishedCenteringHandler();

        // FIELDS
        private MapSocialMediator m_controller = null;
        /// <summary>
        /// Blocks repeat presses of accept-all until the manager's completion callback clears it.
        /// </summary>
        private bool m_acceptAllSocialRequestEntriesButtonClicked = false;
        /// <summary>
        /// Blocks repeat single accepts; only the reply's completion callback clears it.
        /// </summary>
        private bool m_accepSocialRequestButtonClicked = false;   

        // Member variables
        private readonly Dictionary<string, GameObject> m_requestObjects = new Dictionary<string, GameObject>();
        /// <summary>
        /// Requests from the most recent update, including accepted ones; replaced on each update
        /// and used to spot requests that have disappeared.
        /// </summary>
        private List<SocialRequest> m_socialRequests = new List<SocialRequest>();

        // Inspector variables
        [SerializeField]
        private float m_heightOfSection = 190f;
        [SerializeField]
        private float m_spaceBetweenSection;
        [SerializeField]
        private GameObject m_socialRequests_ROOT = null;
        [SerializeField]
        private GameObject m_socialRequestEntryPrefab = null;
        [SerializeField]
        private UISlider m_slider = null;
        [SerializeField]
        private GameObject m_noMessagesROOT = null;
        [SerializeField]
        private GameObject m_gotMessagesROOT = null;
        [SerializeField]
        private UIDraggablePanel m_draggablePanel = null;
        [SerializeField]
        private UIGrid m_itemGrid = null;

        /// <summary>
        /// Drops the mediator reference and both collections so no entry objects or requests are
        /// held after the screen is gone.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            m_controller = null;
            m_socialRequests.Clear();
            m_requestObjects.Clear();
        }

        /// <summary>
        /// Must be called before any accept or close, since those go through m_controller; it also
        /// builds the list for the first time.
        /// </summary>
        public void Initialise(MapSocialMediator mediator)
        {
            m_controller = mediator;

            UpdateSocialRequests(true);
        }

        /// <summary>
        /// Challenge requests and challenge responses are handed to the mediator after closing the
        /// screen, with no reply sent. Every other type, and a response whose B is -1, is marked
        /// Accepted and sent back as a single-item reply. The guard flag is cleared only by that
        /// reply's callback, so it stays set after a challenge branch or a null or already accepted
        /// request.
        /// </summary>
        public void AcceptSocialRequestEntry(SocialRequest socialRequest)
        {
            if(m_accepSocialRequestButtonClicked) 
            {
                return;
            }
            
            m_accepSocialRequestButtonClicked = true;

            if(socialRequest != null && !socialRequest.Accepted)
            {
                bool replyToSocialRequest = false;
                switch(socialRequest.SocialRequestType)
                {
                    case SocialRequestType.CharacterChallengeRequest:
                    case SocialRequestType.FriendChallengeRequest:
                        Close();
                        m_controller.StartFriendChallenge(socialRequest);

                        replyToSocialRequest = false;
                        break;
                    case SocialRequestType.FriendChallengeResponse:
                        ChallengeRequestData challengeRequestData = socialRequest.ChallengeRequestData;
                        // B == -1 is a declined challenge, with nothing to play, so the response
                        // is just acknowledged.
                        if (challengeRequestData.B == -1)
                        {
                            replyToSocialRequest = true;
                        }
                        else
                        {
                            Close();
                            m_controller.StartFriendChallenge(socialRequest);

                            replyToSocialRequest = false;
                        }
                        break;
                    default:
                        replyToSocialRequest = true;
                        break;
                }

                // Accepted is set before the reply is sent so that HandleAwardFeedback, which
                // rejects unaccepted requests, will hide this entry.
                if(replyToSocialRequest)
                {
                    socialRequest.Accepted = true;

                    List<SocialRequest> socialRequests = new List<SocialRequest>();
                    socialRequests.Add(socialRequest);

                    SocialRequestManager socialRequestManager = SingletonManager.Get<SocialRequestManager>();
                    socialRequestManager.ReplyToSocialRequestsAsync(socialRequests,
                                                                     HandleAwardFeedback,
                                                                     delegate(bool result) 
                                                                     {                                                                      
                                                                         m_accepSocialRequestButtonClicked = false;
                                                                     });
                }
            }
        }

        /// <summary>
        /// Sends the event through GameEventRouter with this GameObject as sender; if the router is
        /// not ready the event is dropped and only an assert is raised.
        /// </summary>
        public void SendGameEvent(Enum eventType)
        {
            if (SingletonManager.IsReady<GameEventRouter>())
            {
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, this.gameObject);
            }
            else
            {
                DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
            }
        }
        
        /// <summary>
        /// Replies to every request from the last update in one call, taking a snapshot so the list
        /// passed on is separate from m_socialRequests, which later updates replace and OnDestroy
        /// clears. Accepted ones are included because m_socialRequests is not filtered.
        /// </summary>
        public void AcceptAllSocialRequestEntries()
        {
            if(m_acceptAllSocialRequestEntriesButtonClicked) 
            {
                return;
            }

            SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
            
            m_acceptAllSocialRequestEntriesButtonClicked = true;

            List<SocialRequest> socialRequests = new List<SocialRequest>();
            socialRequests.AddRange(m_socialRequests);

            SocialRequestManager socialRequestManager = SingletonManager.Get<SocialRequestManager>();
            socialRequestManager.ReplyToSocialRequestsAsync(socialRequests, 
                                                            HandleAwardFeedback, 
                                                            delegate(bool result) 
                                                            {                                      
                                                                m_acceptAllSocialRequestEntriesButtonClicked = false;
                                                            });
        }

        public void CloseButtonClicked()
        {
            SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
            Close();
        }

        /// <summary>
        /// Closing is delegated to the mediator; before Initialise it does nothing.
        /// </summary>
        private void Close()
        {
            if(m_controller != null)
            {
                m_controller.CloseSocialRequestScreen();
            }
        }

        private void CenterOnFirstRequest()
        {
        }

        /// <summary>
        /// Scrolls the panel so the given entry lands at the panel's origin. It converts the
        /// entry's world position into panel-local space and springs the panel by the negated
        /// offset at strength 8, calling callback once the spring finishes. It returns silently if
        /// the root lacks drag contents or a panel.
        /// </summary>
        private void CenterOnRequest(GameObject socialRequestEntryObject, OnFinishedCenteringHandler callback)
        {
            UIDragPanelContents dragPanelContents = m_socialRequests_ROOT.GetComponent<UIDragPanelContents>();
            if (dragPanelContents == null)
            {
                return;
            }

            UIDraggablePanel draggablePanel = dragPanelContents.draggablePanel;
            if (draggablePanel == null)
            {
                return;
            }

            Vector3 localOffset = draggablePanel.transform.worldToLocalMatrix.MultiplyPoint3x4(socialRequestEntryObject.transform.position);
            SpringPanel springPanel = SpringPanel.Begin(draggablePanel.gameObject, -localOffset, 8f);
            if (springPanel != null)
            {
                springPanel.onFinished = delegate()
                {
                    if (callback != null)
                    {
                        callback();
                    }
                };
            }
        }

        /// <summary>
        /// Waits one frame so that entries created or moved in this update are in place before the
        /// grid is told to reposition and the labels and panel are redrawn.
        /// </summary>
        private System.Collections.IEnumerator GridRepositionCoroutine()
        {
            yield return null;

            //Force the grid to reposition, because for some reason or another it doesn't do it by itself.
            m_itemGrid.repositionNow = true;

            var labels = m_socialRequests_ROOT.GetComponentsInChildren<UILabel>();
            foreach (var label in labels)
            {
                label.MarkAsChanged();
            }
            var panel = gameObject.GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.Refresh();
            }
        }

        /// <summary>
        /// Rebuilds the list from the manager. When it is empty, the first build shows the
        /// no-messages view, and later builds close the screen one frame later. Otherwise only
        /// unaccepted requests get entries, with index counting just those, so accepted ones leave
        /// no gap. Entries whose requests vanished since the last update are destroyed, the scroll
        /// position is reset, and a grid refresh is queued.
        /// </summary>
        private void UpdateSocialRequests(bool isFirstTime)
        {
            // Get Social Requests
            List<SocialRequest> socialRequests = new List<SocialRequest>();

            // Collects into a local list so the previous m_socialRequests stays available for the
            // removal pass below.
            SingletonManager.Get<SocialRequestManager>().IterateSocialRequests(delegate(SocialRequest request)
            {
                socialRequests.Add(request);
            });

            if(socialRequests.Count == 0)
            {
                if(!isFirstTime)
                {
                    StartCoroutine(CloseCoroutine());
                }
                else
                {
                    if(m_gotMessagesROOT != null)
                    {
                        m_gotMessagesROOT.SetActive(false);
                    }
                    if(m_noMessagesROOT != null)
                    {
                        m_noMessagesROOT.SetActive(true);
                    }
                }
            }
            else
            {
                if(m_noMessagesROOT != null)
                {
                    m_noMessagesROOT.SetActive(false);
                }

                int index = 0;
                SocialRequestEntry firstSocialRequestEntry = null;
                foreach(SocialRequest socialRequest in socialRequests)
                {
                    if (socialRequest.Accepted)
                    {
                        continue;
                    }

                    // Create SocialRequestEntry instance
                    SocialRequestEntry socialRequestEntry = GetOrCreateSocialRequestEntryFor(index, socialRequest);
                    // Entries are initialised only once; a reused entry keeps its original
                    // initialisation.
                    if (socialRequestEntry != null && !socialRequestEntry.IsInitialised)
                    {
                        socialRequestEntry.Initialise(this, socialRequest);
                    }

                    if(firstSocialRequestEntry == null)
                        firstSocialRequestEntry = socialRequestEntry;

                    string pos = string.Format("<{0},{1},{2}>",
                        socialRequestEntry.transform.localPosition.x,
                        socialRequestEntry.transform.localPosition.y,
                        socialRequestEntry.transform.localPosition.z);

                    Logging.Log(
                        "SocialRequestsScreen: " +
                        "SocialRequestEntry position=" + pos +
                        ", indexInList=" + index +
                        ", userId=" + socialRequest.From.UserId);

                    index++;
                }
                // Remove objects first
                List<SocialRequest> objectsToRemove = new List<SocialRequest>();

                foreach (var request in m_socialRequests)
                {
                    if (!socialRequests.Contains(request))
                    {
                        objectsToRemove.Add(request);
                    }
                }

                foreach (var request in objectsToRemove)
                {
                    var key = request.UniqueId;

                    if (m_requestObjects.ContainsKey(key))
                    {
                        var requestObject = m_requestObjects[key];

                        Destroy(requestObject);
                        m_requestObjects.Remove(key);
                    }
                }

                // Resets the scroll position so the rebuilt list starts at the top.
                if (m_draggablePanel != null)
                {
                    m_draggablePanel.ResetPosition();
                }
                StartCoroutine(GridRepositionCoroutine());

                if(m_gotMessagesROOT != null)
                {
                    m_gotMessagesROOT.SetActive(true);
                }
            }

            // Update List
            m_socialRequests = socialRequests;

            // Slider
            if(m_slider != null)
            {
                // The slider shows only with five or more requests; the count includes accepted
                // ones.
                if( m_socialRequests.Count > 4 )
                {
                    m_slider.gameObject.SetActive(true);
                }
                else
                {
                    m_slider.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Per-request callback from ReplyToSocialRequestsAsync. Each exit, whether an error or
        /// success, calls finishedCallback once if it is non-null. On success the entry is
        /// deactivated rather than destroyed, so it stays in m_requestObjects until an update no
        /// longer lists its request.
        /// </summary>
        private void HandleAwardFeedback(SocialRequest processedRequest,
                                         OnSocialRequestsUpdatedHandler finishedCallback)
        {
            if(processedRequest == null)
            {
                Logging.LogError("SocialRequestScreen: HandleAwardFeedback: processedRequest == null");
                if (finishedCallback != null)
                {
                    finishedCallback();
                }
                return;
            }

            // Only requests marked Accepted before the reply are hidden, which
            // AcceptSocialRequestEntry ensures for the single path.
            if(!processedRequest.Accepted)
            {
                Logging.LogError("SocialRequestScreen: HandleAwardFeedback: Request not accepted");
                if (finishedCallback != null)
                {
                    finishedCallback();
                }
                return;
            }

            GameObject requestObject = null;
            if(m_requestObjects.ContainsKey(processedRequest.UniqueId))
            {
                requestObject = m_requestObjects[processedRequest.UniqueId];
            }

            if(requestObject == null)
            {
                Logging.LogError("SocialRequestScreen: HandleAwardFeedback: Failed to find request object");
                if (finishedCallback != null)
                {
                    finishedCallback();
                }
                return;
            }

            SocialRequestEntry socialRequestEntry = requestObject.GetComponent<SocialRequestEntry>();
            if(socialRequestEntry == null)
            {
                Logging.LogError("SocialRequestScreen: HandleAwardFeedback: Failed to find SocialRequestEntry component");
                if (finishedCallback != null)
                {
                    finishedCallback();
                }
                return;
            }

            // Hide the processed request
            if(requestObject != null)
            {
                requestObject.SetActive(false);
            }

            if (finishedCallback != null)
            {
                finishedCallback();
            }
        }

        /// <summary>
        /// The one-frame delay keeps Close out of the same call stack as the update notification
        /// that emptied the list.
        /// </summary>
        private System.Collections.IEnumerator CloseCoroutine()
        {
            // Wait one frame
            yield return null;
            Close();
        }

        /// <summary>
        /// Null-tolerant helper that calls SetActive only when the object's activeInHierarchy
        /// differs from the wanted state.
        /// </summary>
        private void EnableObject(bool enabled, GameObject objectInHierarchy)
        {
            if (enabled)
            {
                if (objectInHierarchy != null && !objectInHierarchy.activeInHierarchy)
                {
                    objectInHierarchy.SetActive(true);
                }
            }
            else
            {
                if (objectInHierarchy != null && objectInHierarchy.activeInHierarchy)
                {
                    objectInHierarchy.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Returns the entry for the request, creating it on first sight, and places it at the slot
        /// for indexInList; for example, index 2 with height 190 and spacing 10 gives y = -400. It
        /// returns null when the root or prefab is unassigned. New objects are named with a 1-based
        /// index taken from their creation order, take the root's layer throughout, and are
        /// registered under UniqueId, so a later update reuses them.
        /// </summary>
        private SocialRequestEntry GetOrCreateSocialRequestEntryFor(int indexInList, SocialRequest socialRequest)
        {
            if (m_socialRequests_ROOT == null)
            {
                Logging.LogError("SocialRequestsScreen: m_socialRequests_ROOT == null");
                return null;
            }

            if (m_socialRequestEntryPrefab == null)
            {
                Logging.LogError("SocialRequestsScreen: m_socialRequestEntryPrefab == null");
                return null;
            }

            if (m_requestObjects.ContainsKey(socialRequest.UniqueId))
            {
                var requestObject = m_requestObjects[socialRequest.UniqueId];
                var requestEntry = requestObject.GetComponent<SocialRequestEntry>();

                var index = indexInList;
                var localHeightOfItem = (index) * m_heightOfSection;
                var spaceMultiplier = (index) * m_spaceBetweenSection;
                var localPosition = localHeightOfItem + spaceMultiplier;

                requestObject.transform.localPosition = new Vector3(0, -localPosition, 0);

                return requestEntry;
            }
            else
            {
                GameObject socialRequestObject = Instantiate(m_socialRequestEntryPrefab) as GameObject;
                socialRequestObject.SetParentTransformIdentityLocalTransforms(m_socialRequests_ROOT);
                socialRequestObject.name = "SocialRequestEntry_" + (indexInList+1);
                //Ensure the gameobject and it's children have the same layer
                socialRequestObject.layer = m_socialRequests_ROOT.layer;
                socialRequestObject.SetLayerInChildren(m_socialRequests_ROOT.layer);

                var index = indexInList;
                var localHeightOfItem = (index) * m_heightOfSection;
                var spaceMultiplier = (index) * m_spaceBetweenSection;
                var localPosition = localHeightOfItem + spaceMultiplier;

                socialRequestObject.transform.localPosition = new Vector3(0, -localPosition, 0);
                socialRequestObject.SetActive(true);

                m_requestObjects.Add(socialRequest.UniqueId, socialRequestObject);

                SocialRequestEntry requestEntry = socialRequestObject.GetComponent<SocialRequestEntry>();

                return requestEntry;
            }            
        }

        /// <summary>
        /// Refreshes the profile picture on every entry whose sender matches the updated user,
        /// skipping entries missing the component, request or sender.
        /// </summary>
        protected override void SocialManager_OnUserProfileUpdated(UserProfile userProfile)
        {
            foreach (var children in m_requestObjects)
            {
                var socialRequest = children.Value.GetComponent<SocialRequestEntry>();
                if (socialRequest == null)
                {
                    continue;
                }

                if (socialRequest.SocialRequest == null)
                {
                    continue;
                }

                if (socialRequest.SocialRequest.From == null)
                {
                    continue;
                }

                if (socialRequest.SocialRequest.From.UserId == userProfile.UserId)
                {
                    socialRequest.UpdateProfilePic();
                }
            }
        }

        /// <summary>
        /// The base handler runs first, then the list is rebuilt as a later update, so an empty
        /// result closes the screen.
        /// </summary>
        protected override void SocialManager_OnSocialRequestsUpdated()
        {
            base.SocialManager_OnSocialRequestsUpdated();
            UpdateSocialRequests(false);
        }
    }
}
