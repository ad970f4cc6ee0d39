/*
 * A popup with only an OK button: OK plays the button sound and closes "RestorePopup", and
 * OnEscape closes it silently. Its lifecycle hooks are empty.
 */
using UnityEngine;
using Data;
using PriveLio;

public class RestorePopupHandler : MonoBehaviour, IHandlerBase, IPopupWnd {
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
        Scene.ClosePopup("RestorePopup");
    }
	
	void OnClickOK() {			
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Scene.ClosePopup("RestorePopup");					
	}
}
