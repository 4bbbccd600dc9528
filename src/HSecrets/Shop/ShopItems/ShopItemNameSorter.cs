/*
 * Orders shop items by GameObject name using ordinal comparison; a null on either side compares as
 * equal.
 */
using System.Collections.Generic;
using Belviro;

namespace HSecrets.Shop.ShopItems
{
    public class ShopItemNameSorter : IComparer<ShopItem>
    {
        public int Compare(ShopItem x, ShopItem y)
        {
            if (x == null || y == null)
            {
                return 0;
            }

            return string.CompareOrdinal(x.gameObject.name, y.gameObject.name);
        }
    }
}
