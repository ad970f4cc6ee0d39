/*
 * Confirms a full progress reset. OK empties the "PlayingPuzzleKey" preference and deletes each
 * save key that SaveInstantData lists. It then zeroes rotation, piece count, stars, completion
 * rate and play time on each level of each package, saving each level, and closes the popup. No
 * and OnEscape only close it.
 */
using UnityEngine;
using Data;
using PriveLio;

public class ResetPopupHandler : MonoBehaviour, IHandlerBase, IPopupWnd {
    [SerializeField]
    private Camera cam;
    [SerializeField]
    private GameObject curtain;
	
	#region IHandlerBase implementation
	public void DoDataExchange () { }
	#endregion

	#region IPopupWnd implementation

	public void OnEnterPopup (object param) { }

	public void OnLeavePopup () { }

	#endregion
	
    void OnEscape() {
        Scene.ClosePopup("ResetPopup");
    }
	
	/// <summary>
	/// Deletes every in-progress save and clears the resume key (as InProgress's delete-all does),
	/// then clears each level's record across all packages and saves each.
	/// </summary>
	void OnClickOK() {	
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);		
		
		PlayerPrefs.SetString("PlayingPuzzleKey", string.Empty);
		string[] saveDataKeys = SaveInstantData.GetSaveDataKeys();
		foreach(string key in saveDataKeys)
		{
			SaveInstantData.DeleteSaveData(key);
		}
		
		Data.Package[] packages = DataContainer <Data.Root>.Data.packages;
		foreach(Data.Package package in packages)
		{
			LevelInfo[] levelInfos = package.levelinfos;
			foreach(LevelInfo levelInfo in levelInfos)
			{
				// Rotation is set back to off along with the numeric fields, so a level resets
				// fully, not just its score.
				levelInfo.record.isRotate       = false;
				levelInfo.record.pieceNum       = 0;
				levelInfo.record.starCount      = 0;
				levelInfo.record.completeRate   = 0;
				levelInfo.record.playTime		= 0;
				// Each level is saved right after its own fields change, so a failure partway
				// through leaves the earlier levels already reset and saved.
				levelInfo.SaveContext();
			}
		}
		
		Scene.ClosePopup("ResetPopup");			
	}
	
	void OnClickNo() {
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Scene.ClosePopup("ResetPopup");			
	}
}
