/*
 * Runs the screen where the player picks a puzzle size and a rotation option before starting a
 * level, and gets the photo for that level. On entry it builds grid textures for all ten sizes. It
 * then gets the photo in one of three ways: a resource image, an asset bundle download, or the
 * device camera or gallery for the last package. It also restores the slider, rotation and stars
 * from the saved options record. The slider, star buttons and rotate toggle each write pieceNum
 * and isRotate into options.record, save it and redraw the stars through ShowStarCount.
 * isDownloadTexture controls OnClickStartPlay, which copies the options into the current level's
 * record before changing scene.
 */
using System.Collections;
using PriveLio;
using UnityEngine;
using Data;

public class ChoosePlaySceneHandler : MonoBehaviour, IHandlerBase, IGameScene
{
    [SerializeField]
    Camera cam;

    [SerializeField]
    GameObject curtain;

    public Mesh[] pieceFrames;

    public Texture2D[] pieceFrameTexes;

    public PieceCooker cooker;

    public Preview photo;

    public tk2dUIScrollbar fieldHeightSlider;
    
    public tk2dTextMesh pieceNumText;
    
    public GameObject rotateCheck;

    public MeshFilter pieceFrame;

    public tk2dSprite star1, star2, star3;

    public tk2dTextMesh star2Desc, star3Desc;

    public GameObject wifi;

    public Loading loading;

    public GameObject cameraBtn;

    public GameObject choosePhotoText;

    public tk2dTextMesh btnTextUp, btnTextDown;

    /// <summary>
    /// Index 0..9 into the size table of GetPieceNum. The slider value is this index divided by 9,
    /// and pieceFrames is read at 9 minus this index.
    /// </summary>
    int blockCountIndex = 0;

    /// <summary>
    /// Set only when a photo texture is ready. While it is false, OnClickStartPlay shows an error
    /// popup instead of starting.
    /// </summary>
    bool isDownloadTexture = false;

    #region IHandlerBase implementation
    public void DoDataExchange ()
    {
    }
    #endregion

    #region IGameScene implementation
    public void OnEnterScene (object param)
    {
        // The saved piece shape selects the path that the cooker uses for every grid texture built
        // in this scene.
        PathHolder.currentPathIdx = DataContainer<Data.Root>.Data.options.record.pieceShape;

        // before start scene, create texture, because animate past image
        for(int i=0; i<10; ++i)
        {
            // The loop covers all ten slider steps, so each size from GetPieceNum (2 through 20
            // per side) has a texture before the slider is moved.
            int val =  GetPieceNum(i);

            cooker.CreateGridTexture(PathHolder.currentPathIdx, val, 14.0f, 7.0f);
        }

        // The camera button is shown only for the last package in the list, whose photo comes from
        // the device.
        if(DataContainer<Root>.Data.currentPackage.num == DataContainer<Root>.Data.packages.Length - 1)
        {
            cameraBtn.SetActive(true);
        }
        else
        {
            cameraBtn.SetActive(false);
        }
        // Reset on every entry, so a photo from an earlier visit cannot let play start before this
        // level's image is ready.
        isDownloadTexture = false;
        Scene.SendMessage<LeftSideMenuOverlayHandler>("OnChangeScene");
        // The photo starts at z -2.5. Each path that ends with a real image moves it to -1.0.
        photo.transform.SetLocalPositionZ(-2.5f);
        wifi.SetActive(false);

        Package package = DataContainer<Root>.Data.currentPackage;
        LevelInfo level = DataContainer<Root>.Data.currentLevel;

        // Internal packs load the level image straight from the resource path
        // packageName/levelNum, so play is allowed at once.
        if(DataContainer<Root>.Data.IsInternalImagePack(package))
        {
            isDownloadTexture = true;
            btnTextUp.text = "Play";
            btnTextDown.text = "Play";
            photo.SetTextureByResource(package.name + "/" + level.num);
            photo.transform.SetLocalPositionZ(-1.0f);
            choosePhotoText.SetActive(false);
            loading.Hide();
        }
        else
        {
            photo.SetTextureByResource("startBox");
            // Packages before the last one load their image from an asset bundle. The loading
            // indicator stays visible until the callback runs.
            if(DataContainer<Root>.Data.currentPackage.num < DataContainer<Root>.Data.packages.Length - 1)
            {
                btnTextUp.text = "Play";
                btnTextDown.text = "Play";
                choosePhotoText.SetActive(false);
                loading.Show();
                string name = "";
                // The second-to-last package uses today's day of the month instead of the level
                // number, for both the bundle name and the url. For example, on the 7th the name
                // is the package name plus "_7".
                if(DataContainer<Root>.Data.currentPackage.num == DataContainer<Root>.Data.packages[DataContainer<Root>.Data.packages.Length - 2].num)
                {
                    name = DataContainer<Root>.Data.currentPackage.name + "_" + System.DateTime.Now.Day;
                }
                else
                {
                    name = DataContainer<Root>.Data.currentPackage.name + "_" + DataContainer<Root>.Data.currentLevel.num;
                }

                string url = "";
                if(DataContainer<Root>.Data.currentPackage.num == DataContainer<Root>.Data.packages[DataContainer<Root>.Data.packages.Length - 2].num)
                {
                    url = System.DateTime.Now.Day.ToString();
                }
                else
                {
                    url = DataContainer<Root>.Data.currentLevel.num.ToString();
                }
                // The callback flag tells whether the asset arrived. On failure the wifi indicator
                // shows and isDownloadTexture stays false, so play stays blocked.
                photo.SetTextureByAssetBundle(name, url, delegate(bool isDownloadAsset){
                    loading.Hide();
                    isDownloadTexture = isDownloadAsset;
                    if(isDownloadAsset == false)
                    {
                        wifi.SetActive(true);
                    }
                    else
                    {
                        photo.transform.SetLocalPositionZ(-1.0f);
                    }
                });
            }
            else
            {
                // Last package: the photo comes from the camera or gallery. Without a
                // "premiumedition" item in the wallet, the button reads Upgrade instead of Play.
                if(Wallet.GetItemCount("premiumedition") > 0)
                {
                    btnTextUp.text = "Play";
                    btnTextDown.text = "Play";
                }
                else
                {
                    btnTextUp.text = "Upgrade";
                    btnTextDown.text = "Upgrade";
                }
                choosePhotoText.SetActive(true);
                loading.Hide();
            }
        }

        // These texts match the thresholds in ShowStarCount: on tablets star two needs index 6 (10
        // per side, 100 pieces), on phones index 5 (8 per side, 64 pieces).
        if(BMTool.IsTablet())
        {
            star2Desc.text = "100 +";
            star3Desc.text = "100+ &\nRotate";
        }
        else
        {
            star2Desc.text = "64 +";
            star3Desc.text = "64+ &\nRotate";
        }

        // Maps the saved per-side count back to a slider index; a count not in the table falls
        // back to index 0. For example, pieceNum 8 gives index 5 and slider value 5/9.
        blockCountIndex = GetBlockCountIndex(DataContainer<Root>.Data.options.record.pieceNum);
        fieldHeightSlider.Value = (float) blockCountIndex / (float) 9;
        rotateCheck.SetActive(DataContainer<Root>.Data.options.record.isRotate);
        // The shown number is pieces per side squared, so 8 shows 64.
        pieceNumText.text = (DataContainer<Root>.Data.options.record.pieceNum * DataContainer<Root>.Data.options.record.pieceNum).ToString();
        ShowStarCount();
    }

    public void OnLeaveScene ()
    {
    }
    
    // onMessage
    void OnEscape()
    {
        Scene.Back();
    }
    #endregion

    #region Local functions
    /// <summary>
    /// Maps slider index 0..9 to pieces per side; any other index returns 20. GetBlockCountIndex
    /// reverses this mapping for the ten listed sizes.
    /// </summary>
    private int GetPieceNum(int levelIndex)
    {
        switch(levelIndex)
        {
        case 0:
            return 2;
        case 1:
            return 3;
        case 2:
            return 4;
        case 3:
            return 5;
        case 4:
            return 6;
        case 5:
            return 8;
        case 6:
            return 10;
        case 7:
            return 13;
        case 8:
            return 16;
        case 9:
            return 20;
            
        }
        
        return 20;
    }
    
    /// <summary>
    /// Reverse of GetPieceNum. A count not in the table gives 0, the smallest size.
    /// </summary>
    private int GetBlockCountIndex(int pieceNum)
    {
        switch(pieceNum)
        {
        case 2:
            return 0;
        case 3:
            return 1;
        case 4:
            return 2;
        case 5:
            return 3;
        case 6:
            return 4;
        case 8:
            return 5;
        case 10:
            return 6;
        case 13:
            return 7;
        case 16:
            return 8;
        case 20:
            return 9;
        }
        
        return 0;
    }
    
    /// <summary>
    /// Star one lights from index 2 (4 per side) upward. Stars two and three use the
    /// device-dependent threshold, and star three also needs rotation on. It reads blockCountIndex,
    /// so callers must set that first.
    /// </summary>
    void ShowStarCount()
    {
        if(blockCountIndex >= 2)
        {
            star1.SetSprite("start_star");
        }
        else
        {
            star1.SetSprite("start_star_hole");
        }
        
        if(BMTool.IsTablet())
        {
            if(blockCountIndex >= 6)
            {
                star2.SetSprite("start_star");
            }
            else
            {
                star2.SetSprite("start_star_hole");
            }
            
            if(blockCountIndex >= 6 && (DataContainer<Root>.Data.options.record.isRotate))
            {
                star3.SetSprite("start_star");
            }
            else
            {
                star3.SetSprite("start_star_hole");
            }
        }
        else
        {
            if(blockCountIndex >= 5)
            {
                star2.SetSprite("start_star");
                star2.scale = Vector3.one;
            }
            else
            {
                star2.SetSprite("start_star_hole");
            }
            
            if(blockCountIndex >= 5 && (DataContainer<Root>.Data.options.record.isRotate))
            {
                star3.SetSprite("start_star");
            }
            else
            {
                star3.SetSprite("start_star_hole");
            }
        }
    }

    // onClick
    void OnChangeScroll(tk2dUIScrollbar scrollBar)
    {
        // Snaps the continuous slider to the nearest of ten steps. For example, value 0.6 gives
        // round(5.4) = 5, which is 8 per side.
        blockCountIndex = (int) Mathf.Round(fieldHeightSlider.Value * 9);
        int pieceNum = GetPieceNum(blockCountIndex);

        // pieceFrames runs opposite to the index, so index 0 uses the last mesh.
        pieceFrame.sharedMesh = pieceFrames[9 - blockCountIndex];
        // Rebuilds the grid texture for the chosen size and puts it on the shared material, so
        // every renderer that uses that material shows it.
        pieceFrame.renderer.sharedMaterial.mainTexture = cooker.CreateGridTexture(PathHolder.currentPathIdx, pieceNum, 14.0f, 7.0f);
        pieceNumText.text = (pieceNum * pieceNum).ToString();
        
        // Saved at once, so the choice persists even if the player leaves without starting.
        DataContainer<Root>.Data.options.record.pieceNum = pieceNum;
        DataContainer<Root>.Data.options.SaveContext();
        ShowStarCount();
    }

    void OnClickThumbButton()
    {
        // Reapplies the current index: the slider snaps to its exact step, then the same update as
        // OnChangeScroll runs.
        fieldHeightSlider.Value = (float) blockCountIndex / (float) 9;
        int pieceNum = GetPieceNum(blockCountIndex);
        pieceFrame.sharedMesh = pieceFrames[9 - blockCountIndex];
        pieceFrame.renderer.sharedMaterial.mainTexture = cooker.CreateGridTexture(PathHolder.currentPathIdx, pieceNum, 14.0f, 7.0f);
        pieceNumText.text = (pieceNum * pieceNum).ToString();
        
        DataContainer<Root>.Data.options.record.pieceNum = pieceNum;
        DataContainer<Root>.Data.options.SaveContext();
        ShowStarCount();
    }
    
    void OnClickStar1()
    {
        SoundManager.Instance.Play("btn", Director.Instance.volumeRate);
        // Star one sets 4 per side (index 2, 16 pieces) and turns rotation off.
        blockCountIndex = GetBlockCountIndex(4);
        fieldHeightSlider.Value = (float) blockCountIndex / (float) 9;
        rotateCheck.SetActive(false);
        
        DataContainer<Root>.Data.options.record.pieceNum = 4;
        DataContainer<Root>.Data.options.record.isRotate = false;
        DataContainer<Root>.Data.options.SaveContext();
        pieceNumText.text = (DataContainer<Root>.Data.options.record.pieceNum * DataContainer<Root>.Data.options.record.pieceNum).ToString();
        ShowStarCount();
    }
    
    void OnClickStar2()
    {
        SoundManager.Instance.Play("btn", Director.Instance.volumeRate);
        if(BMTool.IsTablet())
        {
            // Star two picks the smallest size that meets its threshold: 10 per side on tablets, 8
            // on phones. Rotation is turned off.
            blockCountIndex = GetBlockCountIndex(10);
            DataContainer<Root>.Data.options.record.pieceNum = 10;
        }
        else
        {
            blockCountIndex = GetBlockCountIndex(8);
            DataContainer<Root>.Data.options.record.pieceNum = 8;
        }
        fieldHeightSlider.Value = (float) blockCountIndex / (float) 9;
        rotateCheck.SetActive(false);
        
        DataContainer<Root>.Data.options.record.isRotate = false;
        DataContainer<Root>.Data.options.SaveContext();
        pieceNumText.text = (DataContainer<Root>.Data.options.record.pieceNum * DataContainer<Root>.Data.options.record.pieceNum).ToString();
        ShowStarCount();
    }
    
    void OnClickStar3()
    {
        SoundManager.Instance.Play("btn", Director.Instance.volumeRate);
        // Same sizes as star two, but rotation is turned on so star three also lights.
        if(BMTool.IsTablet())
        {
            blockCountIndex = GetBlockCountIndex(10);
            DataContainer<Root>.Data.options.record.pieceNum = 10;
        }
        else
        {
            blockCountIndex = GetBlockCountIndex(8);
            DataContainer<Root>.Data.options.record.pieceNum = 8;
        }
        fieldHeightSlider.Value = (float) blockCountIndex / (float) 9;
        rotateCheck.SetActive(true);
        DataContainer<Root>.Data.options.record.isRotate = true;
        DataContainer<Root>.Data.options.SaveContext();
        pieceNumText.text = (DataContainer<Root>.Data.options.record.pieceNum * DataContainer<Root>.Data.options.record.pieceNum).ToString();
        ShowStarCount();
    }
    
    void OnClickRotate()
    {
        SoundManager.Instance.Play("btn", Director.Instance.volumeRate);
        DataContainer<Root>.Data.options.record.isRotate = DataContainer<Root>.Data.options.record.isRotate ? false : true;
        DataContainer<Root>.Data.options.SaveContext();
        rotateCheck.SetActive(DataContainer<Root>.Data.options.record.isRotate);
        ShowStarCount();
    }

    void OnClickStartPlay()
    {
        SoundManager.Instance.Play("btn", Director.Instance.volumeRate);
        // The last package without the premium item goes to the purchase screen, with the first
        // package as the target, before any photo check.
        if(DataContainer<Root>.Data.currentPackage.num == DataContainer<Root>.Data.packages.Length - 1 && Wallet.GetItemCount("premiumedition") <= 0)
        {
			DataContainer<Root>.Data.willBuyPackage = DataContainer<Root>.Data.packages[0];
			Scene.ChangeTo("BuyPackageScene");
        }
        else if(isDownloadTexture == false)
        {
            // No image yet. For the last package the error popup gets the "camera" parameter.
            if(DataContainer<Root>.Data.currentPackage.num == DataContainer<Root>.Data.packages.Length - 1)
            {
                Scene.ShowPopup("ErrorPopup", "camera");
            }
            else
            {
                Scene.ShowPopup("ErrorPopup");
            }
        }
        else
        {
            // Copies the chosen options into the level's record, so the play scene can read them
            // from the level.
            DataContainer<Root>.Data.currentLevel.record.pieceNum = DataContainer<Root>.Data.options.record.pieceNum;
            DataContainer<Root>.Data.currentLevel.record.isRotate = DataContainer<Root>.Data.options.record.isRotate;
            DataContainer<Root>.Data.currentLevel.record.pieceShape = DataContainer<Root>.Data.options.record.pieceShape; 
            DataContainer<Root>.Data.currentLevel.SaveContext();
            DataContainer<Root>.Data.options.record.isFromInProgress = false;
            DataContainer<Root>.Data.options.SaveContext();

            // If a save already exists under the instant-save key, the continue popup appears
            // instead of a fresh start. The options are saved either way.
            if(PlayerPrefs.HasKey(SaveInstantData.GetSaveDataKey()))
            {
                Scene.ShowPopup("ContinuePopup");
            }
            else
            {
                DWATTHelper.logEvent("DIFFICULTY", DataContainer<Root>.Data.currentLevel.record.pieceNum.ToString(), DataContainer<Root>.Data.currentLevel.record.isRotate.ToString());
                
                // The daily package stores today's day of the month in progressImageNum, the same
                // value used for its image name on entry.
                if(DataContainer<Root>.Data.currentPackage.num == DataContainer<Root>.Data.packages[DataContainer<Root>.Data.packages.Length - 2].num)
                {
                    DataContainer<Root>.Data.currentLevel.record.progressImageNum = System.DateTime.Now.Day;
                }
                // A fresh start resets play time before the play scene generates the puzzle.
                DataContainer<Root>.Data.currentLevel.record.playTime = 0;
                DataContainer<Root>.Data.currentLevel.SaveContext();
                Scene.ChangeTo("PlayScene", "GeneratePuzzle");
            }
        }
    }

    void OnClickCamera()
    {
        // Camera and gallery both ask for a 1024x1024 image and pass the returned file path to
        // GetPhoto.
        NativeInterface.TakePhoto(1024, 1024, "cameraTemp", delegate(string filePath){
            StartCoroutine(GetPhoto(filePath));
        });
    }

    void OnClickGallery()
    {
        NativeInterface.SelectAlbum(1024, 1024, "albumTemp", delegate(string filePath){
            StartCoroutine(GetPhoto(filePath));
        });
    }

    /// <summary>
    /// Waits for ResourceManager to load the file, then allows play only if a texture named
    /// PhotoPath exists. If it does not, nothing changes and play stays blocked.
    /// </summary>
    IEnumerator GetPhoto(string filePath)
    {
        yield return StartCoroutine(ResourceManager.GetPhoto(filePath));

        if(ResourceManager.GetTexture("PhotoPath") != null)
        {
            choosePhotoText.SetActive(false);
            isDownloadTexture = true;
            photo.transform.SetLocalPositionZ(-1.0f);
            photo.SetTextureByResource("PhotoPath");
        }
    }
    #endregion
}
