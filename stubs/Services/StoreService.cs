// Stands in for the platform's billing and store page (PriveLio.StoreService). Purchases answer
// unpaid, unless a test sets PayForTests: then a purchase is paid, the wallet gains the item and is
// saved before the callback, and a restore succeeds. Like a store, it answers half a second later.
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
			Later(() => callback(paid));
		}

		public static void ProcessRestoreAllPurchases(Action<bool> callback)
		{
			bool done = PayForTests;
			Debug.Log("store: restore " + (done ? "done" : "failed"));
			Later(() => callback(done));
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
