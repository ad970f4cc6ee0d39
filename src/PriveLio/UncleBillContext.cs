using System.Text.Json;
using UnityEngine;

namespace PriveLio
{
	// The shop catalog: what can be bought (shopItems) and what the wallet can hold (inventoryItems),
	// read from Resources "Data/shop".
	public class UncleBillContext
	{
		public ShopItem[] shopItems = new ShopItem[0];
		public InventoryItem[] inventoryItems = new InventoryItem[0];

		public static UncleBillContext Load()
		{
			TextAsset asset = Resources.Load("Data/shop") as TextAsset;
			return JsonSerializer.Deserialize<UncleBillContext>(asset.text, new JsonSerializerOptions { IncludeFields = true });
		}

		public ShopItem GetShopItemByID(string id)
		{
			foreach (ShopItem item in shopItems)
				if (item.id == id)
					return item;
			return null;
		}

		public InventoryItem GetInventoryItemByID(string id)
		{
			foreach (InventoryItem item in inventoryItems)
				if (item.id == id)
					return item;
			return null;
		}
	}

	// Something on sale: its price (a display string) and what buying it gives.
	public class ShopItem
	{
		public string id;
		public string price;
		public Package[] rewards = new Package[0];

		// One reward: `count` coins when itemId is "coin", else `count` of the inventory item itemId;
		// a negative count is an unlimited supply.
		public class Package
		{
			public string itemId;
			public int count;

			public bool IsCoin
			{
				get { return itemId == "coin"; }
			}

			public bool IsInfinite
			{
				get { return count < 0; }
			}

			// The wallet's entry for itemId (null when the wallet holds none yet).
			public InventoryItem GetItem()
			{
				return Wallet.Instance.Get(itemId);
			}
		}
	}

	// An item the wallet holds, `count` of it (a negative count: unlimited); consumable as the catalog
	// says of its id.
	public class InventoryItem
	{
		public string id;
		public int count;
		public bool consumable;

		public InventoryItem(string id)
		{
			this.id = id;
			InventoryItem entry = Context.UncleBill == null ? null : Context.UncleBill.GetInventoryItemByID(id);
			consumable = entry != null && entry.consumable;
		}

		public bool IsInfinite
		{
			get { return count < 0; }
		}
	}
}
