/*
 * Explains rotation. Opening the popup sets isFinishRotateInfo in the options and saves it
 * immediately. OK and OnEscape both close the popup and then send PossibleMove to PlaySceneHandler
 * without checking the current scene, unlike the exit popup.
 */
using UnityEngine;
using PriveLio;

public class RotateInfoPopupHandler : MonoBehaviour, IHandlerBase, IPopupWnd {
    [SerializeField]
    private Camera cam;
    [SerializeField]
    private GameObject curtain;
	
	#region IHandlerBase implementation
	public void DoDataExchange () { }
	#endregion

	#region IPopupWnd implementation

	public void OnEnterPopup (object param) {
		DataContainer<Data.Root>.Data.options.record.isFinishRotateInfo = true;
		DataContainer<Data.Root>.Data.options.SaveContext();
	}

	public void OnLeavePopup () {}
	#endregion
	
    void OnEscape() {
        Scene.ClosePopup("RotateInfoPopup");
		Scene.SendMessage< PlaySceneHandler >( "PossibleMove", null);
    }
	
	void OnClickOK() {	
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Scene.ClosePopup("RotateInfoPopup");					
		Scene.SendMessage< PlaySceneHandler >( "PossibleMove", null);
	}
}
