/*
 * Fills a store tile for a package. The preview comes from the package's p0 entry in an asset
 * bundle, a corner label and sale text follow storeType, and long names get a smaller font.
 * Tapping sends the package to the scene root, or, when no package was set, starts the adfree
 * purchase and asks for the package list to be rebuilt on success.
 */
using UnityEngine;
using PriveLio;

public class MorePackageWidgetHandler : MonoBehaviour , IHandlerBase, IWidget {
	public TextMesh packageName;
	public Preview preview;
	public GameObject shelf;
	public Loading loading;
	public GameObject wifi;	
	public tk2dSprite label;
	public TextMesh saleText;
	
	public Data.Package data;
	private int index = 0;
	
	public void SetDataPackage( Data.Package _data, int _index) {
		data = _data;
		index = _index;

		loading.Show();
		wifi.SetActive( false);
		preview.SetTextureByResource( "widgetBG");
		
		string pName = data.name + "_p0";
		string bName = "p0";
		preview.SetTextureByAssetBundle( pName, bName, delegate( bool isDownloadBundle) {			
			loading.Hide();
			if( !isDownloadBundle) {
				wifi.SetActive( true);
			}
		} );
		
		// Any storeType other than best, new or sale scales the label to zero to hide it and
		// clears the sale text.
		if( data.storeType == "best") {
			label.scale = Vector3.one;
			label.SetSprite( "best");
			label.gameObject.transform.localPosition = new Vector3( 2.15f, -1.7f, -4f);
			saleText.text = string.Empty;
		} else if( data.storeType == "new") {
			label.scale = Vector3.one;
			label.SetSprite( "new");
			label.gameObject.transform.localPosition = new Vector3( 2.15f, -1.7f, -4f);
			saleText.text = string.Empty;
		} else if( data.storeType == "sale") {
			label.scale = Vector3.one;
			label.SetSprite( "sale");
			label.gameObject.transform.localPosition = new Vector3( 2.0f, -1.5f, -4f);
			saleText.text = "Sale\n50%";
		} else {
			label.scale = Vector3.zero;
			saleText.text = string.Empty;
		}
		
		// set packageName
		packageName.text = data.display;
		// A name of 16 characters or more switches to size 23; 15 or fewer keep the size already
		// set.
		if( data.display.Length > 15) {
			packageName.fontSize = 23;
		}
		
		DoDataExchange();
	}
	
	public void DoDataExchange() {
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
	
	private void OnClickSelf( tk2dUIItem item) { // one tap handler. function name is fixed.
		GameObject parent = Scene.FindSceneRoot( item.transform.parent.gameObject);
		// data stays null only if SetDataPackage was never called, since that method dereferences
		// it.
		if( data != null) {
			parent.SendMessage( "OnClickPackage", data);
		} else {
			ShopItem item2 = Context.UncleBill.GetShopItemByID( "adfree");
			// The scene stays blocked with a Loading message until the store callback runs, which
			// unblocks on success and failure alike.
			Scene.BlockWithMsg( "Loading", Scene.SceneCamera);
			StoreService.ProcessBuyItem( item2, delegate(bool success) {
				Scene.UnBlock( Scene.SceneCamera);
				if( success) {
					parent.SendMessage( "CreatePackageList");
				}
			});
		}
	}	
}
