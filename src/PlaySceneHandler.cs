/*
 * Runs the puzzle play scene. On entry it starts the music and, depending on a string parameter,
 * either has the puzzle controller build a new or saved puzzle behind a loading screen, or puts
 * back the remembered package and level. While setting up a puzzle it works out which level comes
 * next; the result panel's preview and the Next button both read that choice. Showing the result
 * slides the result panel in with HOTween, plays one star effect per earned star, fades in buttons
 * in a layout chosen by tutorial state and package, and may then open a rating popup. Button
 * handlers write the chosen package, level and piece settings into the shared DataContainer data
 * before changing scene.
 */
using System;
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using PriveLio;


public class PlaySceneHandler : MonoBehaviour, IHandlerBase, IGameScene {
	
	#region Inspector Settable Fields

	[SerializeField] private Camera cam = null;

	[SerializeField]
	private GameObject curtain;

	/// <summary>
	/// Builds the pieces and gates input; each entry path in OnEnterScene either starts piece
	/// generation or turns moves back on through IsPossibleMove.
	/// </summary>
	public PuzzleCtrl				puzzleCtrl				= null;
	/// <summary>
	/// True while the tutorial overlay is shown; OnEnterScene sets it from isFinishTutorial.
	/// </summary>
	private bool					isTutorial;

	private bool					isPossibleAd = false;

	/// <summary>
	/// Each of the three containers needs a child named SideBG, whose width Awake reads to find how
	/// far off-screen the panel is parked.
	/// </summary>
	public Transform				leftSideMenuContainer	= null;
	public Transform				rightSideMenuContainer	= null;
	public Transform				resultContainer			= null;

	public tk2dSprite				star1 					= null;
	public tk2dSprite				star2 					= null;
	public tk2dSprite				star3 					= null;

	public GameObject				nextInfo				= null;
	public Preview					nextPuzzle				= null;
	
	public GameObject				nextBtn					= null;
	public GameObject				puzzlesBtn				= null;

	/// <summary>
	/// Star effects shown left to right; the number played is the smaller of this length and the
	/// earned star count.
	/// </summary>
	public StarEffect[] 			star 					= null;

	public GameObject				messageBlock			= null;
	public GameObject				bg						= null;

	public Preview					adfree = null;

	public GameObject				leadAdfree = null;

	public GameObject				retryBtn = null;

	public GameObject				adfreePrice = null;
	#endregion
	
	#region Private Fields
		
	/// <summary>
	/// local position of left and right menu when it hides 
	/// </summary>

	private Vector3					rightHideTargetPos;
	private Vector3					leftHideTargetPos;
	/// <summary>
	/// Positive X offset equal to the width of the result panel's SideBG render bounds; InitResult
	/// and AnimateResultSlideMenu(false) move the panel back here.
	/// </summary>
	private Vector3 				resultHideTargetPos;
	
	/// <summary>
	/// Target of the Next button and the next-level preview, filled by SetNextLevel and meaningful
	/// only while isHasNext is true.
	/// </summary>
	private int 					nextPackageNum;
	private int 					nextLevelNum;
	
	/// <summary>
	/// Reset to true by InitResult before SetNextLevel; only SetNextLevel clears it when nothing
	/// follows.
	/// </summary>
	private bool					isHasNext;

	/// <summary>
	/// Snapshot of the finished level's piece count, rotation and shape taken in InitResult;
	/// OnClickNext copies it onto the next level so that level starts with the same settings.
	/// </summary>
	private int nowLevelPieceNum = 0;
	private bool isNowLevelRotate = false;
	private int	nowLevelPieceShape = 0;
	
	/// <summary>
	/// Set by ShowResult and cleared by InitResult; while it is true, re-entering the scene keeps
	/// the right side menu inactive.
	/// </summary>
	private bool					isShowingResult = false;
	
	/// <summary>
	/// Package and level being played; OnEnterScene uses them to restore currentPackage and
	/// currentLevel when it gets no parameter or an unknown one. Both are 0 until a puzzle has been
	/// set up after the tutorial.
	/// </summary>
	private int		nowPackageNum;
	private int		nowLevelNum;

	#endregion
	
	#region Unity(MonoBehaviour) Methods
	
	/// <summary>
	/// Parks all three panels off-screen. Each is shifted by the width of its own SideBG, the left
	/// one in negative X and the other two in positive X, so showing a panel is just a tween back
	/// to zero.
	/// </summary>
	private void Awake() {
		leftHideTargetPos = Vector3.left * this.GetLeftHideTargetPosX();
		leftSideMenuContainer.localPosition = leftHideTargetPos;
		
		rightHideTargetPos = Vector3.right * this.GetRightHideTargetPosX();
		rightSideMenuContainer.localPosition = rightHideTargetPos;
		
		resultHideTargetPos = Vector3.right * this.GetResultHideTargetPosX();
		resultContainer.localPosition = resultHideTargetPos;
	}
	
	#endregion
	
	#region IHandlerBase Methods

	public void DoDataExchange() {}
	
	#endregion
	
	#region IGameScene Methods

	/// <summary>
	/// Entry point on scene change. The parameter picks the path: "GeneratePuzzle" builds a new
	/// puzzle, "GenerateSavePuzzle" rebuilds one from save data, "SceneBack" only refreshes the
	/// next-level preview, and anything else restores the remembered level.
	/// </summary>
	public void OnEnterScene(object param) {

		if(DataContainer<Data.Root>.Data.options.record.bgm) {
			SoundManager.Instance.PlayBGM("play_bgm", 1f, 0, true, true);
		}

		// A null or empty parameter falls into the same restore as an unknown string.
		if(param != null && param.ToString() != string.Empty) {
			if(param.ToString().Equals("GeneratePuzzle")) {
				// Resets the puzzle root's position and scale before generation so leftover
				// transforms from an earlier visit don't carry over.
				puzzleCtrl.gameObject.transform.localPosition = Vector3.zero;
				puzzleCtrl.gameObject.transform.localScale    = Vector3.one;

				// After the tutorial, the left menu and its button are hidden and the package and
				// level numbers are remembered; during the tutorial only the loading screen and
				// generation run, so nowPackageNum and nowLevelNum keep their earlier values.
				if(DataContainer<Data.Root>.Data.options.record.isFinishTutorial) {
					Scene.SendMessage<LeftSideMenuOverlayHandler>("HideBtn");
					Scene.SendMessage<LeftSideMenuOverlayHandler>("HideLeftMenu");
					nowPackageNum = DataContainer<Data.Root>.Data.currentPackage.num;
					nowLevelNum = DataContainer<Data.Root>.Data.currentLevel.num;

					PlayerPrefs.SetInt("IsPlayed", 1);
					puzzleCtrl.InitPaused();
					this.SetLoadingUI();
					StartCoroutine(puzzleCtrl.GeneratePiece());
				} else {
					this.SetLoadingUI();
					StartCoroutine(puzzleCtrl.GeneratePiece());
				}
				
				// InitResult reads currentPackage and currentLevel to pick the next level, so
				// those must already point at the level being played.
				this.InitResult();
			} else if(param.ToString().Equals("GenerateSavePuzzle")) {
				puzzleCtrl.gameObject.transform.localPosition = Vector3.zero;
				puzzleCtrl.gameObject.transform.localScale    = Vector3.one;

				this.SetLoadingUI();

				PlayerPrefs.SetInt("IsPlayed", 1);
				puzzleCtrl.InitPaused();
				Scene.SendMessage<LeftSideMenuOverlayHandler>("HideLeftMenu");
				nowPackageNum = DataContainer<Data.Root>.Data.currentPackage.num;
				nowLevelNum = DataContainer<Data.Root>.Data.currentLevel.num;

				StartCoroutine(puzzleCtrl.GeneratePieceBySaveData());
				
				this.InitResult();
			} else if(param.ToString().Equals("SceneBack")) {
				// Loads from Resources as "<name>/<level>" for internal packs, otherwise from an
				// asset bundle; for a package named X and level 3 that is bundle "X_3_preview" and
				// asset "3_preview". Current data and moves stay as they were.
				var nextPackage = DataContainer<Data.Root>.Data.packages[nextPackageNum];
				
				if (DataContainer<Data.Root>.Data.IsInternalImagePack(nextPackage)) {
					this.nextPuzzle.SetTextureByResource(nextPackage.name + "/" + nextLevelNum);
				} else {
					var bundleName = DataContainer<Data.Root>.Data.packages[nextPackageNum].name + "_" + nextLevelNum + "_preview";
					var assetName = nextLevelNum.ToString() + "_preview";			
					this.nextPuzzle.SetTextureByAssetBundle(bundleName, assetName);
				}	
				
			} else {
				// Restores the level this scene was playing and lets the player move pieces again.
				DataContainer<Data.Root>.Data.currentPackage = DataContainer<Data.Root>.Data.packages[nowPackageNum];
				DataContainer<Data.Root>.Data.currentLevel = DataContainer<Data.Root>.Data.currentPackage.levelinfos[nowLevelNum];

				puzzleCtrl.IsPossibleMove = true;
			}

		} else {
			DataContainer<Data.Root>.Data.currentPackage = DataContainer<Data.Root>.Data.packages[nowPackageNum];
			DataContainer<Data.Root>.Data.currentLevel = DataContainer<Data.Root>.Data.currentPackage.levelinfos[nowLevelNum];

			puzzleCtrl.IsPossibleMove = true;
		}
		// This tutorial check runs on every path, so the tutorial overlay appears on any entry
		// until the tutorial is finished.
		if(DataContainer<Data.Root>.Data.options.record.isFinishTutorial) {
			Scene.SendMessage<LeftSideMenuOverlayHandler>("OnChangeScene");
			isTutorial = false;
		} else {

			Scene.ShowOverlay("TutorialOverlay");
			isTutorial = true;
		}

		if(isShowingResult) {
			Scene.SendMessage<LeftSideMenuOverlayHandler>("InactiveRightSideMenu");
		}
		

		// Runs on every entry path so the shadow and preview helpers match the current options.
		puzzleCtrl.CheckShowShadow();
		puzzleCtrl.CheckShowPreview();
	}
	
	/// <summary>
	/// Switches the music back to "bgm" only when music is on; the play music otherwise keeps
	/// whatever state it was in.
	/// </summary>
	public void OnLeaveScene() {

		if(DataContainer<Data.Root>.Data.options.record.bgm) {
			SoundManager.Instance.PlayBGM("bgm", 1f, 0, true, true);
		}
	}
	
	#endregion
	
	#region OnEscape Methods

	/// <summary>
	/// Opens the exit popup and freezes the pieces; PossibleMove turns movement back on.
	/// </summary>
	private void OnEscape() {
		Scene.ShowPopup("ExitPopup");	
		puzzleCtrl.IsPossibleMove = false;
	}

	private void PossibleMove() {
		puzzleCtrl.IsPossibleMove = true;
	}
	
	private void ShowRotateInfo() {
		Scene.ShowPopup("RotateInfoPopup");	
	}
	#endregion

	#region Private Methods

	#region Result Methods
	/// <summary>
	/// Resets the result state for a new puzzle: the panel goes back off-screen, the level's piece
	/// settings are snapshotted, the next level is chosen and both preview widgets get placeholder
	/// textures.
	/// </summary>
	private void InitResult() {
		this.isHasNext = true;
		this.isShowingResult = false;
		
		resultContainer.localPosition = resultHideTargetPos;

		nowLevelPieceNum = DataContainer<Data.Root>.Data.currentLevel.record.pieceNum;
		isNowLevelRotate = DataContainer<Data.Root>.Data.currentLevel.record.isRotate;
		nowLevelPieceShape = DataContainer<Data.Root>.Data.currentLevel.record.pieceShape;

		SetNextLevel();
		
        this.adfree.SetTextureByResource("AdFree");
        this.nextPuzzle.SetTextureByResource("widgetBG");

		leadAdfree.SetActive(false);
	}
	
	/// <summary>
	/// Returns true only when it opened the popup. It refuses if the player already rated, or if
	/// fewer than 300 seconds have passed since the "StartTime" float in PlayerPrefs (0 when
	/// absent, which makes this the time since the app started). It does not store the show date
	/// itself.
	/// </summary>
	private bool ShowRatePopup() {
		// if already rating, reject
		if(DataContainer<Data.Root>.Data.options.record.isRating) {
			return false;
		}
		
		// if playing under 5 minutes, reject
		if(Time.realtimeSinceStartup - PlayerPrefs.GetFloat("StartTime", 0.0f) < 300) {
			return false;
		}
		
		// check latest popup show date
		string latestPopupShowDate = DataContainer<Data.Root>.Data.options.record.latestRatePopupShowDate;
		// An empty stored date means the popup was never shown, so it opens at once.
		if(latestPopupShowDate == string.Empty) {
			Scene.ShowPopup("RatePopup");
			return true;
		} else {
			DateTime latestDate = new DateTime();
			DateTime currentDate = DateTime.Now;
			TimeSpan betweenTime;
			
			if (DateTime.TryParse(latestPopupShowDate, out latestDate)) {
				betweenTime = currentDate - latestDate;
			} else {			
				// An unparseable date gives a gap of exactly one day, so Days is 1 and the popup
				// opens.
				betweenTime = currentDate - currentDate.AddDays(-1);
			}
					
			// Days counts whole days only; a popup last shown 23 hours ago gives 0 and is refused.
			if(betweenTime.Days >= 1) {
				Scene.ShowPopup("RatePopup");
				return true;
			}
		}
		return false;
	}
	
	#endregion
	
	#region Set UI Methods

	/// <summary>
	/// Brings bg to z -60, in front of the puzzle, and starts the loading display;
	/// FinishLoadAnimation reverses this.
	/// </summary>
	private void SetLoadingUI() {
		this.messageBlock.SetActive(true);
		this.bg.SetActive(true);

		this.bg.transform.localPosition = new Vector3(0f, 0f, -60f);
		this.messageBlock.GetComponent<Loading>().Show();

	}

	/// <summary>
	/// After a 0.7 s delay, slides bg up 30 units relative to where it is (the true flag) over 0.5
	/// s, then hides bg and the loading display.
	/// </summary>
	private void FinishLoadAnimation() {
		HOTween.To(this.bg.transform, 0.5f, new TweenParms()
		                         		   .Prop("localPosition", new Vector3(0f, 30f, 0f), true)
		                        		   .Ease(EaseType.EaseOutQuad, 1.7f)
		                        		   .Delay(0.7f)
		                        		   .OnComplete(delegate() {
												this.bg.SetActive(false);
												this.messageBlock.GetComponent<Loading>().Hide();

		                        		   }));		                                   
	}

	/// <summary>
	/// Picks the level the Next button leads to. nextPackageNum starts at 0 and a final value of 0
	/// means nothing was found. The code treats a package's num as its index into packages.
	/// </summary>
	private void SetNextLevel() {
		nextPackageNum = 0;
		// This branch covers packages other than number 57 and the last one; those two take the
		// else branch at the end.
		if(DataContainer<Data.Root>.Data.currentPackage.num != 57 && DataContainer<Data.Root>.Data.currentPackage.num < DataContainer<Data.Root>.Data.packages.Length-1) {
			// On the last level of a package, scan later packages (never the last one) for the
			// first that either has no iap and is unlocked, or whose iap item count is above zero.
			// With 10 packages, current 3, package 4 locked and free, and package 5 free and
			// unlocked, the result is package 5, level 0.
			if(DataContainer<Data.Root>.Data.currentLevel.num == (DataContainer<Data.Root>.Data.currentPackage.levelinfos.Length)-1) {
				for(int i=DataContainer<Data.Root>.Data.currentPackage.num+1;i<DataContainer<Data.Root>.Data.packages.Length-1;i++) {
					if((DataContainer<Data.Root>.Data.packages[i].iap == null && !DataContainer<Data.Root>.Data.packages[i].record.isLock) ||
					   (DataContainer<Data.Root>.Data.packages[i] != null && PriveLio.Wallet.GetItemCount(DataContainer<Data.Root>.Data.packages[i].iap) > 0)) {
						nextPackageNum = i;
						break;
					}
				}

				nextLevelNum = 0;

				if(nextPackageNum == 0) {
					isHasNext = false;
				}
			} else {
				// During the tutorial the next level is always level 0 of packages[49]; otherwise
				// it is simply the following level in the same package.
				if(!DataContainer<Data.Root>.Data.options.record.isFinishTutorial) {
					nextPackageNum = DataContainer<Data.Root>.Data.packages[49].num;				
					nextLevelNum = 0;
				} else {
					nextPackageNum = DataContainer<Data.Root>.Data.currentPackage.num;
					nextLevelNum = DataContainer<Data.Root>.Data.currentLevel.num+1;
				}
			}
		} else {
			// For package 57 or the last package, keeps the last package in the array whose iap
			// item count is zero or less, because the loop never breaks and later matches
			// overwrite earlier ones.
			foreach(var s in DataContainer<Data.Root>.Data.packages) {

				if(s.iap == null) {
					continue;
				}

				if(Wallet.GetItemCount(s.iap) <= 0) {
					nextPackageNum = s.num;
				}
			}

			if(nextPackageNum > 0) {
				// Range with int arguments excludes the upper bound, so this is a valid level
				// index from 0 to Length-1.
				nextLevelNum = UnityEngine.Random.Range(0, DataContainer<Data.Root>.Data.packages[nextPackageNum].levelinfos.Length);
			} else {
				isHasNext = false;
			}
		}
	}

	/// <summary>
	/// Hides all three buttons so SetResultButtonUI can fade them in later, fills the next-level
	/// preview when there is one, and clears the stars.
	/// </summary>
	private void SetResultUI() {
		this.nextBtn.SetActive(false);
		this.puzzlesBtn.SetActive(false);
		this.retryBtn.SetActive(false);
		
		if(!isHasNext) {
			nextInfo.SetActive(false);
		} else {
			nextInfo.SetActive(true);
			
			var nextPackage = DataContainer<Data.Root>.Data.packages[nextPackageNum];
			
			if (DataContainer<Data.Root>.Data.IsInternalImagePack(nextPackage)) {
				this.nextPuzzle.SetTextureByResource(nextPackage.name + "/" + nextLevelNum);
			} else {
				var bundleName = DataContainer<Data.Root>.Data.packages[nextPackageNum].name + "_" + nextLevelNum + "_preview";		
				var assetName = nextLevelNum.ToString() + "_preview";			
				this.nextPuzzle.SetTextureByAssetBundle(bundleName, assetName);
			}			
		}

		for(int i=0;i<this.star.Length;i++) {
			this.star[i].Reset();
		}
	}

	/// <summary>
	/// Fades in the result buttons in one of three layouts. With no next level after the tutorial,
	/// only Puzzles appears. For package 57 or the last package, Puzzles and Retry appear 0.3 s
	/// apart. Otherwise Next, Retry and Puzzles sit at X 0.5, 4.7 and 8.9 and fade in 0.2 s apart.
	/// </summary>
	private IEnumerator SetResultButtonUI() {
		if(!isHasNext) {

			// During the tutorial Next sits at X 1.5 and fades in while Puzzles is switched on
			// without a fade; Retry is moved but stays hidden.
			if(!DataContainer<Data.Root>.Data.options.record.isFinishTutorial) {
				this.nextBtn.transform.SetLocalPositionX(1.5f);
				this.retryBtn.transform.SetLocalPositionX(7.8f);
				this.puzzlesBtn.SetActive(true);
				this.nextBtn.SetActive(true);

				this.nextBtn.FadeInRecursively(0.5f, 1f);
			
				yield return new WaitForSeconds(0.3f);
			} else {
				this.puzzlesBtn.transform.SetLocalPositionX(1.5f);
				this.retryBtn.transform.SetLocalPositionX(7.8f);
				this.nextBtn.SetActive(false);
				this.puzzlesBtn.SetActive(true);

				this.puzzlesBtn.FadeInRecursively(0.5f, 1f);
			
				yield return new WaitForSeconds(0.3f);
			}

		} else {
			if(!DataContainer<Data.Root>.Data.options.record.isFinishTutorial) {
				this.nextBtn.transform.SetLocalPositionX(1.5f);
				this.retryBtn.transform.SetLocalPositionX(7.8f);
				this.puzzlesBtn.SetActive(true);
				this.nextBtn.SetActive(true);

				this.nextBtn.FadeInRecursively(0.5f, 1f);
			
				yield return new WaitForSeconds(0.3f);
			} else if(DataContainer<Data.Root>.Data.currentPackage.num == 57 || DataContainer<Data.Root>.Data.currentPackage.num == DataContainer<Data.Root>.Data.packages.Length-1) {
				this.puzzlesBtn.transform.SetLocalPositionX(1.5f);
				this.retryBtn.transform.SetLocalPositionX(7.8f);
				this.nextBtn.SetActive(false);
				this.puzzlesBtn.SetActive(true);
				
				this.puzzlesBtn.FadeInRecursively(0.5f, 1f);
				
				yield return new WaitForSeconds(0.3f);

				this.retryBtn.SetActive(true);
			
				this.retryBtn.FadeInRecursively(0.5f, 1f);

				yield return new WaitForSeconds(0.3f);
			} else {
				this.nextBtn.transform.SetLocalPositionX(0.5f);
				this.retryBtn.transform.SetLocalPositionX(4.7f);
				this.puzzlesBtn.transform.SetLocalPositionX(8.9f);
				this.nextBtn.SetActive(true);
				
				this.nextBtn.FadeInRecursively(0.5f, 1f);
				
				yield return new WaitForSeconds(0.2f);

				this.retryBtn.SetActive(true);
			
				this.retryBtn.FadeInRecursively(0.5f, 1f);

				yield return new WaitForSeconds(0.2f);
			
				this.puzzlesBtn.SetActive(true);
				this.puzzlesBtn.FadeInRecursively(0.5f, 1f);
	
				yield return new WaitForSeconds(0.2f);
			}
		}
	}

	#endregion

	/// <summary>
	/// After the tutorial: 1 star for 4 or more pieces, 2 for 10 or more on a tablet or 8 or more
	/// otherwise, 3 if that piece count is also played with rotation; fewer than 4 pieces gives 0.
	/// A phone level with 8 rotating pieces gives 3, while a tablet level with the same settings
	/// gives 1.
	/// </summary>
	private int GetStarCount() {
		int starCount = 0;

		if(DataContainer<Data.Root>.Data.options.record.isFinishTutorial) {
			if(DataContainer<Data.Root>.Data.currentLevel.record.pieceNum >= 4) {
				starCount = 1;
			} 

			if( BMTool.IsTablet() ) {

				if(DataContainer<Data.Root>.Data.currentLevel.record.pieceNum >= 10) {
					starCount = 2;
				} 

				if(DataContainer<Data.Root>.Data.currentLevel.record.pieceNum >= 10 && DataContainer<Data.Root>.Data.currentLevel.record.isRotate) {
					starCount = 3;
				} 
			} else {
				if(DataContainer<Data.Root>.Data.currentLevel.record.pieceNum >= 8) {
					starCount = 2;
				} 
				
				if(DataContainer<Data.Root>.Data.currentLevel.record.pieceNum >= 8 && DataContainer<Data.Root>.Data.currentLevel.record.isRotate) {
					starCount = 3;
				} 
			}

			// The record is saved only when the new count beats the stored one, and only then are
			// the bonus-pack unlocks checked again.
			if(starCount > DataContainer<Data.Root>.Data.currentLevel.record.starCount) {
				DataContainer<Data.Root>.Data.currentLevel.record.starCount = starCount;
				DataContainer<Data.Root>.Data.currentLevel.SaveContext();

				CheckStarRate();
			}
		} else {
			// A tutorial level always gives 3 stars and stores nothing.
			starCount = 3;
		}
		
		return starCount;
	}

	/// <summary>
	/// Unlocks the bonus packs: three fully starred packages without an iap unlock the
	/// fourth-to-last package, and one fully starred iap package unlocks the third-to-last. The
	/// last package is left out of both counts.
	/// </summary>
	private void CheckStarRate() {
		int countB3star = 0;
		int countIAP3star = 0;

		foreach(var s in DataContainer<Data.Root>.Data.packages) {
			// Skips by num rather than by position, so this also relies on num matching the index.
			if(s.num == DataContainer<Data.Root>.Data.packages.Length-1) {
				continue;
			}

			if(s.starRate >= 100f) {
				if(s.iap == null) {
					countB3star++;
				} else {
					countIAP3star++;	
				}
			}
		}

		int count = DataContainer<Data.Root>.Data.packages.Length;

		if(countB3star >= 3) {
			// Both unlocks reuse the positions count-4 and count-3, so these packages must stay at
			// those places from the end of the array.
			DataContainer<Data.Root>.Data.packages[count-4].record.isLock = false;
			DataContainer<Data.Root>.Data.packages[count-4].SaveContext();
		}

		if(countIAP3star >= 1) {
			DataContainer<Data.Root>.Data.packages[count-3].record.isLock = false;
			DataContainer<Data.Root>.Data.packages[count-3].SaveContext();
		}
	}
	
	/// <summary>
	/// Each earned star starts half of star[0].duration after the one before it, and the total
	/// delay is returned so the caller can wait for the last one. With a duration of 1 and 3 stars,
	/// the delays are 0, 0.5 and 1.0, and 1.5 is returned.
	/// </summary>
	private float ShowStarEffect() {
		float starDelay = 0f;
		for(int i=0;i<this.star.Length;i++) {
			this.star[i].Reset();

			if(i<GetStarCount()) {
				this.star[i].ShowEffect(starDelay);
				starDelay += this.star[0].duration/2f;
			}
		}

		return starDelay;
	}


	/// <summary>
	/// Deactivates the right menu, prepares the panel and works out the stars (saving any better
	/// record) before the animated sequence starts.
	/// </summary>
	private void ShowResult() {
		Scene.SendMessage<LeftSideMenuOverlayHandler>("InactiveRightSideMenu");
		this.SetResultUI();
		int isStarCount = this.GetStarCount();
		this.isPossibleAd = false;
		this.isShowingResult = true;
		
		StartCoroutine(this.coShowResult());
	}
	
	/// <summary>
	/// Order of the sequence: the panel slides in over 0.7 s, then the stars play and are waited
	/// for, then the buttons start fading without being waited for, and 0.5 s later the rating
	/// check runs.
	/// </summary>
	private IEnumerator coShowResult() {
		yield return StartCoroutine(this.AnimateResultSlideMenu(true).WaitForCompletion());
		float delay = this.ShowStarEffect();
		yield return new WaitForSeconds(delay);
		this.StartCoroutine(this.SetResultButtonUI());
		
		yield return new WaitForSeconds(0.5f);
		bool isShowRatePopup = this.ShowRatePopup();
		if(!isShowRatePopup) {
			this.ShowAd();
		}
	}
	
	private void ShowAd() {
		this.ShowRatePopup();
	}
	
	/// <summary>
	/// All three slide tweens use this object's instance id as their int id; this one runs 0.7 s,
	/// the side menus 0.3 s.
	/// </summary>
	private Tweener AnimateResultSlideMenu(bool willShow) {
		var targetPos = willShow ? Vector3.zero : this.resultHideTargetPos;
		
		var parms = new TweenParms().Prop("localPosition", targetPos)
		.IntId(this.transform.GetInstanceID())
		  .Ease(EaseType.EaseOutQuad);
		
		return HOTween.To(resultContainer, .7f, parms);
	}
	
	/// <summary>
	/// Uses the width of SideBG's render bounds; Find returns null when the child is missing, so
	/// Awake would then throw.
	/// </summary>
	private float GetResultHideTargetPosX() {
		GameObject sideBG = this.resultContainer.transform.Find("SideBG").gameObject;
		Bounds sideBounds = Scene.GetRenderBound(sideBG);
		
		return sideBounds.size.x;
	}

	#endregion

	/// <summary>
	/// During the tutorial this ends it: piece count 4 without rotation is saved, the left menu
	/// overlay comes back and the package scene opens. Afterwards, a game started from the
	/// in-progress list clears that flag and returns there while save keys exist, otherwise to
	/// packages. Other games go to the level list, except for package 57 and the last package,
	/// which go to packages.
	/// </summary>
	private void OnClickPuzzles() {
		SoundManager.Instance.Play("btn", Director.Instance.volumeRate, 1f, false);


		if(!DataContainer<Data.Root>.Data.options.record.isFinishTutorial) {
			DataContainer<Data.Root>.Data.options.record.pieceNum = 4;
			DataContainer<Data.Root>.Data.options.record.isRotate = false;

			DataContainer<Data.Root>.Data.options.record.isFinishTutorial = true;
			DataContainer<Data.Root>.Data.options.SaveContext();
			
			Scene.ShowOverlay("LeftSideMenuOverlay");
			Scene.ChangeTo("PackageScene");
		} else {
			if(DataContainer<Data.Root>.Data.options.record.isFromInProgress) {
				DataContainer<Data.Root>.Data.options.record.isFromInProgress = false;
				DataContainer<Data.Root>.Data.options.SaveContext();
				
				if(DataContainer<Data.Root>.Data.options.record.saveDataKeys == string.Empty) {
					Scene.ChangeTo("PackageScene");
				} else {
					Scene.ChangeTo("InProgressScene");
				}
			} else {
				if(DataContainer<Data.Root>.Data.currentPackage.num != 57 && DataContainer<Data.Root>.Data.currentPackage.num < DataContainer<Data.Root>.Data.packages.Length-1) {
					Scene.ChangeTo("LevelScene");
				} else {
					Scene.ChangeTo("PackageScene");	
				}
			}	
		}
	}

	/// <summary>
	/// Package 57 is handed to OnClickPuzzles before any sound or data change.
	/// </summary>
	private void OnClickNext() {
		if(DataContainer<Data.Root>.Data.currentPackage.num == 57) {
			OnClickPuzzles();
			return;
		}
		
		SoundManager.Instance.Play("btn", Director.Instance.volumeRate, 1f, false);

		// Ending the tutorial here saves piece count 4 but leaves isRotate as it is, then sends
		// the player to level 0 of packages[49] with the snapshotted piece settings.
		if(!DataContainer<Data.Root>.Data.options.record.isFinishTutorial) {
			DataContainer<Data.Root>.Data.options.record.pieceNum = 4;
			DataContainer<Data.Root>.Data.options.record.isFinishTutorial = true;
			DataContainer<Data.Root>.Data.options.SaveContext();

			Scene.ShowOverlay("LeftSideMenuOverlay");

			DataContainer<Data.Root>.Data.currentPackage = DataContainer<Data.Root>.Data.packages[49];

			DataContainer<Data.Root>.Data.currentLevel = DataContainer<Data.Root>.Data.currentPackage.levelinfos[0];
			DataContainer<Data.Root>.Data.currentLevel.record.pieceNum = nowLevelPieceNum;
			DataContainer<Data.Root>.Data.currentLevel.record.isRotate = isNowLevelRotate;
			DataContainer<Data.Root>.Data.currentLevel.record.pieceShape = nowLevelPieceShape;
			DataContainer<Data.Root>.Data.currentLevel.SaveContext();

			Scene.ChangeTo("ChoosePlayScene");
		} else {
			if(DataContainer<Data.Root>.Data.currentPackage.num == 57) {
				if(DataContainer<Data.Root>.Data.options.record.isFromInProgress) {
					DataContainer<Data.Root>.Data.options.record.isFromInProgress = false;
					DataContainer<Data.Root>.Data.options.SaveContext();
					
					Scene.ChangeTo("InProgressScene");
				} else {
					Scene.ChangeTo("PackageScene");
				}
			} else {
				// Moves to the level SetNextLevel chose and copies the snapshot onto it, so the
				// choose screen opens with the same piece count, rotation and shape.
				DataContainer<Data.Root>.Data.currentPackage = DataContainer<Data.Root>.Data.packages[nextPackageNum];

				DataContainer<Data.Root>.Data.currentLevel = DataContainer<Data.Root>.Data.currentPackage.levelinfos[nextLevelNum];
				DataContainer<Data.Root>.Data.currentLevel.record.pieceNum = nowLevelPieceNum;
				DataContainer<Data.Root>.Data.currentLevel.record.isRotate = isNowLevelRotate;
				DataContainer<Data.Root>.Data.currentLevel.record.pieceShape = nowLevelPieceShape;
				DataContainer<Data.Root>.Data.currentLevel.SaveContext();
				
				Scene.ChangeTo("ChoosePlayScene");
			}
		}
	}

	/// <summary>
	/// Clears the in-progress flag, so a later Puzzles press takes the normal route, and reopens
	/// the choose screen with currentLevel unchanged.
	/// </summary>
	private void OnClickRetry() {
		SoundManager.Instance.Play("btn", Director.Instance.volumeRate, 1f, false);

		if(DataContainer<Data.Root>.Data.options.record.isFromInProgress) {
			DataContainer<Data.Root>.Data.options.record.isFromInProgress = false;
			DataContainer<Data.Root>.Data.options.SaveContext();
		}

		Scene.ChangeTo("ChoosePlayScene");
	}

	private void OnClickGoShop() {
		Scene.ChangeTo("StoreScene");
	}

	#region Private Methods

	/// <summary>
	/// Each show or hide starts a coroutine that only waits for its 0.3 s tween to finish.
	/// </summary>
	private void ShowLeftMenu() {
		StartCoroutine(coShowLeft());
	}

	private void HideLeftMenu() {
		StartCoroutine(coHideLeft());
	}

	private IEnumerator coShowLeft() {
		yield return StartCoroutine(AnimateLeftSlideSideMenu(true).WaitForCompletion());
	}

	private IEnumerator coHideLeft() {
		yield return StartCoroutine(AnimateLeftSlideSideMenu(false).WaitForCompletion());
	}
	
	private Tweener AnimateLeftSlideSideMenu(bool willShow) {
		var targetPos = willShow ? Vector3.zero : this.leftHideTargetPos;
		
		var parms = new TweenParms().Prop("localPosition", targetPos)
									.IntId(this.transform.GetInstanceID())
									.Ease(EaseType.EaseOutQuad);
		
		return HOTween.To(this.leftSideMenuContainer, .30f, parms);
		
	}
	
	/// <summary>
	/// Uses the SideBG BoxCollider size, which is in local space, whereas the result panel uses
	/// render bounds.
	/// </summary>
	private float GetLeftHideTargetPosX() {
		GameObject sideBG = this.leftSideMenuContainer.transform.Find("SideBG").gameObject;
		
		return sideBG.GetComponent<BoxCollider>().size.x;
	}

	#endregion

	#region Private Methods

	private void ShowRightMenu() {
		StartCoroutine(coShowRight());
	}

	private void HideRightMenu() {
		StartCoroutine(coHideRight());
	}

	private IEnumerator coShowRight() {
		yield return StartCoroutine(AnimateRightSlideSideMenu(true).WaitForCompletion());
	}

	private IEnumerator coHideRight() {
		yield return StartCoroutine(AnimateRightSlideSideMenu(false).WaitForCompletion());
	}
	
	private Tweener AnimateRightSlideSideMenu(bool willShow) {
		var targetPos = willShow ? Vector3.zero : this.rightHideTargetPos;
		
		var parms = new TweenParms().Prop("localPosition", targetPos)
									.IntId(this.transform.GetInstanceID())
									.Ease(EaseType.EaseOutQuad);
		
		return HOTween.To(this.rightSideMenuContainer, .30f, parms);
		
	}
	
	/// <summary>
	/// Same local BoxCollider width as the left menu, applied in positive X.
	/// </summary>
	private float GetRightHideTargetPosX() {
		GameObject sideBG = this.rightSideMenuContainer.transform.Find("SideBG").gameObject;
		
		return sideBG.GetComponent<BoxCollider>().size.x;
	}

	#endregion

	private void OnClickPaused() {
		this.puzzleCtrl.SetPaused();
	}

	/// <summary>
	/// Makes the first package the purchase target before opening the buy scene.
	/// </summary>
	private void OnClickAdFree() {
		SoundManager.Instance.Play("btn", Director.Instance.volumeRate, 1f, false);

		DataContainer<Data.Root>.Data.willBuyPackage = DataContainer<Data.Root>.Data.packages[0];
		Scene.ChangeTo("BuyPackageScene");
	}

	/// <summary>
	/// Lowers the price label to Y 1.1 while the button is held; OnUpAdFree puts it back at 1.2.
	/// </summary>
	private void OnDownAdFree() {
		this.adfreePrice.transform.SetLocalPositionY(1.1f);
	}

	private void OnUpAdFree() {
		this.adfreePrice.transform.SetLocalPositionY(1.2f);
	}
}
