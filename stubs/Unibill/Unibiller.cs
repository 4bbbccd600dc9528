// Stand-in for Unibill (Unibiller): the billing front end. It lists the items of the inventory that
// the game hands over (Uniject.Impl.UnityResourceLoader.HackJsonBucket), but no store can be reached:
// every purchase fails and a restore finds nothing, each answered on a later frame. Only a test's own
// call to TestOnlyMarkPurchased marks an item bought.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public static class Unibiller
{
	private const string NoStore = "no store can be reached here";

	private static readonly List<PurchasableItem> s_items = new List<PurchasableItem>();
	private static readonly Dictionary<string, int> s_purchaseCounts = new Dictionary<string, int>();

	public static event Action<UnibillState> onBillerReady;

	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;

	// Nothing is ever cancelled or refunded here: purchases fail before a store sheet could open.
#pragma warning disable 0067
	public static event Action<PurchasableItem> onPurchaseCancelled;

	public static event Action<PurchasableItem> onPurchaseRefunded;
#pragma warning restore 0067

	public static event Action<PurchasableItem> onPurchaseFailed;

	public static event Action<bool> onTransactionsRestored;

	public static bool Initialised { get; private set; }

	/// <summary>
	/// Empty: no store account is signed in.
	/// </summary>
	public static string UserId
	{
		get { return string.Empty; }
	}

	public static PurchasableItem[] AllPurchasableItems
	{
		get { return s_items.ToArray(); }
	}

	/// <summary>Stand-in only: a new run of the program (Engine.Reset) starts with Unibill not initialised.</summary>
	internal static void Internal_Reset()
	{
		s_items.Clear();
		s_purchaseCounts.Clear();
		Initialised = false;
	}

	/// <summary>
	/// Reads the inventory and reports SUCCESS when it lists at least one item, otherwise
	/// INITIALISE_ERROR. Items given here are listed after the inventory's own.
	/// </summary>
	public static void Initialise(List<PurchasableItem> runtimeProducts = null)
	{
		s_items.Clear();
		UnibillState state = UnibillState.INITIALISE_ERROR;
		try
		{
			ReadInventory(Uniject.Impl.UnityResourceLoader.HackJsonBucket);
			if (runtimeProducts != null)
			{
				s_items.AddRange(runtimeProducts);
			}
			if (s_items.Count > 0)
			{
				state = UnibillState.SUCCESS;
			}
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogError("Unibiller: failed to read the inventory: " + e.Message);
			s_items.Clear();
		}

		Initialised = state == UnibillState.SUCCESS;
		UnityEngine.Engine.Later(() =>
		{
			Action<UnibillState> handler = onBillerReady;
			if (handler != null)
			{
				handler(state);
			}
		});
	}

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		foreach (PurchasableItem item in s_items)
		{
			if (item.Id == id)
			{
				return item;
			}
		}
		return null;
	}

	public static int GetPurchaseCount(PurchasableItem item)
	{
		int count;
		if (item != null && s_purchaseCounts.TryGetValue(item.Id, out count))
		{
			return count;
		}
		return 0;
	}

	/// <summary>
	/// No store can take the payment, so the purchase fails.
	/// </summary>
	public static void initiatePurchase(PurchasableItem item, string developerPayload)
	{
		if (item == null)
		{
			UnityEngine.Debug.LogError("Unibiller: initiatePurchase: null item");
			return;
		}

		UnityEngine.Debug.LogWarning("Unibiller: purchase of " + item.Id + " failed: " + NoStore);
		UnityEngine.Engine.Later(() =>
		{
			Action<PurchasableItem> handler = onPurchaseFailed;
			if (handler != null)
			{
				handler(item);
			}
		});
	}

	/// <summary>
	/// No store can be asked, so nothing is restored and the restore reports false.
	/// </summary>
	public static void restoreTransactions()
	{
		UnityEngine.Engine.Later(() =>
		{
			Action<bool> handler = onTransactionsRestored;
			if (handler != null)
			{
				handler(false);
			}
		});
	}

	/// <summary>
	/// Stand-in only, for tests: the test plays the store and reports the item bought at once,
	/// counting it and raising onPurchaseCompleteEvent with the given receipt. False for an id that
	/// is not listed.
	/// </summary>
	public static bool TestOnlyMarkPurchased(string id, string receipt = null)
	{
		PurchasableItem item = GetPurchasableItemById(id);
		if (item == null)
		{
			return false;
		}

		s_purchaseCounts[id] = GetPurchaseCount(item) + 1;
		Action<PurchaseEvent> handler = onPurchaseCompleteEvent;
		if (handler != null)
		{
			handler(new PurchaseEvent(item, receipt));
		}
		return true;
	}

	/// <summary>
	/// The inventory is the config Unibill reads at start: "purchasableItems" maps each item to its
	/// "@id", "@purchaseType", "name" and per-store "platforms"; the price shown is the one the game
	/// put there for Google Play ("priceInLocalCurrency").
	/// </summary>
	private static void ReadInventory(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return;
		}

		JObject inventory = JObject.Parse(json);
		JObject items = inventory["purchasableItems"] as JObject;
		if (items == null)
		{
			return;
		}

		foreach (JProperty entry in items.Properties())
		{
			JObject itemData = entry.Value as JObject;
			if (itemData == null)
			{
				continue;
			}

			string id = (string)itemData["@id"] ?? entry.Name;

			PurchaseType purchaseType;
			if (!Enum.TryParse((string)itemData["@purchaseType"], true, out purchaseType))
			{
				purchaseType = PurchaseType.Consumable;
			}

			string price = null;
			JToken googlePlay = itemData.SelectToken("platforms.GooglePlay");
			if (googlePlay != null && googlePlay["priceInLocalCurrency"] != null)
			{
				price = googlePlay["priceInLocalCurrency"].ToString();
			}

			s_items.Add(new PurchasableItem(id, purchaseType, (string)itemData["name"], price));
		}
	}
}
