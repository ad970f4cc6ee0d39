/*
 * Boots the app and routes the first screen. Awake initialises the platform layer and, unless
 * UncleBill.IsRich holds, the ad manager. Start then picks the scene from saved options and
 * PlayerPrefs: first run, a resumed puzzle, or the intro. After that it records the start time,
 * applies the sound setting and schedules reminder notifications. The options and package data it
 * edits are shared through DataContainer<Data.Root>, and each change is persisted with
 * SaveContext.
 */
using UnityEngine;

public class Director : SingletonMonoBehaviour<Director> {
		public float volumeRate;
		private string[] messages = {"Enjoy a free new jigsaw puzzle every day!", 
						"New daily puzzle is ready! Check out the \"Jigsaw puzzle party\".",
						"Hurry up to get a free daily jigsaw puzzle!",
						"Daily puzzle is ready. Play and enjoy this fun free puzzle!",
						"Daily jigsaw puzzle was delivered to you. Play for free now!"};
	
		protected override void Awake () {
				base.Awake ();
				
				// If IsValid fails, Awake returns before any platform or ad setup, so that setup
				// is skipped for this instance.
				if (!IsValid ()) {
			
						return;
				}
		
				PriveLio.Platform.Init ();
				if (!PriveLio.Store.UncleBill.IsRich)
						PriveLio.Context.BADManager.StartAdManager ();
		}
	
		void Start () {

				Scene.EnableAndroidEscapeEvent = true;

				// Clears the in-progress flag and saves it before the scene is chosen, so the
				// stored options never keep a stale value from a previous session.
				DataContainer<Data.Root>.Data.options.record.isFromInProgress = false;
				DataContainer<Data.Root>.Data.options.SaveContext ();

				// First run: sets default options (3 pieces, no rotation), makes the first level
				// of the first package current, and saves each record, then opens the intro scene.
				if(DataContainer<Data.Root>.Data.options.record.isFirstExcute) {
						DataContainer<Data.Root>.Data.options.record.pieceNum = 3;
						DataContainer<Data.Root>.Data.options.record.isRotate = false;
						DataContainer<Data.Root>.Data.options.record.isFirstExcute = false;
						DataContainer<Data.Root>.Data.options.SaveContext ();

						DataContainer<Data.Root>.Data.currentPackage = DataContainer<Data.Root>.Data.packages[0];
						DataContainer<Data.Root>.Data.currentLevel = DataContainer<Data.Root>.Data.packages[0].levelinfos[0];
						DataContainer<Data.Root>.Data.currentLevel.record.pieceNum = 3;
						DataContainer<Data.Root>.Data.currentLevel.record.isRotate = false;
						DataContainer<Data.Root>.Data.currentLevel.SaveContext ();
						// The locked packages are counted from the end of the array. With 10
						// packages, indices 6 and 7 are locked; this needs at least 4 packages.
						DataContainer<Data.Root>.Data.packages[DataContainer<Data.Root>.Data.packages.Length-4].record.isLock = true;
						DataContainer<Data.Root>.Data.packages[DataContainer<Data.Root>.Data.packages.Length-4].SaveContext ();
						DataContainer<Data.Root>.Data.packages[DataContainer<Data.Root>.Data.packages.Length-3].record.isLock = true;
						DataContainer<Data.Root>.Data.packages[DataContainer<Data.Root>.Data.packages.Length-3].SaveContext ();
						Scene.ChangeTo("IntroScene");
												
						if(DataContainer<Data.Root>.Data.options.record.bgm)
							SingletonMonoBehaviour<SoundManager>.Instance.PlayBGM("bgm",1.0f,0);
				} else {
						// Later runs that have not finished the tutorial switch to 4 pieces
						// without rotation and mark the tutorial as done, once only.
						if(!DataContainer<Data.Root>.Data.options.record.isFinishTutorial) {
								DataContainer<Data.Root>.Data.options.record.pieceNum = 4;
								DataContainer<Data.Root>.Data.options.record.isRotate = false;
								DataContainer<Data.Root>.Data.options.record.isFinishTutorial = true;
								DataContainer<Data.Root>.Data.options.SaveContext ();
						}

						// An empty PlayingPuzzleKey means no puzzle is saved, so the app opens the
						// intro with the menu background music.
						if(PlayerPrefs.GetString("PlayingPuzzleKey",string.Empty) == string.Empty) {
									Scene.ChangeTo ("IntroScene");
									if(DataContainer<Data.Root>.Data.options.record.bgm)
					 					SingletonMonoBehaviour<SoundManager>.Instance.PlayBGM("bgm",1.0f,0);
						} else {
								// The saved info is read as package index in data[0] and level
								// index in data[1]. For example, "2" and "5" open package 2, level
								// 5 in PlayScene.
								string[] data = SaveInstantData.GetSaveDataInfo(PlayerPrefs.GetString("PlayingPuzzleKey",string.Empty));
			
								DataContainer<Data.Root>.Data.currentPackage = DataContainer<Data.Root>.Data.packages[System.Convert.ToInt32(data[0])];
								DataContainer<Data.Root>.Data.currentLevel = DataContainer<Data.Root>.Data.currentPackage.levelinfos[System.Convert.ToInt32(data[1])];

									Scene.ChangeTo("PlayScene", "GenerateSavePuzzle");
									
									if(DataContainer<Data.Root>.Data.options.record.bgm)
					 					SingletonMonoBehaviour<SoundManager>.Instance.PlayBGM("play_bgm");
						}
						// The side menu overlay is shown on every non-first run, whichever scene
						// was chosen.
						Scene.ShowOverlay("LeftSideMenuOverlay", null);
				}
		
						
				PlayerPrefs.SetFloat("StartTime", Time.realtimeSinceStartup);
				PlayerPrefs.SetInt("IsPlayed", 0);
				SFXSetting ();
				RegisterNotification ();
		}
		
		public void BGMSetting(){
				if(DataContainer<Data.Root>.Data.options.record.bgm){
						// The track follows the current scene: "play_bgm" in PlayScene, "bgm"
						// anywhere else. When music is off, it is stopped.
						if(Scene.CurrentSceneName() == "PlayScene"){
			 					SingletonMonoBehaviour<SoundManager>.Instance.PlayBGM("play_bgm");
						}else{
				 					SingletonMonoBehaviour<SoundManager>.Instance.PlayBGM("bgm");
						}
				}else{
						SingletonMonoBehaviour<SoundManager>.Instance.StopBGM();
				}
		}
		
		public void SFXSetting(){
				if(DataContainer<Data.Root>.Data.options.record.sfx) {
						// volumeRate is either 1 or 0, a full-or-mute switch taken from the sfx
						// option.
						volumeRate = 1.0f;
				} else {
						volumeRate = 0.0f;
				}
		}
	
		private void RegisterNotification (bool enableSound = false){
				// All existing alarms are removed first, so each launch replaces the schedule
				// instead of stacking extra reminders.
				PriveLio.Alarm.AllUnRegister ();
			
				string title = "Jigsaw puzzle party";				
				
				System.DateTime now = System.DateTime.Now;
				// Noon today is the base time, so each reminder fires at 12:00. At 18:45, for
				// example, the three alarms land at noon 3, 7 and 15 days later, each with a
				// randomly chosen message.
				now = ChangeTime (now);		
				Debug.Log ("now time : " + now);
				PriveLio.Alarm.Register (title, messages [Random.Range(0 , messages.Length)], now.AddDays (3), false );
				PriveLio.Alarm.Register (title, messages [Random.Range(0 , messages.Length)], now.AddDays (7), false );
				PriveLio.Alarm.Register (title, messages [Random.Range(0 , messages.Length)], now.AddDays (15), false );
		}

		private System.DateTime ChangeTime(System.DateTime dateTime){
				// Keeps the date and Kind and sets the clock to 12:00:00.000.
				return new System.DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 12, 0, 0, 0, dateTime.Kind);
		}
		void OnApplicationPause(bool pause){		
				Debug.Log ("Director.OnApplicationPause : " + pause);
				// The sample data is reported only when the app is pausing, not when it resumes.
				if (pause) {
						AssetBundleManager.ReportSampleData ();
				} 
		}
}
