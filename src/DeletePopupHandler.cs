/*
 * Confirms deleting one saved game or all of them. OnEnterPopup stores the parameter as an index
 * and picks the prompt: zero or more means one save, and a negative value means all. Yes closes
 * the popup and passes the same index to InProgressSceneHandler's DeleteIndex; No and OnEscape
 * only close it.
 */
using UnityEngine;
using PriveLio;

public class DeletePopupHandler : MonoBehaviour, IHandlerBase, IPopupWnd {
    [SerializeField]
    private Camera cam;
    [SerializeField]
    private GameObject curtain;
	
	#region IHandlerBase implementation
	public void DoDataExchange () { }
	
	#endregion

	#region IPopupWnd implementation

	public tk2dTextMesh info;
	private int index;

	public void OnEnterPopup (object param) {
		// The parameter must be a boxed int; null or any other type throws on unboxing.
		index = (int)param;
		if(index >= 0)
			info.text = "Delete saved game?";
		else
			info.text = "Delete all saved games?";
	}

	public void OnLeavePopup () {}
	
	#endregion
	
    void OnEscape() {
        Scene.ClosePopup("DeletePopup");
    }
	
	void OnClickYes() {	
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Scene.ClosePopup("DeletePopup");			
		Scene.SendMessage< InProgressSceneHandler >( "DeleteIndex", index);
	}
    
	void OnClickNo() {
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Scene.ClosePopup("DeletePopup");			
	}
}
