/*
 * Shows a level preview of the package about to be bought. SetData loads it from an asset bundle
 * named after willBuyPackage, SetDataETC loads a fixed resource instead, and a tap asks the scene
 * root to run OnBuy.
 */
using UnityEngine;

public class MorePackagePreviewHandler : MonoBehaviour, IHandlerBase, IWidget {
	public Preview preview;
	public GameObject shelf;
	public tk2dSprite frame;
	public Loading loading;
	public GameObject wifi;
	
	public Data.LevelInfo data;
	private int index = 0;
	
	public void SetData( Data.LevelInfo _data, int _index, bool isPremiumPackage) {
		index = _index;
		data = _data;		

		loading.Show();
		wifi.SetActive( false);
		preview.SetTextureByResource( "widgetBG");
		
		string pName = DataContainer<Data.Root>.Data.willBuyPackage.name + "_" + data.num + "_preview";
		string bName;
		// Premium packages shift the bundle entry back by two, so index 5 loads 3_preview instead
		// of 5_preview.
		if( isPremiumPackage) {
			bName = index - 2 + "_preview";
		} else {
			bName = index + "_preview";
		}
		preview.SetTextureByAssetBundle( pName, bName, delegate( bool isDownloadBundle) {			
			loading.Hide();		
			if( !isDownloadBundle) {
				wifi.SetActive( true);
			}
		} );
		DoDataExchange();
	}
	
	public void SetDataETC( string resourceName, int _index) {
		index = _index;
		wifi.SetActive( false);
		loading.Hide();
		preview.previewType = PreviewType.Preview;
		preview.SetTextureByResource( resourceName);
		DoDataExchange();
	}
	
	public void DoDataExchange() {
		// The shelf appears only for indexes divisible by three.
		switch( index % 3) {
		case 0:
			shelf.SetActive( true);
			break;
		case 1:
			shelf.SetActive( false);
			break;
		case 2:
			shelf.SetActive( false);
			break;
		}
	}
	
	// Fucn for button event
	private void OnClickSelf( tk2dUIItem item) { // one tap handler. function name is fixed.
		GameObject root = Scene.FindSceneRoot( item.transform.parent.gameObject);
		root.SendMessage( "OnBuy");
	
	}
}
