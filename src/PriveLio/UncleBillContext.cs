using System.Collections.Generic;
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
			UncleBillContext context = new UncleBillContext();
			TextAsset asset = Resources.Load("Data/shop") as TextAsset;
			if (asset == null)
			{
				Debug.LogError("UncleBillContext: no Resources Data/shop");
				return context;
			}
			using (JsonDocument doc = JsonDocument.Parse(asset.text))
			{
				JsonElement root = doc.RootElement;
				List<ShopItem> shop = new List<ShopItem>();
				JsonElement list;
				if (root.TryGetProperty("shopItems", out list))
				{
					foreach (JsonElement e in list.EnumerateArray())
					{
						ShopItem item = new ShopItem();
						item.id = Text(e, "id");
						item.price = Text(e, "price");
						List<ShopItem.Package> rewards = new List<ShopItem.Package>();
						JsonElement rs;
						if (e.TryGetProperty("rewards", out rs))
						{
							foreach (JsonElement r in rs.EnumerateArray())
							{
								ShopItem.Package reward = new ShopItem.Package();
								reward.itemId = Text(r, "itemId");
								JsonElement count;
								reward.count = r.TryGetProperty("count", out count) ? count.GetInt32() : 1;
								rewards.Add(reward);
							}
						}
						item.rewards = rewards.ToArray();
						shop.Add(item);
					}
				}
				context.shopItems = shop.ToArray();

				List<InventoryItem> inventory = new List<InventoryItem>();
				if (root.TryGetProperty("inventoryItems", out list))
				{
					foreach (JsonElement e in list.EnumerateArray())
					{
						InventoryItem item = new InventoryItem(Text(e, "id"));
						JsonElement flag;
						item.consumable = e.TryGetProperty("consumable", out flag) && flag.ValueKind == JsonValueKind.True;
						inventory.Add(item);
					}
				}
				context.inventoryItems = inventory.ToArray();
			}
			return context;
		}

		static string Text(JsonElement e, string name)
		{
			JsonElement v;
			if (!e.TryGetProperty(name, out v) || v.ValueKind == JsonValueKind.Null)
				return null;
			return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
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
				return Wallet.Instance == null ? null : Wallet.Instance.Get(itemId);
			}
		}
	}

	// An item the wallet holds, `count` of it (a negative count: unlimited).
	public class InventoryItem
	{
		public string id;
		public int count;
		public bool consumable;

		public InventoryItem(string id)
		{
			this.id = id;
		}

		public bool IsInfinite
		{
			get { return count < 0; }
		}
	}
}
