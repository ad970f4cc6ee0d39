/*
 * Lists saved puzzles in progress as a three-column grid of widgets, one per key from
 * SaveInstantData, and lets the player resume or delete them. inProgressWidgets holds the widgets
 * in display order. The indices sent to the delete popup refer to this list, so after a removal
 * the remaining widgets are moved and renumbered. Resuming restores the current package and level
 * from the save data and marks the options as coming from this screen before loading the saved
 * puzzle.
 */
using System.Collections.Generic;
using PriveLio;
using UnityEngine;
using Data;
using System;

public class InProgressSceneHandler : MonoBehaviour, IHandlerBase, IGameScene
{
    [SerializeField]
    Camera cam;

    [SerializeField]
    GameObject curtain;

    public GameObject contents;

    public GameObject editBtn;

    public GameObject deleteUI;

    public tk2dUIScrollableArea scrollableArea;

    /// <summary>
    /// List position equals the widget's index, which the delete popup uses.
    /// </summary>
    List<InProgressWidgetHandler> inProgressWidgets = new List<InProgressWidgetHandler>();
    
    #region IHandlerBase implementation
    public void DoDataExchange ()
    {
    }
    #endregion

    #region IGameScene implementation
    public void OnEnterScene (object param)
    {
        Scene.SendMessage<LeftSideMenuOverlayHandler>("OnChangeScene");
		editBtn.SetActive(true);
		deleteUI.SetActive(false);
        CreateLevelList();
        SetScroll();
    }

    public void OnLeaveScene ()
    {
    }
    #endregion

    #region Local functions
    void OnEscape()
    {
        Scene.Back();
    }

    private void CreateLevelList()
    {
        // Old widgets are destroyed first, so entering the scene again does not stack duplicates.
        foreach(InProgressWidgetHandler widget in inProgressWidgets)
        {
            UnityEngine.Object.Destroy(widget.gameObject);
        }
        inProgressWidgets.Clear();

        int i = 0;
        string[] keys = SaveInstantData.GetSaveDataKeys();
        foreach(string key in keys)
        {
            InProgressWidgetHandler widget = Widget.Create<InProgressWidgetHandler>();
            widget.transform.parent = this.contents.transform;
            // Row-major layout: column i%3, row i/3, rows 8.6 apart starting at -6.8. For example,
            // i=4 sits at x 0, y -15.4.
            widget.transform.localPosition = new Vector3(GetXPos(i%3), -6.8f - (i/3) * 8.6f, -1.0f);

            widget.SetData(key, i);

            inProgressWidgets.Add(widget);
            i++;
        }
    }

    private void SetPosition()
    {
        int i = 0;

        foreach(InProgressWidgetHandler widget in inProgressWidgets)
        {
            widget.transform.localPosition = new Vector3(GetXPos(i%3), -6.8f - (i/3) * 8.6f, -1.0f);
            widget.SetIndex(i);
            i++;
        }
    }

    private void SetScroll()
    {
        tk2dCamera tkCam = Scene.SceneCamera.GetComponent<tk2dCamera>();
        // Visible height is the full vertical extent of the tk2d camera, or 20 if there is none,
        // minus 3.
        float test = tkCam != null ? Mathf.Abs(tkCam.ScreenExtents.y) * 2 : 20;
        test -= 3.0f;

        Vector3 size = scrollableArea.GetComponent<BoxCollider>().size;
        scrollableArea.GetComponent<BoxCollider>().size = new Vector3(size.x, test, size.z);

        // Rows are count/3 rounded up. For example, 4 widgets give 2 rows, so 8.6*2+3.4 = 20.6;
        // the length is never below 20.
        float scrollTest = 8.6f * ((inProgressWidgets.Count - 1) / 3 + 1) + 3.4f;

        scrollableArea.ContentLength = Mathf.Max(scrollTest, 20f);
    }

    /// <summary>
    /// Maps column 0..2 to an x position; any other value gives 0.
    /// </summary>
    private float GetXPos(int x)
    {
        float xPos = 0;
        switch(x)
        {
        case 0:
            xPos = -8.3f;
            break;
        case 1:
            xPos = 0f;
            break;
        case 2:
            xPos = 8.3f;
            break;
        }
        return xPos;
    }
    #endregion

    #region OnClick
    /// <summary>
    /// Receives the value that OnClickDeleteLevel or OnClickDeleteAll sends to the delete popup. A
    /// negative value deletes every save.
    /// </summary>
    void DeleteIndex(int index)
    {
        if(index >= 0)
        {
            // Clears the playing-puzzle key when it points at the save being deleted.
            if(PlayerPrefs.GetString("PlayingPuzzleKey", string.Empty).Equals(inProgressWidgets[index].key))
            {
                PlayerPrefs.SetString("PlayingPuzzleKey", string.Empty);
            }
            SaveInstantData.DeleteSaveData(inProgressWidgets[index].key);
            InProgressWidgetHandler removedWidget = inProgressWidgets[index];
            inProgressWidgets.Remove(removedWidget);
            UnityEngine.Object.Destroy(removedWidget.gameObject);
            if(inProgressWidgets.Count > 0)
            {
                SetPosition();
                SetScroll();
            }
            else
            {
                // With no saves left, the scene returns to the package screen.
                Scene.ChangeTo("PackageScene");
            }
        }
        else
        {
            PlayerPrefs.SetString("PlayingPuzzleKey", string.Empty);
            string[] keys = SaveInstantData.GetSaveDataKeys();
            foreach(string key in keys)
            {
                SaveInstantData.DeleteSaveData(key);
            }

            Scene.ChangeTo("PackageScene");
        }
    }

    #region OnClick
    void OnClickLevel(string key)
    {
        // dataArray[0] is the package index and dataArray[1] the level index; both are parsed with
        // Convert.ToInt32.
        string[] dataArray = SaveInstantData.GetSaveDataInfo(key);

        DataContainer<Root>.Data.currentPackage = DataContainer<Root>.Data.packages[System.Convert.ToInt32(dataArray[0])];
        DataContainer<Root>.Data.currentLevel = DataContainer<Root>.Data.currentPackage.levelinfos[System.Convert.ToInt32(dataArray[1])];

        DataContainer<Root>.Data.options.record.isFromInProgress = true;
        DataContainer<Root>.Data.options.SaveContext();

        Scene.ChangeTo("PlayScene", "GenerateSavePuzzle");
    }

    void OnClickDeleteLevel(InProgressWidgetHandler widget)
    {
        Scene.ShowPopup("DeletePopup", inProgressWidgets.IndexOf(widget));
    }

    void OnClickEdit()
    {
        editBtn.SetActive(false);
        deleteUI.SetActive(true);
        foreach(InProgressWidgetHandler widget in inProgressWidgets)
        {
			widget.SetActiveDeleteBtn(true);
        }
    }

    void OnClickDeleteAll()
    {
        Scene.ShowPopup("DeletePopup", -1);
    }

    void OnClickDone()
    {
		editBtn.SetActive(true);
		deleteUI.SetActive(false);
        foreach(InProgressWidgetHandler widget in inProgressWidgets)
        {
            widget.SetActiveDeleteBtn(false);
        }
    }
    #endregion
    #endregion
}
