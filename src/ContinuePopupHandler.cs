/*
 * Offers a choice between resuming the current puzzle and starting it over. Continue closes the
 * popup and loads PlayScene with the "GenerateSavePuzzle" argument. Start-new zeroes and saves the
 * current level's play time, then loads PlayScene with "GeneratePuzzle". OnEscape only closes the
 * popup.
 */
using UnityEngine;
using Data;
using PriveLio;

public class ContinuePopupHandler : MonoBehaviour, IHandlerBase, IPopupWnd {
    [SerializeField]
    private Camera cam;
    [SerializeField]
    private GameObject curtain;
	
	#region IHandlerBase implementation
	public void DoDataExchange () { }
	#endregion

	#region IPopupWnd implementation
	
	public void OnEnterPopup (object param) { }

	public void OnLeavePopup () {}
	#endregion
	
    void OnEscape() {
        Scene.ClosePopup("ContinuePopup");
    }
	
	void OnClickContinue() {
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Scene.ClosePopup("ContinuePopup");			
        Scene.ChangeTo("PlayScene", "GenerateSavePuzzle");
	}
	
	void OnClickStartNew() {			
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		// Play time is reset and saved before starting over; for the daily pack (the second-to-last
		// package) the progress image is also set from today's day of month.
		DataContainer<Root>.Data.currentLevel.record.playTime = 0;
		DataContainer<Root>.Data.currentLevel.SaveContext();
		
		// Indexing Length - 2 needs at least two packages; with fewer, the index is out of range
		// and this throws.
		if( DataContainer<Root>.Data.currentPackage.num == DataContainer<Root>.Data.packages[DataContainer<Root>.Data.packages.Length - 2].num )
		{
			DataContainer<Root>.Data.currentLevel.record.progressImageNum = System.DateTime.Now.Day;
			// This is a second save so the image number is stored too; the earlier save already
			// holds the zeroed play time.
			DataContainer<Root>.Data.currentLevel.SaveContext();
		}
		Scene.ClosePopup("ContinuePopup");
        Scene.ChangeTo("PlayScene", "GeneratePuzzle");
	}
}
