namespace Data
{
	/// <summary>A picture package from the catalog. Its record is saved under "Package_&lt;num&gt;".</summary>
	public class Package
	{
		public class Record
		{
			public bool isLock = false;
			public string boughtDate = "";
			public bool isPlayed = false;
		}

		public int num;
		public string name;        // used in resource and bundle names
		public string display;     // shown to the player
		public string iap;         // shop/inventory item id; null = free
		public string storeType;   // "best", "new", "sale" or null
		public bool isPromote;     // shown in the store's pager while not owned
		public bool isInternal;    // pictures ship in Resources/Texture/<name>/
		public int levels;         // how many pictures (levelinfos)
		public LevelInfo[] levelinfos;
		public Record record;

		/// <summary>Stars earned out of 3 per level, in percent: 0..100, exactly 100 when every level has 3.</summary>
		public float starRate
		{
			get
			{
				int stars = 0;
				foreach (LevelInfo level in levelinfos)
					stars += level.record.starCount;
				return stars * 100f / (levelinfos.Length * 3);
			}
		}

		public void SaveContext()
		{
			Records.Save("Package_" + num, record);
		}

		internal void LoadRecords()
		{
			record = Records.Load<Record>("Package_" + num);
			levelinfos = new LevelInfo[levels];
			for (int i = 0; i < levels; i++)
				levelinfos[i] = new LevelInfo(num, i);
		}
	}
}
