/*
 * Drives a tile that is one of four kinds: a package, the in-progress entry, the store or the
 * camera. Each SetData method records the kind in type, sets the preview, badge, progress gauge
 * and name, and ends with DoDataExchange for the shelf. OnClickSelf uses type to pick which
 * message the scene root receives, and for a paid package it marks the package played on the first
 * tap.
 */
using UnityEngine;
using System;

public class PackageHandler : MonoBehaviour , IHandlerBase, IWidget {
	enum WidgetType {
		Package,
		InProgress,
		Store,
		Camera,
	}
	
	public TextMesh packageName;
	public Preview preview;
	public tk2dSprite frame;
	public GameObject shelf;
	public Loading loading;
	public GameObject wifi;	
	public GameObject perfect;
	public GameObject starRate;
	public GameObject newGO;
	public tk2dClippedSprite gage;
	public GameObject lockObj;
	
	public Data.Package data;
	private int index = 0;
	private WidgetType type;

	public void SetDataPackage( Data.Package _data, int _index) {
		type = WidgetType.Package;
		
		data = _data;
		index = _index;
		
		wifi.SetActive( false);
		// Internal packs load their first preview straight from resources. Others show widgetBG
		// and a loading indicator until the bundle callback in SetTexture fires.
		if( DataContainer<Data.Root>.Data.IsInternalImagePack( _data)) {
			loading.Hide();
			preview.SetTextureByResource( _data.name + "/0_preview");
		} else {
			loading.Show();
			preview.SetTextureByResource( "widgetBG");
			SetTexture();
		}


		// Badge choice: no iap means free. A paid package reads new until its first tap sets
		// isPlayed, then purchased, drawn at a different offset.
		if( data.iap != null) {
			if( !data.record.isPlayed) {
		    	newGO.GetComponent<tk2dSprite>().SetSprite ("new");
		        newGO.transform.localPosition = new Vector3( 2.15f, -1.7f, -5.0f);
		    } else {
		    	newGO.GetComponent<tk2dSprite>().SetSprite ("purchased");
		        newGO.transform.localPosition = new Vector3( 1.6f, -1.15f, -5.0f);
		    }
		} else {
			newGO.GetComponent<tk2dSprite>().SetSprite ("free");
			newGO.transform.localPosition = new Vector3( 2.15f, -1.7f, -5.0f);
		}
		if( data.record.isLock) {
			lockObj.SetActive( true);
		} else {
			lockObj.SetActive( false);
		}
		
		// check rate
		
		
		if( data.starRate > 0 && data.starRate < 100 && data.num != 57) { // 57 is Easter Page Pack
			starRate.SetActive( true);
			perfect.SetActive( false);
			gage.clipTopRight = new Vector2( Mathf.Ceil( data.starRate) / 100f, 1f);
		} else if( data.starRate == 100 && data.num != 57) {
			starRate.SetActive( false);
			perfect.SetActive( true);
		} else {
			starRate.SetActive( false);
			perfect.SetActive( false);
		}
		
		// set packageName
		packageName.text = data.display;
		if( data.display.Length > 15) {
			packageName.fontSize = 23;
		}
		
		DoDataExchange();
	}
	
	public void SetDataInProgress() {
		type = WidgetType.InProgress;
		
		newGO.SetActive( false);
		lockObj.SetActive( false);
		
		// Index 0 makes DoDataExchange show the shelf.
		index = 0;		
		loading.Hide();
		preview.previewType = PreviewType.Preview;
		preview.SetTextureByResource( "InProgress");
		
		packageName.text = "In Progress";
		wifi.SetActive( false);
		
		// check rate
		starRate.SetActive( false);
		perfect.SetActive( false);
		
		DoDataExchange();	
	}
	
	public void SetDataETC( string kind, int _index) {
		lockObj.SetActive( false);
		
		// Store and camera tiles use a fixed preview scale and position.
		preview.transform.localScale = new Vector3( 3.75f, 3.015625f, 1f);
		preview.transform.localPosition = new Vector3( 0f, -0.1f, -1f);
		
		preview.previewType = PreviewType.Preview;
		// A kind other than store or camera leaves type and the preview texture unchanged.
		if( kind == "store") {
			type = WidgetType.Store;
			preview.SetTextureByResource( "Shop");
		} else if( kind == "camera") {
			type = WidgetType.Camera;
			preview.SetTextureByResource( "Camera");
		}
		newGO.SetActive( false);
		
		index = _index;
		loading.Hide();
		packageName.text = string.Empty;
		wifi.SetActive( false);
		
		// check rate
		starRate.SetActive( false);
		perfect.SetActive( false);
		
		DoDataExchange();
	}
	
	public void DoDataExchange() {
		// The shelf appears for indexes 0, 3, 6 and so on; negative indexes match no case.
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

	private void SetTexture() {
		string pName, bName;
		
		// The second-to-last entry in packages gets a daily preview keyed by the day of the month,
		// so day 7 loads name_7_preview and 7_preview. packages must hold at least two entries.
		// Every other package uses its p0 entry.
		if( data.num == DataContainer<Data.Root>.Data.packages[DataContainer<Data.Root>.Data.packages.Length - 2].num) {
			pName = data.name + "_" + DateTime.Now.Day + "_preview";
			bName = DateTime.Now.Day + "_preview";
		} else {
			pName = data.name + "_p0";
			bName = "p0";
		}
		preview.SetTextureByAssetBundle( pName, bName, delegate( bool isDownloadBundle) {			
			loading.Hide();
			if( !isDownloadBundle) {
				wifi.SetActive( true);
			}
		} );
	}
	
	private void OnClickSelf( tk2dUIItem item) { // one tap handler. function name is fixed.
		SingletonMonoBehaviour<SoundManager>.Instance.Play( "store", SingletonMonoBehaviour<Director>.Instance.volumeRate, 1.0f, false);
		GameObject go = Scene.FindSceneRoot( item.transform.parent.gameObject);
		if( type == WidgetType.Package) {
			// isPlayed is saved at once, so the badge reads purchased the next time SetDataPackage
			// runs.
			if( data.iap != null && !data.record.isPlayed) {
				data.record.isPlayed = true;
				data.SaveContext();
			}
			
			go.SendMessage( "OnClickPackage", this);			
		} else if( type == WidgetType.InProgress) {
			go.SendMessage( "OnClickInProgress");
		} else if( type == WidgetType.Store) {
			go.SendMessage( "OnClickStore");
		} else if( type == WidgetType.Camera) {
			go.SendMessage( "OnClickCamera");
		}
	}	
}
