namespace PriveLio
{
	// The static face of the player's wallet (set up by Platform.Init).
	public static class Wallet
	{
		public static WalletInstance Instance;

		// How many of item `id` the player holds.
		public static int GetItemCount(string id)
		{
			return Instance.GetItemCount(id);
		}

		public static void GainGameMoney(int earned, string where)
		{
			Instance.GainGameMoney(earned, where);
		}

		// Nothing in the game listens to these wallet events.
		public static void FireItemChangedEvent(InventoryItem item, int delta)
		{
		}

		public static void FireLoadingDoneEvent()
		{
		}

		public static void FireCoinEvent(int delta)
		{
		}
	}
}
