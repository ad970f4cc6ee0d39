/*
 * Title screen. Once the tutorial is finished it shows a Play button that leads to the package
 * list. Before that, it blinks a touch prompt, and any click starts the tutorial puzzle in the
 * play scene.
 */
using PriveLio;
using UnityEngine;

public class IntroSceneHandler : MonoBehaviour, IHandlerBase, IGameScene
{
    [SerializeField]
    Camera cam;

    [SerializeField]
    GameObject curtain;

    public GameObject playBtn;

    public GameObject touchToStart;

    public tk2dTiledSprite bg;
    
    void Update()
    {
        // Checked every frame but acts only until the tutorial is finished; after that the Play
        // button handles input.
        if(Input.GetMouseButtonDown(0))
        {
            if(DataContainer<Data.Root>.Data.options.record.isFinishTutorial == false)
            {
                Scene.ChangeTo("PlayScene", "GeneratePuzzle");
            }
        }
    }
    
    #region IHandlerBase implementation
    public void DoDataExchange ()
    {
    }
    #endregion

    #region IGameScene implementation
    public void OnEnterScene (object param)
    {
        if(DataContainer<Data.Root>.Data.options.record.isFinishTutorial)
        {
            Scene.SendMessage<LeftSideMenuOverlayHandler>("OnChangeScene");
            playBtn.SetActive(true);
            touchToStart.SetActive(false);
        }
        else
        {
            playBtn.SetActive(false);
            touchToStart.SetActive(true);
            touchToStart.Blink(0.5f);
        }
    }

    public void OnLeaveScene ()
    {
    }
    #endregion

    #region Local functions
    void OnEscape()
    {
        Scene.ShowPopup("ExitPopup");
    }
    #endregion

    #region OnClick
    void OnClickPlay()
    {
        SoundManager.Instance.Play("btn", Director.Instance.volumeRate);
        Scene.ChangeTo("PackageScene");
    }
    #endregion
}
