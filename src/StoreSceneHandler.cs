/*
 * Builds the store scene. A pager at the top shows promoted packs the wallet holds none of, and a
 * three-column grid below shows each IAP pack the wallet holds none of. DoDataExchange fills the
 * promoted list, sizes the pager, picks the grid's top edge, then rebuilds the grid, which resizes
 * the scroll area. The pager pulls page content from the same list through OnUpdatePage. While the
 * scene is active, the mouse handlers decide for each press whether the vertical list or the
 * horizontal pager takes the drag. Tapping a pack stores it as willBuyPackage and opens
 * BuyPackageScene.
 */
using UnityEngine;
using System.Collections.Generic;
using Data;
using PriveLio;
using MiniJSON;

public class StoreSceneHandler : MonoBehaviour, IScrollPage, IScrollLevel, IHandlerBase, IGameScene {
	
    [SerializeField]
    private Camera cam;
    [SerializeField]
    private GameObject curtain;
	
	public GameObject contents;
	public tk2dUIScrollableArea scrollableArea;
	public tk2dUIScrollPage pager;
	
	public GameObject title;
	public GameObject soldOut;
	
	public tk2dUIItem scrollableAreaYUiitem;
	public tk2dUIItem scrollableAreaXUiitem;
	
	/// <summary>
	/// True once the current press has been given a scroll axis; later drags of that press are
	/// ignored until the next press clears it.
	/// </summary>
	private bool isSetScroll;
	
	/// <summary>
	/// Local y of the first grid row: -14.5 leaves room for the pager, and -6.8 is used when the
	/// pager is hidden and the title shows.
	/// </summary>
	private float standardTop = -14.5f;
		
	private List< MorePackageWidgetHandler > packageWidgets = new List< MorePackageWidgetHandler >();
	
	/// <summary>
	/// Promoted packs the wallet holds none of, in package order; entry i fills pager page i.
	/// </summary>
	private List<Data.Package> iapPackages = new List< Data.Package >();
	
	public void OnChangedPage(tk2dUIScrollPage scrollPage, GameObject page, int pageIndex) {}
	
	public void OnUpdatePage(tk2dUIScrollPage scrollPage, GameObject page, int pageIndex) 
	{
		RecommendPackHandler handler = page.GetComponent<RecommendPackHandler>();
		// pageIndex has to be below PageCount, which DoDataExchange sets to this list's length.
		handler.SetData(iapPackages[pageIndex]);
	}
	
	public void OnUpdateLevel(tk2dUIScrollPage scrollPage, GameObject level, int pageIndex, int levelIndex, out bool enable) {
		// This scene has no level items, so each level slot is reported as disabled.
		enable = false;
	}
		
	#region IHandlerBase implementation
	public void DoDataExchange() {
		
		int count = 0;
		
		// Cleared first so repeated calls don't add duplicate pages.
		iapPackages.Clear();
		
		foreach( Data.Package pack in DataContainer<Data.Root>.Data.packages)
		{
			// A pack qualifies only if it has an IAP id, has the promote flag set, and the wallet
			// count for that id is zero or less.
			if( pack.iap != null && pack.isPromote )
			{
				if(PriveLio.Wallet.GetItemCount(pack.iap) <= 0 )
				{
					iapPackages.Add(pack);
					count++;
				}
			}
		}
		
		pager.PageCount = count;
		// Goes back to page 0, since the page the pager was on may no longer exist.
		pager.ChangePage(0, false);
		if(count > 0 )
		{
			standardTop = -14.5f;
			title.SetActive(false);
			pager.gameObject.SetActive(true);
		}
		else 
		{
			standardTop = -6.8f;
			title.SetActive(true);
			pager.gameObject.SetActive(false);
		}
		
		// Runs after standardTop is chosen, because widget positions and content length both
		// depend on it.
		CreatePackageList();
	}
	
	#endregion

	#region IGameScene implementation

	/// <summary>
	/// Input handlers are added here and removed in OnLeaveScene; entering twice without leaving
	/// registers them twice.
	/// </summary>
	public void OnEnterScene (object param)
	{
		Scene.SendMessage< LeftSideMenuOverlayHandler >("OnChangeScene", null);
		InputManager.onMouseDown += OnMouseDown;
		InputManager.onMouseDrag += OnMouseDrag;
	}

	public void OnLeaveScene ()
	{
		InputManager.onMouseDown -= OnMouseDown;
		InputManager.onMouseDrag -= OnMouseDrag;
	}
	
	/// <summary>
	/// Starts direction tracking at the press point, then ray-casts up to 100 units. A press that
	/// hits no object named "Recommend" is committed to vertical scrolling at once; a press on one
	/// is left open for OnMouseDrag to choose the axis.
	/// </summary>
	void OnMouseDown(Vector3 mousePosition) {
		Vector3 worldPos = cam.ScreenToWorldPoint(mousePosition);
        Direction.Init(worldPos);
		
		isSetScroll = false;
		Ray ray = cam.camera.ScreenPointToRay(Input.mousePosition);
        RaycastHit[] hits = Physics.RaycastAll(ray, 100);
		
		bool isTouchPackage = false;
		foreach(RaycastHit hit in hits)
		{
			if(hit.collider.gameObject.name.Equals("Recommend"))
			{
				isTouchPackage = true;
				break;
			}
		}
		if(isTouchPackage == false)
		{
			scrollableAreaYUiitem.isMove = true;
			isSetScroll = true;		
		}
	}
	
	/// <summary>
	/// Acts only while the press is uncommitted. The first drag that Direction reports as left or
	/// right enables horizontal scrolling, and up or down enables vertical; either choice locks it.
	/// Any other result leaves the choice open for the next drag.
	/// </summary>
	void OnMouseDrag(Vector3 mousePosition) {
		if(isSetScroll == true)
		{
			return;
		}
		
		Direction.EDirection sign = Direction.CheckDirection(cam.ScreenToWorldPoint(mousePosition));
		if (sign == Direction.EDirection.R || sign == Direction.EDirection.L ) {		
			scrollableAreaXUiitem.isMove = true;
			isSetScroll = true;
		}
		
		if (sign == Direction.EDirection.U || sign == Direction.EDirection.D ) {			
			scrollableAreaYUiitem.isMove = true;
			isSetScroll = true;
		}			
	}
	
	#endregion
	
    void OnEscape() {
        Scene.Back();
    }
	
	/// <summary>
	/// Destroys the previous widgets, then adds one widget per IAP pack the wallet holds none of,
	/// whether promoted or not, three per row with rows 8.6 units apart. For example, the fifth
	/// pack (count 4) goes to column 4%3 = 1 at x 0 and row 4/3 = 1 at y standardTop - 8.6, which
	/// is -23.1 when the pager is shown.
	/// </summary>
	private void CreatePackageList() {	
		foreach (MorePackageWidgetHandler handler in packageWidgets) {
			Destroy(handler.gameObject);
		}
		packageWidgets.Clear();
		
		int count = 0;
		foreach(Data.Package pack in DataContainer<Data.Root>.Data.packages)
		{
			if( pack.iap != null ) 
			{
				if(PriveLio.Wallet.GetItemCount(pack.iap) <= 0 )
				{
					MorePackageWidgetHandler widget = Widget.Create< MorePackageWidgetHandler >();
					widget.transform.parent = contents.transform;
					widget.transform.localPosition = new Vector3(GetXPos(count%3), standardTop - ((int)count/3) * 8.6f, -1);
					// count is passed to the widget as its position in the grid.
					widget.SetDataPackage(pack, count);
					packageWidgets.Add(widget);
					
					count ++;
				}				
			}
		}
		
		// The sold-out marker shows only when no widget was created.
		if(packageWidgets.Count > 0 )
		{
			soldOut.SetActive(false);
		}
		else
		{
			soldOut.SetActive(true);
		}
		SetScroll();
	}
	
	/// <summary>
	/// Sets the collider height to the full screen height from the tk2dCamera extents, or 20 if the
	/// scene camera has no tk2dCamera. Content length is 8.6 per row plus 3.4, plus 7.7 when the
	/// pager is shown, and never less than 20.
	/// </summary>
	private void SetScroll() 
	{
		var cameraComponent = Scene.SceneCamera.GetComponent<tk2dCamera>(); 
        var scrollArea = cameraComponent != null ? Mathf.Abs(cameraComponent.ScreenExtents.y) * 2 : 20;
        var value = scrollableArea.GetComponent<BoxCollider>().size;
        scrollableArea.GetComponent<BoxCollider>().size = new Vector3(value.x, scrollArea, value.z);

        // For example, 7 widgets give (7-1)/3+1 = 3 rows, so 8.6*3+3.4 = 29.2, plus 7.7 = 36.9.
        // With 0 widgets, C# integer division gives (0-1)/3 = 0, so one row yields 12, raised to
        // the minimum of 20.
        var contentLength = 8.6f * ((packageWidgets.Count - 1) / 3 + 1) + 3.4f;
        if(standardTop < -10)
        {
            contentLength += 7.7f;
        }
        scrollableArea.ContentLength = Mathf.Max(contentLength, 20);
		
		// The contents are moved back to the origin after each rebuild.
		contents.transform.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Maps columns 0, 1 and 2 to x values of -8.3, 0 and 8.3; any other value gives 0.
	/// </summary>
	private float GetXPos(int x)
	{
		float result = 0;
		
		switch(x)
		{
			case 0:
				result = -8.3f;
				break;
			case 1:
				result = 0f;
				break;
			case 2:
				result = 8.3f;
				break;
		}
		
		return result;
	}
	
	/// <summary>
	/// Plays the store sound, records the chosen pack as willBuyPackage in the shared data, and
	/// passes "StoreScene" as the parameter of the scene change.
	/// </summary>
	void OnClickPackage(Data.Package package) {
		SingletonMonoBehaviour<SoundManager>.Instance.Play("store", SingletonMonoBehaviour<Director>.Instance.volumeRate);
		DataContainer<Data.Root>.Data.willBuyPackage = package;
		Scene.ChangeTo("BuyPackageScene", "StoreScene");
	}
}
