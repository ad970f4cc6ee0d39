/*
 * A popup with a single OK button: OK plays the button sound and closes the "CommingSoonPopup"
 * popup, while OnEscape closes it without sound. The entry, leave and data-exchange hooks do
 * nothing.
 */
using UnityEngine;
using Data;
using PriveLio;

public class CommingSoonPopupHandler : MonoBehaviour, IHandlerBase, IPopupWnd {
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
        Scene.ClosePopup("CommingSoonPopup");
    }
	
	void OnClickOK() {	
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Scene.ClosePopup("CommingSoonPopup");			
	}
}
