using System;

namespace PriveLio
{
	// The static face of the player's wallet (set up by Platform.Init) and its change events.
	public static class Wallet
	{
		public static WalletInstance Instance;

		public static event Action<InventoryItem, int> onItemChanged;
		public static event Action onLoadingDone;
		public static event Action<int> onCoin;

		// How many of item `id` the player holds (0 before the wallet exists).
		public static int GetItemCount(string id)
		{
			return Instance == null ? 0 : Instance.GetItemCount(id);
		}

		public static void GainGameMoney(int earned, string where)
		{
			Instance.GainGameMoney(earned, where);
		}

		public static void FireItemChangedEvent(InventoryItem item, int delta)
		{
			if (onItemChanged != null)
				onItemChanged(item, delta);
		}

		public static void FireLoadingDoneEvent()
		{
			if (onLoadingDone != null)
				onLoadingDone();
		}

		public static void FireCoinEvent(int delta)
		{
			if (onCoin != null)
				onCoin(delta);
		}
	}
}
