// Stands in for the platform's billing and store page (PriveLio.StoreService). Purchases answer
// unpaid, unless a test sets PayForTests: then a purchase is paid, the wallet gains the item and is
// saved before the callback, and a restore succeeds.
using System;
using UnityEngine;

namespace PriveLio
{
	public static class StoreService
	{
		// Only tests set this.
		public static bool PayForTests;

		public static void ProcessBuyItem(ShopItem item, Action<bool> callback)
		{
			string id = item != null ? item.id : "(none)";
			bool paid = PayForTests && item != null;
			Debug.Log("store: buy " + id + (paid ? " paid" : " not paid"));
			if (paid)
			{
				Wallet.Instance.Gain(item, "iap");
				Wallet.Instance.Save();
			}
			if (callback != null)
				callback(paid);
		}

		public static void ProcessRestoreAllPurchases(Action<bool> callback)
		{
			Debug.Log("store: restore " + (PayForTests ? "done" : "failed"));
			if (callback != null)
				callback(PayForTests);
		}

		// The app's page in the store (for rating).
		public static void OpenStorePage()
		{
			Debug.Log("store: page opened");
		}
	}
}
