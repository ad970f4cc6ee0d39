/*
 * Acknowledges a finished purchase. OK and OnEscape both close the popup and change to
 * PackageScene with no parameter; only OK plays the button sound.
 */
using UnityEngine;
using Data;
using PriveLio;

public class FinishPurchasePopupHandler : MonoBehaviour, IHandlerBase, IPopupWnd {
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
        Scene.ClosePopup("FinishPurchasePopup");
		// OnEscape leads to the same scene as OK, so dismissing the popup also leaves the current
		// scene.
		Scene.ChangeTo("PackageScene", null);
    }
	
	void OnClickOK() {	
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Scene.ClosePopup("FinishPurchasePopup");			
		Scene.ChangeTo("PackageScene", null);
	}
}
