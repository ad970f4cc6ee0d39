namespace Data
{
	/// <summary>One picture of a package. Its record is saved under "Level_&lt;pack&gt;_&lt;num&gt;".</summary>
	public class LevelInfo
	{
		public class Record
		{
			public int pieceNum = 4;          // pieces per side of the last game set up
			public bool isRotate = false;
			public int pieceShape = 0;
			public int playTime = 0;          // seconds
			public int progressImageNum = 0;  // day of month of the daily picture in progress
			public int starCount = 0;         // best result, 0..3
			public int completeRate = 0;      // percent
		}

		public int num;
		public Record record;
		readonly string key;

		public LevelInfo(int packageNum, int num)
		{
			this.num = num;
			key = "Level_" + packageNum + "_" + num;
			record = Records.Load<Record>(key);
		}

		public void SaveContext()
		{
			Records.Save(key, record);
		}
	}
}
