/*
 * Fills one level tile. SetData stores the level and its position and shows a preview, either from
 * bundled resources or from an asset bundle behind a loading indicator. DoDataExchange then sets
 * the star sprites and the shelf. A tap plays a sound and hands this widget to the scene root
 * through OnClickLevel.
 */
using UnityEngine;

public class LevelWidgetHandler : MonoBehaviour, IHandlerBase, IWidget {
	public tk2dSprite star1;
	public tk2dSprite star2;
	public tk2dSprite star3;
	
	public Preview preview;
	public GameObject shelf;
	public tk2dSprite frame;
	public Loading loading;
	public GameObject wifi;
	
	public BoxCollider boxCollider;
	
	public Data.LevelInfo data;
	private int index = 0;
	
	public void SetData( Data.LevelInfo _data, int _index, bool isLock) {
		index = _index;
		data = _data;		
		// The asset bundle callback below turns this on only when it reports the bundle was not
		// downloaded.
		wifi.SetActive( false);
		
		Data.Package package = DataContainer<Data.Root>.Data.currentPackage;		
		if( DataContainer<Data.Root>.Data.IsInternalImagePack( package)) {
			loading.Hide();
			preview.SetTextureByResource( package.name + "/" + _data.num + "_preview");
		} else {
			loading.Show();
			preview.SetTextureByResource( "widgetBG");
			string pName = DataContainer<Data.Root>.Data.currentPackage.name + "_" + data.num + "_preview";
			string bName = index + "_preview";
			
			preview.SetTextureByAssetBundle( pName, bName, delegate( bool isDownloadBundle) {			
				loading.Hide();		
				if( !isDownloadBundle) {
					wifi.SetActive( true);
				}
			} );
		}
		DoDataExchange();
		
		// A locked tile loses its collider, so taps never reach OnClickSelf, and nothing here
		// turns it back on.
		if( isLock) {
			boxCollider.enabled = false;	
		}
	}
	
	public void DoDataExchange() {
		// Each star uses star01_02 once starCount reaches its number. For example, starCount 2
		// gives star1 and star2 star01_02 and leaves star3 on star01_01.
		if ( data.record.starCount >= 1 ) {
			star1.SetSprite("star01_02");
		} else {
			star1.SetSprite("star01_01");
		}
		if ( data.record.starCount >= 2 ) {
			star2.SetSprite("star01_02");
		} else {
			star2.SetSprite("star01_01");
		}
		if ( data.record.starCount >= 3 ) {
			star3.SetSprite("star01_02");
		} else {
			star3.SetSprite("star01_01");
		}
		
		// Only indexes 0, 3, 6 and so on show the shelf; a negative index matches no case and
		// leaves the shelf as it was.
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
	
	private void OnClickSelf( tk2dUIItem item) {
		SingletonMonoBehaviour<SoundManager>.Instance.Play( "store", SingletonMonoBehaviour<Director>.Instance.volumeRate, 1.0f, false);
		GameObject root = Scene.FindSceneRoot( item.transform.parent.gameObject);
		root.SendMessage( "OnClickLevel", this);
	}
}
