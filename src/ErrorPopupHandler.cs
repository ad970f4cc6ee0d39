/*
 * Shows one of two error messages, chosen by the parameter's string form: "camera" gives the photo
 * prompt, and anything else gives the offline-download notice. OK closes the popup and, only when
 * the current scene is PlayScene, moves to PackageScene.
 */
using UnityEngine;
using Data;
using PriveLio;

public class ErrorPopupHandler : MonoBehaviour, IHandlerBase, IPopupWnd {
    [SerializeField]
    private Camera cam;
    [SerializeField]
    private GameObject curtain;

	public tk2dTextMesh info;
	
	#region IHandlerBase implementation
	public void DoDataExchange () { }
	#endregion

	#region IPopupWnd implementation

	public void OnEnterPopup (object param) {
		// A null parameter throws here, because ToString is called on it directly.
		if(param.ToString().Equals("camera"))
			info.text = "Choose a photo first.";
		else
			info.text = "This puzzle must be downloaded once\nbefore you can play it offline.\n\nGo online and retry to download it.";
	}

	public void OnLeavePopup () { }

	#endregion
	
    void OnEscape() {
        Scene.ClosePopup("ErrorPopup");
    }
	
	void OnClickOK() {
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Scene.ClosePopup("ErrorPopup");			
		
		if (Scene.CurrentSceneName() == "PlayScene") {
			Scene.ChangeTo("PackageScene", null);
		}
	}
}
