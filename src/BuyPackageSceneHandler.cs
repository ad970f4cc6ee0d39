/*
 * Shows the purchase screen for one package. On entering, it reads the package chosen for purchase
 * from the shared data container. It lays out preview tiles in a three-column grid inside a
 * scrollable area and fills the title and both price labels from the store's item list. When the
 * package number is zero, the description is shown, the grid starts lower, and "AdFree" and
 * "Camera" tiles come before the level tiles. Buying blocks the screen until the store callback
 * runs; on success the package record is unlocked, stamped and saved.
 */
using UnityEngine;
using System.Collections.Generic;

using PriveLio;

public class BuyPackageSceneHandler : MonoBehaviour, IHandlerBase, IGameScene
{
    [SerializeField]
    Camera cam;
    [SerializeField]
    GameObject curtain;
    public tk2dTextMesh titleText;
    public TextMesh priceUp;
    public TextMesh priceDown;
    public GameObject contents;
    public GameObject itemPrice;
    public tk2dUIScrollableArea scrollableArea;
    public GameObject description;

    List<MorePackagePreviewHandler> levelWidgets = new List<MorePackagePreviewHandler>();

    /// <summary>
    /// Holds the previous scene name passed in as the parameter. A null parameter keeps the value
    /// from an earlier visit. SetScroll resets the content position only when this equals
    /// "StoreScene".
    /// </summary>
    private string lastScene;

    ///////////////////////////////////////////////////////////////////////////

    #region IHandlerBase
    public void DoDataExchange() { }
    #endregion

    #region IGameHandler
    public void OnEnterScene(object param)
    {
        if (param != null)
        {
            lastScene = param.ToString();
        }
        Scene.SendMessage<LeftSideMenuOverlayHandler>("OnChangeScene", null);

        // With package number zero the description is shown and the grid starts 6 units lower
        // (-12.8 instead of -6.8). SetScroll checks for a value below -10 to add that space to the
        // content length.
        if (DataContainer<Data.Root>.Data.willBuyPackage.num == 0)
        {
            description.SetActive(true);
            standardTop = -12.8f;
        }
        else
        {
            description.SetActive(false);
            standardTop = -6.8f;
        }
        // standardTop must be set above before this call, because it positions every tile and
        // sizes the scroll length.
        CreateLevelList();
        titleText.text = DataContainer<Data.Root>.Data.willBuyPackage.display;
        // GetItemPrice returns an empty string when the id is not in the shop list, so the label
        // then reads only "Buy for".
        priceUp.text = "Buy for\n" + GetItemPrice(DataContainer<Data.Root>.Data.willBuyPackage.iap);
        priceDown.text = "Buy for\n" + GetItemPrice(DataContainer<Data.Root>.Data.willBuyPackage.iap);
    }
    public void OnLeaveScene() { }
    private void OnEscape()
    {
        Scene.Back();
    }
    #endregion

    void CreateLevelList()
    {
        // Tiles from an earlier entry are destroyed first so that re-entering the scene does not
        // stack duplicates.
        foreach (MorePackagePreviewHandler widget in levelWidgets)
        {
            Destroy(widget.gameObject);
        }
        levelWidgets.Clear();
        int count = 0;
        bool isAdFreeExist = false;
        if (DataContainer<Data.Root>.Data.willBuyPackage.num == 0)
        {
            isAdFreeExist = true;
            MorePackagePreviewHandler item = Widget.Create<MorePackagePreviewHandler>();
            item.transform.parent = contents.transform;
            // Column is count % 3, mapped by GetXPos to x -8.3, 0 or 8.3, and each row steps down
            // 8.6. For example, count 4 gives column 1 (x 0) and row 1, so y = standardTop - 8.6.
            item.transform.localPosition = new Vector3(GetXPos(count % 3), standardTop - (count / 3) * 8.6f, -1.0f);
            item.SetDataETC("AdFree", count);
            levelWidgets.Add(item);
            count++;
            item = Widget.Create<MorePackagePreviewHandler>();

            item.transform.parent = contents.transform;
            item.transform.localPosition = new Vector3(GetXPos(count % 3), standardTop - (count / 3) * 8.6f, -1.0f);
            item.SetDataETC("Camera", count);
            levelWidgets.Add(item);
            count++;
        }
        foreach (var info in DataContainer<Data.Root>.Data.willBuyPackage.levelinfos)
        {
            MorePackagePreviewHandler item = Widget.Create<MorePackagePreviewHandler>();
            item.transform.parent = contents.transform;
            item.transform.localPosition = new Vector3(GetXPos(count % 3), standardTop - (count / 3) * 8.6f, -1.0f);
            // count carries on from the extra tiles, so when they exist the level tiles start at
            // index 2; isAdFreeExist tells each tile about them.
            item.SetData(info, count, isAdFreeExist);
            levelWidgets.Add(item);
            count++;
        }
        SetScroll();
    }

    float standardTop = -6.8f;
    void SetScroll()
    {
        tk2dCamera tk2dCam = Scene.SceneCamera.GetComponent<tk2dCamera>();
        // The visible height is twice the camera's vertical screen extent, or 20 without a
        // tk2dCamera. 3 units are taken off before it becomes the collider height.
        float size = (tk2dCam != null) ? Mathf.Abs(tk2dCam.ScreenExtents.y) * 2.0f : 20.0f;
        size -= 3.0f;
        Vector3 colsize = scrollableArea.GetComponent<BoxCollider>().size;
        scrollableArea.GetComponent<BoxCollider>().size = new Vector3(colsize.x, size, colsize.z);

        // (Count - 1) / 3 + 1 is the row count. For example, 7 tiles give 6 / 3 + 1 = 3 rows, so
        // 8.6 * 3 + 3.4 = 29.2. With no tiles, C# integer division gives -1 / 3 = 0, so one row is
        // still counted.
        float length = 8.6f * ((levelWidgets.Count - 1) / 3 + 1) + 3.4f;

        if (standardTop < -10.0f)
        {
            length += 6f;
        }
        scrollableArea.ContentLength = Mathf.Max(length, 20.0f);

        // Arriving from the store scene scrolls the content back to its start; otherwise it keeps
        // its position.
        if (lastScene == "StoreScene")
        {
            contents.transform.localPosition = Vector3.zero;
        }
    }

    private string GetItemPrice(string itemName)
    {
        // Linear scan over all shop items: if several share the id, the last match wins, and no
        // match leaves the empty string.
        int shopItemCount = Context.UncleBill.shopItems.Length;
        string itemPrice = string.Empty;
        // 샵에 아이템 가져오기
        for (int i = 0; i < shopItemCount; i++)
        {
            string ID = Context.UncleBill.shopItems[i].id;
            if (ID.Equals(itemName))
            {
                itemPrice = Context.UncleBill.shopItems[i].price;
            }
        }
        return itemPrice;
    }

    /// <summary>
    /// Any other column gives 0, but callers pass count % 3 with a non-negative count, so only 0 to
    /// 2 arrive.
    /// </summary>
    private float GetXPos(int x)
    {
        float pos = 0f;
        switch (x)
        {
            case 0:
                pos = -8.3f;
                break;
            case 1:
                pos = 0f;
                break;
            case 2:
                pos = 8.3f;
                break;
        }
        return pos;
    }

    ///////////////////////////////////////////////////////////////////////////

    private void OnBuy()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate, 1f, false);
        ShopItem item = Context.UncleBill.GetShopItemByID(DataContainer<Data.Root>.Data.willBuyPackage.iap);
        Debug.Log("buy iap : " + DataContainer<Data.Root>.Data.willBuyPackage.iap);
        // The loading block is lifted in the callback whether or not the purchase succeeded.
        Scene.BlockWithMsg("Loading", Scene.SceneCamera);

        StoreService.ProcessBuyItem(item, (success) =>
        {
            Scene.UnBlock(Scene.SceneCamera);
            if (success)
            {
                // Only on success is the record stamped with the local time and unlocked, then
                // saved before the popup; a failure changes nothing.
                DataContainer<Data.Root>.Data.willBuyPackage.record.boughtDate = System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                DataContainer<Data.Root>.Data.willBuyPackage.record.isLock = false;
                DataContainer<Data.Root>.Data.willBuyPackage.SaveContext();
                Scene.ShowPopup("FinishPurchasePopup");
            }
        });
    }

    private void OnDownBuy()
    {
        // Pressing the buy button drops the price label by 0.1 and releasing puts it back.
        itemPrice.transform.SetLocalPositionY(-0.1f);
    }
    private void OnUpBuy()
    {
        itemPrice.transform.SetLocalPositionY(0f);
    }
}
