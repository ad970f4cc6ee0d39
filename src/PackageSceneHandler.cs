/*
 * Lays out the package screen as a grid of PackageHandler widgets, three per row. On scene entry
 * the title slides in and CreatePackageList rebuilds the grid from scratch. The grid holds an
 * optional in-progress widget, then every package from DataContainer<Data.Root>.Data.packages
 * except the last, then store and camera widgets. A running index gives each widget its slot, and
 * GetXPos with the row formula turns that index into a position; SetScroll then sizes the scroll
 * area to the widget count. Click handlers record the chosen package in the shared data root and
 * change scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Data;
using Zalvinor.Cereal;
using PriveLio;

public class PackageSceneHandler : MonoBehaviour, IHandlerBase, IGameScene
{
    [SerializeField]
    Camera cam;

    [SerializeField]
    GameObject curtain;

    public GameObject contents;
    /// <summary>
    /// Widgets built by the last CreatePackageList; kept so the next rebuild can destroy them and
    /// SetScroll can count them.
    /// </summary>
    List<PackageHandler> packageWidgets = new List<PackageHandler>();

    public tk2dUIScrollableArea scrollableArea;

    public GameObject title;

    #region IHandler

    public void DoDataExchange()
    {

    }

    #endregion

    #region IGameScene

    public void OnEnterScene(object param)
    {
        // Puts the title at x 0 before sliding it to x -9.8, so the slide replays on every entry.
        title.transform.localPosition = new Vector3(0f, 0f, -1);
        title.SlideLocal(new Vector3(- 9.8f, 0f, -1), 0.35f,Holoville.HOTween.EaseType.EaseOutQuad,1.7f);
        Scene.SendMessage<LeftSideMenuOverlayHandler>("OnChangeScene", null);
        CreatePackageList();
    }
    public void OnLeaveScene()
    {

    }

    void OnEscape()
    {
        Scene.Back();
    }
    #endregion

    #region Misc

    void CreatePackageList()
    {
        // Destroys the previous widgets first, so re-entering the scene does not stack a second
        // grid.
        foreach (PackageHandler widget in packageWidgets)
        {
            Destroy(widget.gameObject);
        }
        packageWidgets.Clear();
        Dictionary<int, string> boughtPackageKeyValues = new Dictionary<int, string>();

        foreach (Data.Package p in DataContainer<Data.Root>.Data.packages)
        {
            if (p.iap != null)
            {
                // Collects only bought IAP packages, keyed by num; Dictionary.Add throws if two
                // packages share a num.
                if (Wallet.GetItemCount(p.iap) > 0)
                    boughtPackageKeyValues.Add(p.num, p.record.boughtDate);
            }
        }
        var values = new System.Collections.Generic.List<KeyValuePair<int, string>>(boughtPackageKeyValues);
        values.Sort(delegate (KeyValuePair<int, string> firstPair,
                                 KeyValuePair<int, string> nextPair)
        {
            // Sorts ascending by boughtDate compared as strings, so the greatest date string ends
            // up last.
            return firstPair.Value.CompareTo(nextPair.Value);
        }
        );

        int index = 0;

        // When saveDataKeys is not empty, an in-progress widget takes slot 0 and every later slot
        // shifts by one.
        if (DataContainer<Data.Root>.Data.options.record.saveDataKeys != string.Empty)
        {
            PackageHandler widget = Widget.Create<PackageHandler>();
            widget.transform.parent = contents.transform;
            // Slot to position: x comes from GetXPos(index % 3), and y = -6.8 - row * 8.6 with row
            // = index / 3. For example, index 4 gives x 0 and y -15.4.
            widget.transform.localPosition = new Vector3(GetXPos(index % 3), -6.8f - ((index / 3) * 8.6f), -1f);
            widget.SetDataInProgress();
            packageWidgets.Add(widget);
            index++;
        }

        int boughtCount = 0;
        int lastBoughtIndex = values.Count - 1;
        foreach (Data.Package p in DataContainer<Data.Root>.Data.packages)
        {
            // The last package is kept out of the grid and is reached through the camera widget
            // instead.
            if (p.num == (DataContainer<Data.Root>.Data.packages.Length - 1))
                continue;
            if (p.iap == null)
            {
                PackageHandler widget = Widget.Create<PackageHandler>();
                widget.transform.parent = contents.transform;
                widget.transform.localPosition = new Vector3(GetXPos(index % 3), -6.8f - ((index / 3) * 8.6f), -1f);
                widget.SetDataPackage(p, index);
                packageWidgets.Add(widget);
                index++;
            }
            else if (p.iap != null)
            {
                // Bought slots appear where the bought packages sit in array order. They are
                // filled from the date-sorted list, starting at its last entry and moving
                // backwards.
                if (Wallet.GetItemCount(p.iap) > 0)
                {
                    PackageHandler widget = Widget.Create<PackageHandler>();
                    widget.transform.parent = contents.transform;
                    widget.transform.localPosition = new Vector3(GetXPos(index % 3), -6.8f - ((index / 3) * 8.6f), -1f);
                    // Uses a num as an array index, so this relies on each package's num matching
                    // its position in packages.
                    widget.SetDataPackage(DataContainer<Data.Root>.Data.packages[values[lastBoughtIndex - boughtCount].Key], index);
                    packageWidgets.Add(widget);
                    index++;
                    boughtCount++;
                }
            }
        }

        // Store and camera always take the two slots after the packages.
        CreateStore(index);
        index++;
        CreateCamera(index);
        index++;

        SetScroll();
    }

    void CreateStore(int index)
    {
        PackageHandler widget = Widget.Create<PackageHandler>();
        widget.transform.parent = contents.transform;
        widget.transform.localPosition = new Vector3(GetXPos(index % 3), -6.8f - ((index / 3) * 8.6f), -1f);
        widget.SetDataETC("store", index);
        packageWidgets.Add(widget);
    }

    void CreateCamera(int index)
    {
        PackageHandler widget = Widget.Create<PackageHandler>();
        widget.transform.parent = contents.transform;
        widget.transform.localPosition = new Vector3(GetXPos(index % 3), -6.8f - ((index / 3) * 8.6f), -1f);
        widget.SetDataETC("camera", index);
        packageWidgets.Add(widget);
    }

    void SetScroll()
    {
        tk2dCamera tk2dcam = Scene.SceneCamera.GetComponent<tk2dCamera>();
        // Visible height is twice the absolute ScreenExtents.y of the scene's tk2dCamera, or 20
        // when none is found, less 3.
        float screenHeight = (tk2dcam != null) ? Mathf.Abs(tk2dcam.ScreenExtents.y) * 2 : 20;
        screenHeight -= 3;

        Vector3 vScroll = scrollableArea.GetComponent<BoxCollider>().size;
        scrollableArea.GetComponent<BoxCollider>().size = new Vector3(vScroll.x, screenHeight, vScroll.z);

        // Rows are (count - 1) / 3 + 1, each 8.6 high, plus 3.4. Seven widgets give 3 rows and a
        // length of 29.2, and the length never goes below 20.
        float len = ((8.6f) * ((packageWidgets.Count - 1) / 3 + 1)) + 3.4f;

        scrollableArea.ContentLength = Mathf.Max(len, 20);
    }

    float GetXPos(int x)
    {
        float retVal = 0;
        // Any column other than 0 to 2 yields 0; callers only pass index % 3.
        switch (x)
        {
            case 0:
                retVal = -8.3f;
                break;
            case 1:
                retVal = 0;
                break;
            case 2:
                retVal = 8.3f;
                break;
        }
        return retVal;
    }
    #endregion

    #region OnClick
    void OnClickPackage(PackageHandler package)
    {
        DataContainer<Data.Root>.Data.currentPackage = package.data;
        // The second to last package skips level choice: its first level becomes current and
        // ChoosePlayScene opens directly.
        if (package.data.num == DataContainer<Data.Root>.Data.packages[DataContainer<Data.Root>.Data.packages.Length - 2].num)
        {
            DataContainer<Data.Root>.Data.currentLevel = package.data.levelinfos[0];
            Scene.ChangeTo("ChoosePlayScene");
        }
        else
            Scene.ChangeTo("LevelScene", "PackageScene");
    }

    void OnClickInProgress()
    {
        Scene.ChangeTo("InProgressScene");
    }

    void OnClickStore()
    {
        Scene.ChangeTo("StoreScene");
    }

    void OnClickCamera()
    {
        // The camera widget opens the last package, the one left out of the grid, at its first
        // level.
        DataContainer<Data.Root>.Data.currentPackage = DataContainer<Data.Root>.Data.packages[DataContainer<Data.Root>.Data.packages.Length - 1];
        DataContainer<Data.Root>.Data.currentLevel = DataContainer<Data.Root>.Data.currentPackage.levelinfos[0];
        Scene.ChangeTo("ChoosePlayScene");
    }
    #endregion
}
