namespace PriveLio
{
	public static class Platform
	{
		// Loads the shop catalog, makes the ads manager and loads the player's wallet.
		public static void Init()
		{
			Context.UncleBill = UncleBillContext.Load();
			Context.BADManager = new BADManager();
			Wallet.Instance = new WalletInstance(Context.UncleBill);
			Wallet.Instance.Load();
		}
	}

	// The services Platform.Init sets up.
	public static class Context
	{
		public static UncleBillContext UncleBill;
		public static BADManager BADManager;
	}

	public class Store
	{
		public static class UncleBill
		{
			// The player owns a non-consumable item (a paid pack, the premium edition or ad-free).
			public static bool IsRich
			{
				get { return Wallet.Instance.hasNonConsumable; }
			}

			// Opens the game's page in the store (for rating).
			public static void OpenStore(object sender, bool review)
			{
				StoreService.OpenStorePage();
			}
		}
	}
}
