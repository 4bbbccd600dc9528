// Stand-in for Unibill (PurchasableItem, PurchaseEvent, PurchaseType, UnibillState): the store's item,
// purchase and state types.
public enum PurchaseType
{
	Consumable,
	NonConsumable,
	Subscription
}

public enum UnibillState
{
	SUCCESS,
	INITIALISE_ERROR
}

public class PurchasableItem
{
	public PurchasableItem(string id, PurchaseType purchaseType, string name, string localizedPriceString)
	{
		Id = id;
		PurchaseType = purchaseType;
		this.name = name;
		this.localizedPriceString = localizedPriceString;
	}

	public string Id { get; private set; }

	public PurchaseType PurchaseType { get; private set; }

	public string name { get; private set; }

	public string localizedPriceString { get; private set; }
}

public class PurchaseEvent
{
	public PurchaseEvent(PurchasableItem purchasedItem, string receipt)
	{
		PurchasedItem = purchasedItem;
		Receipt = receipt;
	}

	public PurchasableItem PurchasedItem { get; private set; }

	public string Receipt { get; private set; }
}
