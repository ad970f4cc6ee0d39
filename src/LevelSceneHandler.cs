/*
 * Shows the levels of the current package as a three-column grid of widgets, with the package
 * title and a star-rate bar when the rate is above zero. Locked packages among the last four get a
 * description text at the top. standardTop then moves the grid down to make room, and SetScroll
 * adds the same space to the content length. Picking a level stores it as the current level and
 * opens the choose-play screen.
 */
using System.Collections.Generic;
using PriveLio;
using UnityEngine;
using Data;

public class LevelSceneHandler : MonoBehaviour, IHandlerBase, IGameScene
{
    [SerializeField]
    Camera cam;

    [SerializeField]
    GameObject curtain;

    public tk2dTextMesh starRateText;

    public tk2dTextMesh titleText;

    public GameObject contents;

    public tk2dUIScrollableArea scrollableArea;

    public tk2dClippedSprite gage;

    public GameObject starRateObj;

    public tk2dTextMesh description;

    string lastScene;

    List<LevelWidgetHandler> levelWidgets = new List<LevelWidgetHandler>();

	/// <summary>
	/// Y of the first grid row: -6.8 normally, -15.2 when the lock description is shown.
	/// </summary>
	float standardTop = -6.8f;

    #region IHandlerBase implementation
    public void DoDataExchange ()
    {
    }
    #endregion

    #region IGameScene implementation
    public void OnEnterScene (object param)
    {
        // Package number 57 and the last package send the player to the package screen instead.
        if(DataContainer<Data.Root>.Data.currentPackage.num == 57 || DataContainer<Data.Root>.Data.currentPackage.num == DataContainer<Data.Root>.Data.packages.Length - 1)
        {
            Scene.ChangeTo("PackageScene");
        }
        // When no parameter is passed, lastScene keeps its earlier value; SetScroll reads it.
        if(param != null)
        {
            lastScene = param.ToString();
        }
        Scene.SendMessage<LeftSideMenuOverlayHandler>("OnChangeScene");

        // Only the last four packages can show the lock text. The fourth-from-last asks for three
        // trophies from the free package, the others for one from a paid package.
        if(DataContainer<Data.Root>.Data.currentPackage.num > DataContainer<Data.Root>.Data.packages.Length - 5 && DataContainer<Data.Root>.Data.currentPackage.record.isLock)
        {
            description.gameObject.SetActive(true);
            if(DataContainer<Data.Root>.Data.currentPackage.num == DataContainer<Data.Root>.Data.packages.Length - 4)
            {
                description.text = "This puzzle package is locked.\n\n-Unlock it by winning 3 trophies\n while playing the free puzzle package!\n\n-You will be awarded with the trophies\n when you clear all the puzzles\n in the puzzle package with three star rating.";
            }
            else
            {
                description.text = "This puzzle package is locked.\n\n-Unlock it by winning 1 trophies\n while playing the paid puzzle package!\n\n-You will be awarded with the trophies\n when you clear all the puzzles\n in the puzzle package with three star rating.";
            }

			standardTop = -15.2f;
        }
		else
		{
			description.gameObject.SetActive(false);
			standardTop = -6.8f;
		}

        CreateLevelList();

        titleText.text = DataContainer<Data.Root>.Data.currentPackage.display;

        SetStarRate();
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

    void SetStarRate()
    {
        if(DataContainer<Data.Root>.Data.currentPackage.starRate > 0)
        {
            starRateObj.SetActive(true);
            // The rate is rounded up before display and used as the bar fraction. For example,
            // 42.3 shows 43% and clips the bar at 0.43.
            float starRate = Mathf.Ceil(DataContainer<Data.Root>.Data.currentPackage.starRate);
            starRateText.text = starRate + "%";

            gage.clipTopRight = new Vector2(starRate/100, 1);
        }
        else
        {
            starRateObj.SetActive(false);
        }
    }

    private void CreateLevelList()
    {
        foreach(LevelWidgetHandler widget in levelWidgets)
        {
            UnityEngine.Object.Destroy(widget.gameObject);
        }
        levelWidgets.Clear();

        int i = 0;
        foreach(LevelInfo info in DataContainer<Data.Root>.Data.currentPackage.levelinfos)
        {
            LevelWidgetHandler widget = Widget.Create<LevelWidgetHandler>();
            widget.transform.parent = this.contents.transform;
            widget.transform.localPosition = new Vector3(GetXPos(i%3), standardTop - (i/3) * 8.6f, -1.0f);

            // Each widget gets the package lock flag as well as its level data and index.
            widget.SetData(info, i, DataContainer<Data.Root>.Data.currentPackage.record.isLock);
            levelWidgets.Add(widget);
            i++;
        }

        SetScroll();
    }

    private void SetScroll()
    {
        tk2dCamera tkCam = Scene.SceneCamera.GetComponent<tk2dCamera>();
        float test = tkCam != null ? Mathf.Abs(tkCam.ScreenExtents.y) * 2 : 20;

        test -= 3.0f;

        Vector3 size = scrollableArea.GetComponent<BoxCollider>().size;
        scrollableArea.GetComponent<BoxCollider>().size = new Vector3(size.x, test, size.z);

        float scrollTest = 8.6f * ((levelWidgets.Count - 1) / 3 + 1) + 3.4f;

		// A lowered grid adds 8.4 to the content length to cover the description.
		if(standardTop < -10)
			scrollTest += 8.4f;

        scrollableArea.ContentLength = Mathf.Max(scrollTest, 20f);

        // Coming from the package list resets the scroll to the top; other entry paths keep the
        // previous position.
        if(lastScene.Equals("PackageScene"))
        {
            contents.transform.localPosition = Vector3.zero;
        }
    }
    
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
    void OnClickLevel(LevelWidgetHandler levelWidget)
    {
        DataContainer<Data.Root>.Data.currentLevel = levelWidget.data;
        Scene.ChangeTo("ChoosePlayScene");
    }

    void OnClickCheat()
    {
    }

    /// <summary>
    /// Counts packages at a 100% star rate, split by whether they have an iap entry, and skips the
    /// last package. Six free ones unlock the third-from-last package and two paid ones unlock the
    /// second-to-last, each saved at once.
    /// </summary>
    void CheckStarRate()
    {
        int tenStarPackage = 0;
        int freeTenStarPackage = 0;
        
        foreach(Package package in DataContainer<Data.Root>.Data.packages)
        {
            if(package.num == DataContainer<Data.Root>.Data.packages.Length - 1)
            {
                continue;
            }
            if(package.starRate >= 100.0f)
            {
                if(package.iap == null)
                {
                    ++freeTenStarPackage;
                }
                else
                {
                    ++tenStarPackage;
                }
            }
        }
        
        int length = DataContainer<Data.Root>.Data.packages.Length;

        if(freeTenStarPackage >= 6)
        {
            DataContainer<Data.Root>.Data.packages[length - 3].record.isLock = false;
            DataContainer<Data.Root>.Data.packages[length - 3].SaveContext();
        }
        
        if(tenStarPackage >= 2)
        {
            DataContainer<Data.Root>.Data.packages[length - 2].record.isLock = false;
            DataContainer<Data.Root>.Data.packages[length - 2].SaveContext();
        }
    }
    #endregion
}
