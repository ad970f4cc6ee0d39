// Stands in for the platform's billing and store page (PriveLio.StoreService). Purchases answer
// unpaid, unless a test sets PayForTests: then a purchase is paid, the store keeps it (a file of its
// own in the data folder, apart from the game's data) and the wallet gains the item and is saved
// before the callback. A restore gives back into the wallet what was paid for and is done. Like a
// store, it answers half a second later.
using System;
using System.IO;
using UnityEngine;

namespace PriveLio
{
	public static class StoreService
	{
		// Only tests set this.
		public static bool PayForTests;

		// The account's purchases: one shop item id a line.
		static string Purchases { get { return Path.Combine(Application.persistentDataPath, "store_purchases.txt"); } }

		public static void ProcessBuyItem(ShopItem item, Action<bool> callback)
		{
			bool paid = PayForTests;
			Debug.Log("store: buy " + item.id + (paid ? " paid" : " not paid"));
			if (paid)
			{
				File.AppendAllText(Purchases, item.id + "\n");
				Wallet.Instance.Gain(item, "iap");
				Wallet.Instance.Save();
			}
			Later(() => callback(paid));
		}

		public static void ProcessRestoreAllPurchases(Action<bool> callback)
		{
			Later(() => {
				int restored = 0;
				foreach (string id in File.Exists(Purchases) ? File.ReadAllLines(Purchases) : new string[0])
				{
					if (Wallet.GetItemCount(id) > 0)
						continue;
					Wallet.Instance.Gain(Context.UncleBill.GetShopItemByID(id), "restore");
					restored++;
				}
				if (restored > 0)
					Wallet.Instance.Save();
				Debug.Log("store: restore done, " + restored + " restored");
				callback(true);
			});
		}

		static void Later(Action answer)
		{
			float at = Time.time + 0.5f;
			Action wait = null;
			wait = () => {
				if (Time.time < at)
					return;
				EngineHost.OnFrame -= wait;
				answer();
			};
			EngineHost.OnFrame += wait;
		}

		// The app's page in the store (for rating).
		public static void OpenStorePage()
		{
			Debug.Log("store: page opened");
		}
	}
}
