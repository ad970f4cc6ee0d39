/*
 * Asks the user to rate the app. Opening the popup writes the current local time to the options
 * record as the latest rate-popup date and saves it at once. Rate opens the store, sets isRating
 * in the options and saves, then closes the popup. Later and OnEscape only close it.
 */
using UnityEngine;
using PriveLio;
using System;

public class RatePopupHandler : MonoBehaviour, IHandlerBase, IPopupWnd {
    [SerializeField]
    private Camera cam;
    [SerializeField]
    private GameObject curtain;
	
	#region IHandlerBase implementation
	public void DoDataExchange () { }
	#endregion

	#region IPopupWnd implementation

	public void OnEnterPopup (object param) {
		// The fixed-width format with a 24-hour clock means these strings sort in time order when
		// compared as text.
		DataContainer<Data.Root>.Data.options.record.latestRatePopupShowDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
		DataContainer<Data.Root>.Data.options.SaveContext();
	}

	public void OnLeavePopup () {}
	#endregion
	
    void OnEscape() {
        Scene.ClosePopup("RatePopup");
    }
	
	void OnClickRate() {	
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Store.UncleBill.OpenStore(null, true);
		DataContainer<Data.Root>.Data.options.record.isRating = true;
		DataContainer<Data.Root>.Data.options.SaveContext();
		Scene.ClosePopup("RatePopup");	
	}
	
	void OnClickLater() {			
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		Scene.ClosePopup("RatePopup");			
	}
}
