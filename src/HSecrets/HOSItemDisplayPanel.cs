/*
 * Owns the item list and one HOSItemDisplay per slot. InstantiateItemDisplays must run first to
 * create the displays. InitialiseItemsToFind then gathers the visible items and sets the toad logo
 * item aside. It also shuffles, forces chosen items to the front, trims to the requested count,
 * hands the list to the mediator for scoring and gives each display its list. After that,
 * ActivateNextItem is called with each found item to move its display on, and it tells the
 * mediator once every item is found. The remaining getters return the active item, a display
 * position or an item's position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Belviro;
using Belviro.Core;

namespace HSecrets
{
    public class HOSItemDisplayPanel : MonoBehaviour
    {
        /// <summary>
        /// Sort comparer that orders items by a Guid from NetworkHelper.NewGuid. The Guid is made
        /// the first time each item is seen and cached, so every comparison of the same item in one
        /// Sort uses the same key. ShuffleItems makes a new comparer per call, so each shuffle
        /// draws fresh keys.
        /// </summary>
        private class RandomShuffleHOSItem : IComparer<HOSItem>
        {
            private readonly Dictionary<HOSItem, System.Guid> m_tempKeys = new Dictionary<HOSItem, System.Guid>();

            public int Compare(HOSItem left, HOSItem right)
            {
                if (!m_tempKeys.ContainsKey(left))
                {
                    m_tempKeys.Add(left, NetworkHelper.NewGuid());
                }
                System.Guid leftValue = m_tempKeys[left];

                if (!m_tempKeys.ContainsKey(right))
                {
                    m_tempKeys.Add(right, NetworkHelper.NewGuid());
                }
                System.Guid rightValue = m_tempKeys[right];

                return leftValue.CompareTo(rightValue);
            }
        }

        /// <summary>
        /// Same scheme keyed by int values, so equal ints share one key.
        /// </summary>
        private class RandomShuffleInt : IComparer<int>
        {
            private readonly Dictionary<int, System.Guid> m_tempKeys = new Dictionary<int, System.Guid>();

            public int Compare(int left, int right)
            {
                if (!m_tempKeys.ContainsKey(left))
                {
                    m_tempKeys.Add(left, NetworkHelper.NewGuid());
                }
                System.Guid leftValue = m_tempKeys[left];

                if (!m_tempKeys.ContainsKey(right))
                {
                    m_tempKeys.Add(right, NetworkHelper.NewGuid());
                }
                System.Guid rightValue = m_tempKeys[right];

                return leftValue.CompareTo(rightValue);
            }
        }
        
        [SerializeField]
        private GameObject              m_itemDisplayPrefab = null;
        [SerializeField]
        private GameObject[]            m_itemSlots = null;
        /// <summary>
        /// Optional labels; slot i gets label i only when that index exists.
        /// </summary>
        [SerializeField]
        private UILabel[]               m_textSlots = null;

        private HOSItemDisplay[]        m_itemDisplays;
        /// <summary>
        /// Items to find, in order, without the toad logo item; its count is what
        /// GetTotalItemsInSceneNotIncludingTheToad returns.
        /// </summary>
        private List<HOSItem>           m_allItemsToFind = new List<HOSItem>();
        private HOSItem                 m_toadlogoItem = null;
        private UIAtlas                 m_itemListAtlas;
        private string                  m_itemSpriteNameExtension = string.Empty;

        /// <summary>
        /// Creates a display from the prefab under each slot, resets its local transform and leaves
        /// it inactive; InitialiseItem later activates the display's object.
        /// </summary>
        public void InstantiateItemDisplays(HOSMediator mediator)
        {
            int itemSlots = m_itemSlots.Length;
            m_itemDisplays = new HOSItemDisplay[itemSlots];

            for (int i = 0; i < itemSlots; i++)
            {
                GameObject itemDisplayGO = NGUITools.AddChild(m_itemSlots[i], m_itemDisplayPrefab);
                m_itemDisplays[i] = itemDisplayGO.GetComponentInChildren<HOSItemDisplay>();

                if (m_textSlots.Length > i)
                {
                    m_itemDisplays[i].SetTextSlot(m_textSlots[i]);
                }

                itemDisplayGO.transform.localPosition = Vector3.zero;
                itemDisplayGO.transform.localScale = Vector3.one;
                itemDisplayGO.SetActive(false);
            }
        }

        public int GetTotalItemsInSceneNotIncludingTheToad()
        {
            return m_allItemsToFind.Count;
        }

        /// <summary>
        /// Order matters here. The shuffle runs before forcing, so the forced items keep slots 0
        /// and 1. Trimming runs after both, so forced items survive when at least two items are
        /// kept.
        /// </summary>
        public void InitialiseItemsToFind(HOSMediator mediator, int totalItemsToFind, bool shouldShuffle, string itemToForceToFirst, string itemToForceToSecond, List<HOSItem> visibleItemsInScene, UIAtlas itemListAtlas, string itemSpriteNameExtension, HOSGUISettings guiSettings)
        {
            m_itemListAtlas = itemListAtlas;
            m_itemSpriteNameExtension = itemSpriteNameExtension;

            m_allItemsToFind.Clear();
            m_toadlogoItem = null;

            foreach (HOSItem item in visibleItemsInScene)
            {
                if (!item.IsToadLogo)
                {
                    m_allItemsToFind.Add(item);
                }
                else
                {
                    m_toadlogoItem = item;
                }
                // Every visible item, including the toad logo one, starts ShownButInactive, since
                // GetNextItem only picks items that are not active.
                item.SetState(HOSItem.State.ShownButInactive);

            }

            if (m_toadlogoItem != null)
            {
                m_toadlogoItem.NarratorLine = SingletonManager.Get<SettingData>().ToadItemNarratorLine;
            }

            // -1 means keep every item.
            if (totalItemsToFind == -1)
            {
                totalItemsToFind = m_allItemsToFind.Count;
            }

            if (shouldShuffle)
            {
                ShuffleItems(m_allItemsToFind);
            }

            if(itemToForceToFirst != string.Empty)
            {
                EnsureFirstItemIsForcedToFirst(m_allItemsToFind, itemToForceToFirst);
            }
            if (itemToForceToSecond != string.Empty)
            {
                EnsureSecondItemIsForcedToSecond(m_allItemsToFind, itemToForceToSecond);
            }

            // Trims the tail: with 10 items and totalItemsToFind 6, index 6 is removed four times,
            // leaving indexes 0 to 5.
            while (totalItemsToFind < m_allItemsToFind.Count)
            {
                m_allItemsToFind.RemoveAt(totalItemsToFind);
            }

            // Scores are set from the trimmed list in its forced order.
            mediator.InitialiseItemScores(m_allItemsToFind, m_toadlogoItem);

            // Outside cascade mode the list is shuffled once more after scoring, so the display
            // order there need not keep the forced positions.
            if (shouldShuffle && mediator.UsesListPerItemSlot() == false)
            {
                ShuffleItems(m_allItemsToFind);
            }

            InitialiseItemDisplays(mediator, guiSettings);

            // The toad logo item becomes active only after the displays have taken their items.
            if (m_toadlogoItem != null)
            {
                m_toadlogoItem.SetState(HOSItem.State.ShownAndActive);
            }
        }

        private void ShuffleItems(List<HOSItem> items)
        {
            items.Sort(new RandomShuffleHOSItem());
        }

        /// <summary>
        /// Swaps the named item with index 0; for example, if it sits at index 4, items 0 and 4
        /// change places. A name not in the list leaves the list unchanged.
        /// </summary>
        private void EnsureFirstItemIsForcedToFirst(List<HOSItem> items, string itemToForceToFirst)
        {
            int firstItemIndex = GetNamedItemIndex(itemToForceToFirst, items);
            if (firstItemIndex == -1)
            {
                return;
            }

            HOSItem tempHOSItem = items[0];
            items[0] = items[firstItemIndex];
            items[firstItemIndex] = tempHOSItem;
        }

        /// <summary>
        /// Same swap, but with index 1.
        /// </summary>
        private void EnsureSecondItemIsForcedToSecond(List<HOSItem> items, string itemToForceToSecond)
        {
            int secondItemIndex = GetNamedItemIndex(itemToForceToSecond, items);
            if (secondItemIndex == -1)
            {
                return;
            }

            HOSItem tempHOSItem = items[1];
            items[1] = items[secondItemIndex];
            items[secondItemIndex] = tempHOSItem;
        }

        private int SwapItemToFront(int currentIndex, List<HOSItem> items, int totalItemsToFind)
        {
            if (currentIndex == -1)
            {
                return currentIndex;
            }

            int swapIndex = 0;

            HOSItem tempHOSItem = items[swapIndex];
            items[swapIndex] = items[currentIndex];
            items[currentIndex] = tempHOSItem;

            return swapIndex;
        }

        /// <summary>
        /// Returns the index of the first item whose GetUniqueName equals the name, or -1 if none
        /// does.
        /// </summary>
        private int GetNamedItemIndex(string itemName, List<HOSItem> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].GetUniqueName() == itemName)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Every display whose HasItem matches oldItem moves on to its next item, and newItem keeps
        /// the last such result. Returns false and calls OnAllItemsFound only when no new item came
        /// up and every item in the list is found. If items remain but other displays hold them, it
        /// returns true.
        /// </summary>
        public bool ActivateNextItem(HOSMediator mediator, HOSItem oldItem, HOSGUISettings guiSettings)
        {
            HOSItem newItem = null;
            foreach (HOSItemDisplay itemDisplay in m_itemDisplays)
            {
                if (itemDisplay.HasItem(oldItem))
                {
                    newItem = itemDisplay.UpdateItem(mediator, m_itemListAtlas, m_itemSpriteNameExtension, guiSettings);
                }
            }

            if (newItem == null && AreAllItemsFound())
            {
                mediator.OnAllItemsFound(this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Also true for an empty list.
        /// </summary>
        private bool AreAllItemsFound()
        {
            foreach (HOSItem item in m_allItemsToFind)
            {
                if (item.IsFound() == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the item of the first display that has an active item, or null while every
        /// display is transitioning or empty.
        /// </summary>
        public HOSItem GetActiveItem()
        {
            foreach (HOSItemDisplay itemDisplay in m_itemDisplays)
            {
                if (itemDisplay.HasActiveItem())
                {
                    return itemDisplay.GetItem();
                }
            }

            return null;
        }

        /// <summary>
        /// In cascade mode items are dealt round-robin into one list per active display: 7 items
        /// over 3 displays give lists of items 0,3,6 and 1,4 and 2,5. Otherwise every active
        /// display shares the full list, and GetNextItem's active flag keeps them on different
        /// items. The index i carries over, so displays past GetMaxActiveItems get a null list.
        /// </summary>
        private void InitialiseItemDisplays(HOSMediator mediator, HOSGUISettings guiSettings)
        {
            int maxActiveItemDisplays = mediator.GetMaxActiveItems();

            int i = 0;
            if (mediator.UsesListPerItemSlot())
            {
                List<HOSItem>[] itemsLists = new List<HOSItem>[maxActiveItemDisplays];
                for (int listIndex = 0; listIndex < maxActiveItemDisplays; listIndex++)
                {
                    itemsLists[listIndex] = new List<HOSItem>();
                }

                int itemNumber = 0;
                foreach (HOSItem item in m_allItemsToFind)
                {
                    itemsLists[itemNumber % maxActiveItemDisplays].Add(item);
                    itemNumber++;
                }

                for (; i < maxActiveItemDisplays; i++)
                {
                    m_itemDisplays[i].SetItemList(itemsLists[i]);
                }
            }
            else
            {
                for (; i < maxActiveItemDisplays; i++)
                {
                    m_itemDisplays[i].SetItemList(m_allItemsToFind);
                }    
            }

            for (; i < m_itemDisplays.Length; i++)
            {
                m_itemDisplays[i].SetItemList(null);
            }

            UpdateAllItemDisplays(mediator, guiSettings);
        }

        /// <summary>
        /// Initialises every display. Those with a null list get no item, so their transition
        /// removes the sprite and hides the background.
        /// </summary>
        private void UpdateAllItemDisplays(HOSMediator mediator, HOSGUISettings guiSettings)
        {
            int i = 0;
            for (int activeItemDisplays = mediator.GetMaxActiveItems(); i < activeItemDisplays; i++)
            {
                m_itemDisplays[i].InitialiseItem(mediator, m_itemListAtlas, m_itemSpriteNameExtension, guiSettings);
            }

            for (; i < m_itemDisplays.Length; i++)
            {
                m_itemDisplays[i].InitialiseItem(mediator, m_itemListAtlas, m_itemSpriteNameExtension, guiSettings);
            }
        }

        /// <summary>
        /// Falls back to Vector3.one, after logging, when no display holds the item.
        /// </summary>
        public Vector3 GetTargetItemDisplayPosition(HOSMediator mediator, HOSItem item)
        {
            foreach (HOSItemDisplay itemDisplay in m_itemDisplays)
            {
                if (itemDisplay.HasItem(item))
                {
                    return itemDisplay.GetTargetPosition();
                }
            }

            Belviro.Logging.LogError("Could not find target item display position!");

            return Vector3.one;
        }

        public Vector3 GetItemPosition(string itemName)
        {
            // The toad logo item is matched by its GameObject name with an ordinal compare, other
            // items by GetUniqueName. Returns Vector3.zero when nothing matches.
            if ((m_toadlogoItem != null) && (string.CompareOrdinal(itemName, m_toadlogoItem.name) == 0))
            {
                return m_toadlogoItem.transform.position;
            }

            foreach (HOSItem item in m_allItemsToFind)
            {
                if (item.GetUniqueName() == itemName)
                {
                    return item.transform.position;
                }
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Returns an empty string when there is no active item.
        /// </summary>
        public string GetHintTargetItemName()
        {
            HOSItem activeItem = GetActiveItem();
            if (activeItem == null)
            {
                return string.Empty;
            }

            return activeItem.GetUniqueName();
        }

        public HOSItem GetActiveItemForAutoPlayer()
        {
            return GetActiveItem();
        }
    }
}
