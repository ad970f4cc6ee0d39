/*
 * Asks whether to quit the app. Yes plays the button sound and quits through NativeInterface. No
 * and OnEscape both close the popup and, in PlayScene only, send PossibleMove to PlaySceneHandler.
 * No sends the message before closing, and OnEscape sends it after.
 */
using UnityEngine;
using Data;
using PriveLio;

public class ExitPopupHandler : MonoBehaviour, IHandlerBase, IPopupWnd {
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
        Scene.ClosePopup("ExitPopup");
		if (Scene.CurrentSceneName() == "PlayScene") {
			Scene.SendMessage< PlaySceneHandler >( "PossibleMove", null);
		}
    }
	
	void OnClickYes() {
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		NativeInterface.ApplicationQuit();
	}
	
	void OnClickNo() {
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		if (Scene.CurrentSceneName() == "PlayScene") {
			Scene.SendMessage< PlaySceneHandler >( "PossibleMove", null);
		}
		Scene.ClosePopup("ExitPopup");		
	}
}
