namespace Data.Options
{
	/// <summary>The player's settings and progress flags, saved under the PlayerPrefs key "Options".</summary>
	public class OptionInfo
	{
		public class Record
		{
			public bool bgm = true;
			public bool sfx = true;
			public int pieceNum = 4;                 // pieces per side
			public int pieceShape = 0;               // 0..3, the PathHolder curve set
			public bool isRotate = false;
			public bool isFromInProgress = false;
			public bool isFirstExcute = true;
			public bool isFinishTutorial = false;
			public bool isShowPuzzlePreview = true;
			public bool isShowPieceShadow = true;
			public bool isShowTime = true;
			public bool isOrganizedScatter = false;
			public bool isFinishRotateInfo = false;
			public bool isRating = false;
			public string latestRatePopupShowDate = "";
			public string saveDataKeys = "";         // '|'-separated "<pack>_<level>_Save" keys
		}

		const string Key = "Options";

		public Record record;

		public OptionInfo()
		{
			record = Records.Load<Record>(Key);
		}

		public void SaveContext()
		{
			Records.Save(Key, record);
		}
	}
}
