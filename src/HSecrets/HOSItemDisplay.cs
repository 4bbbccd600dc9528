/*
 * Drives one slot of the item list. It takes the next unfound item from a list it is given, marks
 * that item active, and animates a marble carrying the item's list sprite off screen and back in
 * through the TransitionToNewItem coroutine. InitialiseItem and UpdateItem both run GetNextItem,
 * then SetSpriteFromItem, then the coroutine. The coroutine ends by calling the mediator's
 * OnItemDisplayFinishedTransition. In list-per-item-slot (cascade) mode, the next two items of the
 * list also show as smaller preview marbles that move up a slot as items are found. HasActiveItem
 * and GetItem report the shown item only after a transition has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Belviro;
using Belviro.Core;
using Belviro.Localisation;

namespace HSecrets
{
    public class HOSItemDisplay : MonoBehaviour
    {
        /// <summary>
        /// The marble that carries the current item. Its world position, taken in InitialiseItem,
        /// is the onscreen target for every transition and the value GetTargetPosition returns.
        /// </summary>
        [SerializeField]
        private GameObject                  m_mainMarble = null;

        /// <summary>
        /// Receives the UISprite added in InitialiseItem; the pop particles are also placed at its
        /// local position.
        /// </summary>
        [SerializeField]
        private GameObject                  m_iconRoot = null;
        [SerializeField]
        private UISprite                    m_iconBackgroundSprite = null;
        [SerializeField]
        private UISprite                    m_iconHighlightSprite = null;

        /// <summary>
        /// Preview marbles for cascade mode. 01 shows the item after the current one and 02 the one
        /// after that. 03 only slides in during a transition to carry that second item into 02's
        /// slot.
        /// </summary>
        [SerializeField]
        private GameObject                  m_nextMarble01 = null;
        [SerializeField]
        private GameObject                  m_nextMarble02 = null;
        [SerializeField]
        private GameObject                  m_nextMarble03 = null;

        [SerializeField]
        private UISprite                    m_nextBackgroundSprite01 = null;
        [SerializeField]
        private UISprite                    m_nextBackgroundSprite02 = null;
        [SerializeField]
        private UISprite                    m_nextBackgroundSprite03 = null;

        [SerializeField]
        private GameObject                  m_particlesPop = null;

        /// <summary>
        /// Added once and reused. It is destroyed and set to null when the list runs out, which
        /// makes HasItem and HasActiveItem return false. Its name is copied from the item's own
        /// UISprite so HasItem can match items by name.
        /// </summary>
        private UISprite                    m_sprite = null;
        private HOSItem                     m_item = null;
        /// <summary>
        /// Set by the panel before InitialiseItem. It may be shared with other displays or be this
        /// display's own list; null leaves the display without an item.
        /// </summary>
        private List<HOSItem>               m_itemList = null;
        private UILabel                     m_textSlot = null;
        private Vector3                     m_originalPosition = Vector3.zero;
        /// <summary>
        /// True until the first transition ends. The first transition snaps the marbles off screen
        /// and slides them in instead of running the cascade shift.
        /// </summary>
        private bool                        m_isFirstTransition = true;
        /// <summary>
        /// Local slots of the first and second preview marbles, fixed in InitialiseItem. The
        /// cascade moves marble 02 into the 01 slot and marble 03 into the 02 slot.
        /// </summary>
        private Vector3                     m_originalNextMarble01LocalPosition = Vector3.zero;
        private Vector3                     m_originalNextMarble02LocalPosition = Vector3.zero;
        /// <summary>
        /// Starts true so no item counts as active until the first transition completes; it is set
        /// again at the start of each transition.
        /// </summary>
        private bool                        m_isTransitioning = true;

        public void SetItemList(List<HOSItem> itemList)
        {
            m_itemList = itemList;
        }

        public void SetTextSlot(UILabel textSlot)
        {
            m_textSlot = textSlot;
        }

        /// <summary>
        /// Prepares the display and shows its first item. SetItemList, and SetTextSlot if used,
        /// must be called first, since the first item is taken from that list here.
        /// </summary>
        public void InitialiseItem(HOSMediator mediator, UIAtlas listItemAtlas, string spriteNameExtension, HOSGUISettings guiSettings)
        {
            // Pop particles are hidden and placed over the icon so the next transition can show
            // them there.
            if (m_particlesPop != null)
            {
                m_particlesPop.SetActive(false);
                m_particlesPop.transform.localPosition = m_iconRoot.gameObject.transform.localPosition;
            }
            gameObject.SetActive(true);

            // InitialiseItem may run again after the list ran dry and the sprite was destroyed, so
            // a new UISprite is added only when none exists.
            if (m_sprite == null)
            {
                m_sprite = m_iconRoot.gameObject.AddComponent<UISprite>();
            }

            // Higher NGUI depth draws above; chain-reaction mode raises the icon from 4 to 10.
            m_sprite.depth = 4;
            if (mediator.ShouldUseChainReaction())
            {
                m_sprite.depth = 10;
            }

            // Outside cascade mode the preview marbles are never used, so they are hidden.
            if (mediator.UsesListPerItemSlot() == false)
            {
                m_nextMarble01.SetActive(false);
                m_nextMarble02.SetActive(false);
                m_nextMarble03.SetActive(false);
            }

            m_originalPosition = m_mainMarble.transform.position;
            m_originalNextMarble01LocalPosition = new Vector3(0, 35.0f, 0);
            m_originalNextMarble02LocalPosition = new Vector3(0, 61.0f, 0);

            // GetNextItem also marks the chosen item ShownAndActive, so its state changes before
            // the animation starts.
            HOSItem item = GetNextItem();
            SetSpriteFromItem(mediator, item, listItemAtlas, spriteNameExtension, guiSettings);
        }

        /// <summary>
        /// Returns the first item in the list that is neither found nor active and marks it
        /// ShownAndActive, or null when none is left or there is no list. When several displays
        /// share one list, this active state stops them from taking the same item: with A, B, C and
        /// two displays, the first takes A and the second skips A and takes B.
        /// </summary>
        private HOSItem GetNextItem()
        {
            HOSItem nextItem = null;

            if (m_itemList != null)
            {
                foreach (HOSItem item in m_itemList)
                {
                    if (item.IsFound() == false && item.IsActive() == false)
                    {
                        item.SetState(HOSItem.State.ShownAndActive);

                        nextItem = item;
                        break;
                    }
                }
            }

            return nextItem;
        }

        /// <summary>
        /// Returns the element right after searchItem, or null when searchItem is the last element,
        /// is not in the list, or the list is null. With A, B, C: after A comes B, after C comes
        /// null.
        /// </summary>
        private HOSItem GetItemAfterItem(HOSItem searchItem)
        {
            HOSItem foundItem = null;

            bool foundSearchItem = false;

            if (m_itemList != null)
            {
                foreach (HOSItem item in m_itemList)
                {
                    if (foundSearchItem == false)
                    {
                        if (item == searchItem)
                        {
                            foundSearchItem = true;
                        }
                        continue;
                    }

                    foundItem = item;
                    break;
                }
            }

            return foundItem;
        }

        /// <summary>
        /// In cascade mode the two items after the new one are looked up for the preview marbles.
        /// nextNextItem is looked up from nextItem, so for list A, B, C and item B this gives C,
        /// then null.
        /// </summary>
        private void SetSpriteFromItem(HOSMediator mediator, HOSItem item, UIAtlas itemListAtlas, string spriteNameExtension, HOSGUISettings guiSettings)
        {
            HOSItem nextItem = null;
            HOSItem nextNextItem = null;
            if (mediator.UsesListPerItemSlot() == true)
            {
                nextItem = GetItemAfterItem(item);
                nextNextItem = GetItemAfterItem(nextItem);
            }

            StartCoroutine(TransitionToNewItem(mediator, item, nextItem, nextNextItem, itemListAtlas, spriteNameExtension, guiSettings));
        }

        /// <summary>
        /// Destroys any iTween components on the object so a running tween cannot keep moving it
        /// after a new move or snap. Each move and snap helper below calls this first.
        /// </summary>
        private void RemoveOldTweens(GameObject gameObject)
        {
            iTween[] tweens = gameObject.GetComponents<iTween>();
            foreach (iTween tween in tweens)
            {
                Destroy(tween);
            }
        }

        private void SetPositionImmediate(GameObject gameObject, Vector3 position)
        {
            RemoveOldTweens(gameObject);
            gameObject.transform.position = position;
        }

        /// <summary>
        /// Snaps to the start position in world space before tweening, so the motion starts from a
        /// known point whatever the object was doing.
        /// </summary>
        private void MoveTo(GameObject gameObjectToMove, Vector3 startPosition, Vector3 endPosition, float transitionTime)
        {
            RemoveOldTweens(gameObjectToMove);

            gameObjectToMove.transform.position = startPosition;

            iTween.MoveTo(gameObjectToMove, endPosition, transitionTime);
        }

        /// <summary>
        /// Works like MoveTo but in local space, and also tweens scale; the islocal option makes
        /// iTween read the end position as local.
        /// </summary>
        private void MoveToAndScaleInLocalSpace(GameObject gameObjectToMove, Vector3 startLocalPosition, Vector3 endLocalPosition, Vector3 startScale, Vector3 endScale, float transitionTime)
        {
            RemoveOldTweens(gameObjectToMove);

            gameObjectToMove.transform.localPosition = startLocalPosition;
            gameObjectToMove.transform.localScale = startScale;

            iTween.MoveTo(gameObjectToMove, iTween.Hash("position", endLocalPosition,
                                                        "islocal", true,
                                                        "time", transitionTime));

            iTween.ScaleTo(gameObjectToMove, endScale, transitionTime);
        }

        private void SetPositionAndScaleImmediateInLocalSpace(GameObject gameObjectToMove, Vector3 localPosition, Vector3 scale)
        {
            RemoveOldTweens(gameObjectToMove);

            gameObjectToMove.transform.localPosition = localPosition;
            gameObjectToMove.transform.localScale = scale;
        }

        /// <summary>
        /// Sets the start alpha at once, then NGUI's TweenAlpha fades to the end alpha over the
        /// given time.
        /// </summary>
        private void AlphaTo(UISprite sprite, float startAlpha, float endAlpha, float transitionTime)
        {
            sprite.alpha = startAlpha;
            TweenAlpha.Begin(sprite.gameObject, transitionTime, endAlpha);
        }

        private void SetAlphaImmediate(UISprite sprite, float alpha)
        {
            sprite.alpha = alpha;
        }

        /// <summary>
        /// Runs in three phases. First the old marble leaves, or snaps off screen. After
        /// TransitionOffTime the icon, background and text switch to the new item. Then the marble
        /// returns and, in cascade mode, the preview marbles settle. It ends by clearing both flags
        /// and notifying the mediator, after which HasActiveItem can report the new item.
        /// </summary>
        private IEnumerator TransitionToNewItem(HOSMediator mediator, HOSItem item, HOSItem nextItem, HOSItem nextNextItem, UIAtlas itemListAtlas, string spriteNameExtension, HOSGUISettings guiSettings)
        {
            m_item = item;
            m_isTransitioning = true;

            Vector3 onscreenPosition = m_originalPosition;
            // Off screen is the onscreen position shifted on Y by the configured offset; for
            // example, onscreen (100, 200, 0) with offset 300 gives (100, 500, 0).
            Vector3 offscreenPositionOffset = new Vector3(0, guiSettings.ItemDisplaySettings.OffscreenPositionOffsetY, 0);
            Vector3 offscreenPosition = onscreenPosition + offscreenPositionOffset;

            // Preview marbles are drawn at 90% and 80% size; in the cascade each steps up one size
            // as it moves one slot.
            Vector3 marble01Scale = Vector3.one * 0.9f;
            Vector3 marble02Scale = Vector3.one * 0.8f;
            float transitionOffTime = guiSettings.ItemDisplaySettings.TransitionOffTime;

            bool isChainReactionMode = mediator.ShouldUseChainReaction();
            bool isCascadeMode = mediator.UsesListPerItemSlot();

            // The pop plays only when particles are assigned, and the BubblePop event is sent with
            // it.
            if (m_particlesPop != null)
            {
                m_particlesPop.SetActive(true);
                mediator.SendGameEvent(HOSGameEvent.BubblePop);
            }

            // Chain-reaction mode and the first transition skip the leave animation and start
            // every marble already off screen.
            if (isChainReactionMode || m_isFirstTransition)
            {
                SetPositionImmediate(m_mainMarble, offscreenPosition);

                if (isCascadeMode == true)
                {
                    SetPositionImmediate(m_nextMarble01, offscreenPosition);
                    SetPositionImmediate(m_nextMarble02, offscreenPosition);
                    SetPositionImmediate(m_nextMarble03, offscreenPosition);
                }
            }
            else
            {
                MoveTo(m_mainMarble, onscreenPosition, offscreenPosition, transitionOffTime);
                // Cascade shift: marble 01 grows from 0.9 to full size while moving to local zero,
                // and marble 02 takes marble 01's slot and size.
                if(isCascadeMode == true && m_isFirstTransition == false)
                {
                    if (m_nextMarble01.activeInHierarchy)
                    {
                        MoveToAndScaleInLocalSpace(m_nextMarble01, m_originalNextMarble01LocalPosition, Vector3.zero, marble01Scale, Vector3.one, transitionOffTime);
                    }

                    if (m_nextMarble02.activeInHierarchy)
                    {
                        MoveToAndScaleInLocalSpace(m_nextMarble02, m_originalNextMarble02LocalPosition, m_originalNextMarble01LocalPosition, marble02Scale, marble01Scale, transitionOffTime);
                    }

                    // Marble 03 carries nextNextItem from the off-screen offset to marble 02's
                    // slot; when there is no such item it stays hidden.
                    SetPositionImmediate(m_nextMarble03, offscreenPosition);
                    if(nextNextItem == null)
                    {
                        m_nextMarble03.SetActive(false);
                    }
                    else
                    {
                        m_nextMarble03.SetActive(true);
                        MoveToAndScaleInLocalSpace(m_nextMarble03, offscreenPositionOffset, m_originalNextMarble02LocalPosition, marble02Scale, marble02Scale, transitionOffTime);
                        m_nextBackgroundSprite03.spriteName = nextNextItem.GetItemDisplaySpriteName();
                    }
                }
            }

            // Waits until the leave animation has finished before the icon changes.
            yield return new WaitForSeconds(transitionOffTime);

            if (m_particlesPop != null)
            {
                m_particlesPop.SetActive(false);
            }

            // A null item means the list is used up. The sprite is destroyed, which later makes
            // HasItem and HasActiveItem return false.
            if (item == null)
            {
                Destroy(m_sprite);
                m_sprite = null;
            }
            else
            {
                UISprite hosItemSprite = item.gameObject.GetComponent<UISprite>();

                m_sprite.type = hosItemSprite.type;
                // This copied name is what HasItem later compares against.
                m_sprite.name = hosItemSprite.name;
                m_sprite.atlas = itemListAtlas;
                // List sprites are named "list_" + unique name + extension; for example, unique
                // name "vase" with extension "_b" gives "list_vase_b". A missing sprite is only
                // logged, and the name is still assigned.
                string spriteName = "list_" + item.GetUniqueName() + spriteNameExtension;
                BetterList<string> matchingSprites = itemListAtlas.GetListOfSprites(spriteName);
                if( matchingSprites.size == 0 )
                {
                    Belviro.Logging.LogError("Could not find list item sprite named " + spriteName);
                }
                m_sprite.spriteName = spriteName;
                m_sprite.pivot = hosItemSprite.pivot;

                m_sprite.gameObject.transform.localScale = Vector3.one;

                m_sprite.MakePixelPerfect();

                // When AtlasManager reports that HD textures are not in use, the icon is shown at
                // twice its pixel-perfect scale; otherwise at scale 1.
                float sdRescale = 1f;
                if(!SingletonManager.Get<AtlasManager>().IsUsingHDTextures)
                {
                    sdRescale = 2f;
                }
                m_sprite.gameObject.transform.localScale = Vector3.one * sdRescale;
            }

            // Background and text are switched while the marble is off screen.
            SetIconBackground(mediator);
            SetSlotText();

            float transitionOnTime = guiSettings.ItemDisplaySettings.TransitionOnTime;

            // Chain-reaction mode waits 0.1 seconds and snaps into place later. Cascade mode after
            // the first transition waits one frame and fades in instead of moving. All other cases
            // slide the main marble back on screen.
            if (isChainReactionMode == true)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else if (isCascadeMode == true && m_isFirstTransition == false)
            {
                yield return null;
            }
            else
            {
                MoveTo(m_mainMarble, offscreenPosition, onscreenPosition, transitionOnTime);
            }

            // In the cascade the main marble snaps back on screen and the new icon fades from 0 to
            // 1 alpha over the on time.
            if (isCascadeMode && m_isFirstTransition == false)
            {
                SetPositionImmediate(m_mainMarble, onscreenPosition);
                if (m_sprite != null)
                {
                    AlphaTo(m_sprite, 0, 1, transitionOnTime);
                }
            }

            yield return new WaitForSeconds(transitionOnTime);

            // Alpha is forced to 1 after the wait, so the icon ends fully opaque whatever state
            // the fade is in.
            if (isCascadeMode && m_isFirstTransition == false)
            {
                if (m_sprite != null)
                {
                    SetAlphaImmediate(m_sprite, 1.0f);
                }
            }

            if (isChainReactionMode == true)
            {
                SetPositionImmediate(m_mainMarble, onscreenPosition);
            }

            // Preview marbles settle for the new list position. After the first transition they
            // snap to the slots the cascade tween was already moving them to; on the first
            // transition they slide in from the off-screen offset. A missing item hides its
            // marble.
            if (isCascadeMode == true)
            {
                if (nextItem == null)
                {
                    m_nextMarble01.SetActive(false);
                }
                else
                {
                    m_nextMarble01.SetActive(true);
                    if (m_isFirstTransition == false)
                    {
                        SetPositionAndScaleImmediateInLocalSpace(m_nextMarble01, m_originalNextMarble01LocalPosition, marble01Scale);
                    }
                    else
                    {
                        MoveToAndScaleInLocalSpace(m_nextMarble01, offscreenPositionOffset, m_originalNextMarble01LocalPosition, marble01Scale, marble01Scale, transitionOnTime);
                    }
                    m_nextBackgroundSprite01.spriteName = nextItem.GetItemDisplaySpriteName();
                }

                if (nextNextItem == null)
                {
                    m_nextMarble02.SetActive(false);
                }
                else
                {
                    m_nextMarble02.SetActive(true);
                    // Once marble 02 shows nextNextItem, marble 03, which only carried that item
                    // during the shift, is hidden.
                    m_nextMarble03.SetActive(false);
                    if (m_isFirstTransition == false)
                    {
                        SetPositionAndScaleImmediateInLocalSpace(m_nextMarble02, m_originalNextMarble02LocalPosition, marble02Scale);
                    }
                    else
                    {
                        MoveToAndScaleInLocalSpace(m_nextMarble02, offscreenPositionOffset, m_originalNextMarble02LocalPosition, marble02Scale, marble02Scale, transitionOnTime);
                    }
                    m_nextBackgroundSprite02.spriteName = nextNextItem.GetItemDisplaySpriteName();
                }
            }

            // Only from here can HasActiveItem report the item, and the mediator is told the
            // transition has ended.
            m_isTransitioning= false;
            m_isFirstTransition = false;
            mediator.OnItemDisplayFinishedTransition();
        }

        /// <summary>
        /// Background and highlight are shown only for a real item outside chain-reaction mode, and
        /// the background takes the item's display sprite.
        /// </summary>
        private void SetIconBackground(HOSMediator mediator)
        {
            if (m_item == null || mediator.ShouldUseChainReaction())
            {
                m_iconBackgroundSprite.gameObject.SetActive(false);
                m_iconHighlightSprite.gameObject.SetActive(false);
            }
            else
            {
                string newSpriteName = m_item.GetItemDisplaySpriteName();
                m_iconBackgroundSprite.spriteName = newSpriteName;
                m_iconBackgroundSprite.gameObject.SetActive(true);
                m_iconHighlightSprite.gameObject.SetActive(true);
            }
        }

        private void SetLocalisedText(UILabel label, string textKey)
        {
            LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
            label.text = localisationBehaviour.GetText(textKey);
        }

        /// <summary>
        /// With no text slot there is nothing to do. A null item blanks the text; otherwise the
        /// label takes the item's colour and the localised text for its key.
        /// </summary>
        private void SetSlotText()
        {
            if (m_textSlot == null)
            {
                return;
            }

            if (m_item == null)
            {
                m_textSlot.text = string.Empty;
                return;
            }

            m_textSlot.color = m_item.GetItemDisplayTextColour();

            SetLocalisedText(m_textSlot, m_item.GetItemDisplayTextKey());
        }

        /// <summary>
        /// Matches the item's UISprite name against the name copied into m_sprite, not by
        /// reference. Returns false when this display has no sprite, the item is null, or the item
        /// has no UISprite. It ignores m_isTransitioning, so it still matches during a transition.
        /// </summary>
        public bool HasItem(HOSItem item)
        {
            if (m_sprite == null)
            {
                return false;
            }

            if (item == null)
            {
                return false;
            }

            UISprite itemSprite = item.GetComponent<UISprite>();
            if (itemSprite == null)
            {
                return false;
            }

            return itemSprite.name == m_sprite.name;
        }

        /// <summary>
        /// Moves on to the next item of the list and starts its transition; returns the new item,
        /// or null when the list is used up.
        /// </summary>
        public HOSItem UpdateItem(HOSMediator mediator, UIAtlas listItemAtlas, string spriteNameExtension, HOSGUISettings guiSettings)
        {
            HOSItem newItem = GetNextItem();
            SetSpriteFromItem(mediator, newItem, listItemAtlas, spriteNameExtension, guiSettings);

            return newItem;
        }

        public Vector3 GetTargetPosition()
        {
            return m_originalPosition;
        }

        /// <summary>
        /// True only when there is a sprite, an item that is still active, and no transition under
        /// way.
        /// </summary>
        public bool HasActiveItem()
        {
            if (m_sprite == null)
            {
                return false;
            }

            if (m_item == null)
            {
                return false;
            }

            if (m_item.IsActive() == false)
            {
                return false;
            }

            if (m_isTransitioning == true)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the item only while HasActiveItem holds, and null otherwise.
        /// </summary>
        public HOSItem GetItem()
        {
            if (HasActiveItem() == false)
            {
                return null;
            }

            return m_item;
        }
    }
}
