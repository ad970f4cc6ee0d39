/*
 * Shows and edits the saved game options. On scene entry, SetUI copies each flag from
 * DataContainer<Data.Root>.Data.options.record onto the visibility of a matching check object. It
 * also builds four piece-shape preview meshes and highlights the stored piece set. Every toggle
 * handler plays the "btn" sound, inverts one flag, saves it at once through options.SaveContext
 * and then updates its check. The sound and music toggles also make Director reapply audio
 * settings, and some handlers log the new value through DWATTHelper. The piece-set handlers store
 * an index from 0 to 3 and redraw the highlight with SetPieceSet.
 */
using UnityEngine;
using JsonFx.Json;
using Data;
using Zalvinor.Cereal;
using Data.Options;
using PriveLio;

public class OptionSceneHandler : MonoBehaviour, IHandlerBase, IGameScene
{
    [SerializeField]
    Camera cam;

    [SerializeField]
    GameObject curtain;

    public GameObject bgmCheck;
    public GameObject sfxCheck;
    public GameObject showPuzzlePreviewCheck;
    public GameObject showPieceShadowCheck;
    public GameObject showTimeCheck;
    public GameObject organizedScatterCheck;
    /// <summary>
    /// Selection sprites for the four piece sets; SetPieceSet shows "piece_set_01" on the chosen
    /// one and "piece_set_02" on the other three.
    /// </summary>
    public tk2dSprite piece1;
    public tk2dSprite piece2;
    public tk2dSprite piece3;
    public tk2dSprite piece4;
    /// <summary>
    /// Each numbered preview uses three objects: a pieceShape object, the MeshFilter that receives
    /// its piece mesh, and an edge object for its outline. SetUI passes each group to SetPieceShape
    /// with an index from 0 to 3.
    /// </summary>
    public GameObject pieceShape1;
    public MeshFilter filter1;
    public GameObject edge1;
    public GameObject pieceShape2;
    public MeshFilter filter2;
    public GameObject edge2;
    public GameObject pieceShape3;
    public MeshFilter filter3;
    public GameObject edge3;
    public GameObject pieceShape4;
    public MeshFilter filter4;
    public GameObject edge4;
    /// <summary>
    /// Texture given to all four preview pieces.
    /// </summary>
    public Texture2D tex;

    public GameObject content;

    #region IHandler

    public void DoDataExchange()
    {

    }


    #endregion

    #region IGameScene

    public void OnEnterScene(object param)
    {
        // The left side menu overlay is told of the scene change before the UI is rebuilt.
        Scene.SendMessage<LeftSideMenuOverlayHandler>("OnChangeScene", null);
        SetUI();
        // Resets the content position on every entry, so an offset left from an earlier visit does
        // not carry over.
        content.transform.localPosition = new Vector3(-0.1f, 0, 0);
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
    void SetUI()
    {
        // Each check object is active exactly when its stored flag is true.
        bgmCheck.SetActive(DataContainer<Data.Root>.Data.options.record.bgm);
        sfxCheck.SetActive(DataContainer<Data.Root>.Data.options.record.sfx);
        showPuzzlePreviewCheck.SetActive(DataContainer<Data.Root>.Data.options.record.isShowPuzzlePreview);
        showPieceShadowCheck.SetActive(DataContainer<Data.Root>.Data.options.record.isShowPieceShadow);
        showTimeCheck.SetActive(DataContainer<Data.Root>.Data.options.record.isShowTime);
        organizedScatterCheck.SetActive(DataContainer<Data.Root>.Data.options.record.isOrganizedScatter);
        SetPieceShape(pieceShape1, filter1, edge1, 0);
        SetPieceShape(pieceShape2, filter2, edge2, 1);
        SetPieceShape(pieceShape3, filter3, edge3, 2);
        SetPieceShape(pieceShape4, filter4, edge4, 3);
        // Highlights the saved set. A stored value outside 0 to 3 leaves the sprites as they are,
        // because SetPieceSet has no default case.
        SetPieceSet(DataContainer<Data.Root>.Data.options.record.pieceShape);
    }

    void SetPieceShape(GameObject piece, MeshFilter filter, GameObject edge, int pieceIndex)
    {
        // The Create call below gets the same arguments for every preview, so this shared static
        // is the only per-preview input set here. It is left at 3 once SetUI has built all four
        // previews.
        PathHolder.currentPathIdx = pieceIndex;
        PieceFactory.PieceEntry ret = PieceFactory.Create("MMFF", 1.2f);
        filter.mesh = ret.piece;
        // The outline uses the factory's line texture and the edge mesh returned together with the
        // piece.
        edge.renderer.material.mainTexture = PieceFactory.LineTexture;
        edge.GetComponent<MeshFilter>().mesh =  ret.edge;
        piece.renderer.material.mainTexture = tex;
        // Scales x and y by 1.2, the same factor passed to Create, and keeps z at 1.
        piece.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
    }
    #endregion

    #region OnClick

    void OnClickSound()
    {
        // The click sound plays at the Director's volume rate before the flag changes.
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);

        // Inverts the flag and saves it immediately, so the choice persists even if the scene is
        // left without any further action.
        DataContainer<Data.Root>.Data.options.record.sfx = DataContainer<Data.Root>.Data.options.record.sfx ? false : true;
        DataContainer<Data.Root>.Data.options.SaveContext();
        // Runs after saving, so the Director applies the new sfx value.
        SingletonMonoBehaviour<Director>.Instance.SFXSetting();
        sfxCheck.SetActive(DataContainer<Data.Root>.Data.options.record.sfx);
    }

    void OnClickBGM()
    {
		SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);

        DataContainer<Data.Root>.Data.options.record.bgm = DataContainer<Data.Root>.Data.options.record.bgm ? false : true;
        DataContainer<Data.Root>.Data.options.SaveContext();
        // Same order as the sound toggle: flip the flag, save, let the Director apply the music
        // setting, then update the check.
        SingletonMonoBehaviour<Director>.Instance.BGMSetting();
        bgmCheck.SetActive(DataContainer<Data.Root>.Data.options.record.bgm);
    }

    void OnClickShowPuzzlePreview()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);

        DataContainer<Data.Root>.Data.options.record.isShowPuzzlePreview = DataContainer<Data.Root>.Data.options.record.isShowPuzzlePreview ? false : true;
        DataContainer<Data.Root>.Data.options.SaveContext();
        showPuzzlePreviewCheck.SetActive(DataContainer<Data.Root>.Data.options.record.isShowPuzzlePreview);
        // Logs the new value as the text of the bool, "True" or "False".
        DWATTHelper.logEvent("OPTIONS", "PUZZLE.PREVIEW", DataContainer<Data.Root>.Data.options.record.isShowPuzzlePreview.ToString());
    }

    void OnClickShowPieceShadow()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);

        DataContainer<Data.Root>.Data.options.record.isShowPieceShadow = DataContainer<Data.Root>.Data.options.record.isShowPieceShadow ? false : true;
        DataContainer<Data.Root>.Data.options.SaveContext();
        showPieceShadowCheck.SetActive(DataContainer<Data.Root>.Data.options.record.isShowPieceShadow);
        DWATTHelper.logEvent("OPTIONS", "PIECE.SHADOW", DataContainer<Data.Root>.Data.options.record.isShowPieceShadow.ToString());
    }

    void OnClickShowTime()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);

        // Flips, saves and updates the check, with no Director call or log event.
        DataContainer<Data.Root>.Data.options.record.isShowTime = DataContainer<Data.Root>.Data.options.record.isShowTime ? false : true;
        DataContainer<Data.Root>.Data.options.SaveContext();
        showTimeCheck.SetActive(DataContainer<Data.Root>.Data.options.record.isShowTime);
    }

    void OnClickOrganizedScatter()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);

        DataContainer<Data.Root>.Data.options.record.isOrganizedScatter = DataContainer<Data.Root>.Data.options.record.isOrganizedScatter ? false : true;
        DataContainer<Data.Root>.Data.options.SaveContext();
        organizedScatterCheck.SetActive(DataContainer<Data.Root>.Data.options.record.isOrganizedScatter);
    }

    void OnClickResetPuzzles()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);
        
        // Only opens the popup; this handler resets nothing itself.
        Scene.ShowPopup("ResetPopup");
    }

    void OnClickRestore()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);

        // Input is blocked on this scene's camera while the restore runs.
        Scene.BlockWithMsg("Loading",cam.camera);

        StoreService.ProcessRestoreAllPurchases((bool success) => {
            // Unblocks on both outcomes. On failure nothing else happens; on success the restore
            // popup is shown.
            Scene.UnBlock(cam.camera);
            if (success) {
                Scene.ShowPopup("RestorePopup");
            }
        });
    }

    void OnClickPiece1()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);

        // Stores the set index, saves, redraws the highlight and logs the same index as text. The
        // other three piece handlers differ only in the index.
        DataContainer<Data.Root>.Data.options.record.pieceShape = 0;
        DataContainer<Data.Root>.Data.options.SaveContext();
        SetPieceSet(0);
        DWATTHelper.logEvent("OPTIONS", "PIECE.SET", "0");
    }

    void OnClickPiece2()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);

        DataContainer<Data.Root>.Data.options.record.pieceShape = 1;
        DataContainer<Data.Root>.Data.options.SaveContext();
        SetPieceSet(1);
        DWATTHelper.logEvent("OPTIONS", "PIECE.SET", "1");
    }

    void OnClickPiece3()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);

        DataContainer<Data.Root>.Data.options.record.pieceShape = 2;
        DataContainer<Data.Root>.Data.options.SaveContext();
        SetPieceSet(2);
        DWATTHelper.logEvent("OPTIONS", "PIECE.SET", "2");
    }

    void OnClickPiece4()
    {
        SingletonMonoBehaviour<SoundManager>.Instance.Play("btn", SingletonMonoBehaviour<Director>.Instance.volumeRate);

        DataContainer<Data.Root>.Data.options.record.pieceShape = 3;
        DataContainer<Data.Root>.Data.options.SaveContext();
        SetPieceSet(3);
        DWATTHelper.logEvent("OPTIONS", "PIECE.SET", "3");
    }

    void SetPieceSet(int pieceSet)
    {
        // Example: pieceSet 2 puts "piece_set_01" on piece3 and "piece_set_02" on piece1, piece2
        // and piece4.
        switch(pieceSet)
        {
            case 0:
                piece1.SetSprite("piece_set_01");
                piece2.SetSprite("piece_set_02");
                piece3.SetSprite("piece_set_02");
                piece4.SetSprite("piece_set_02");
                break;
            case 1:
                piece1.SetSprite("piece_set_02");
                piece2.SetSprite("piece_set_01");
                piece3.SetSprite("piece_set_02");
                piece4.SetSprite("piece_set_02");
                break;
            case 2:
                piece1.SetSprite("piece_set_02");
                piece2.SetSprite("piece_set_02");
                piece3.SetSprite("piece_set_01");
                piece4.SetSprite("piece_set_02");
                break;
            case 3:
                piece1.SetSprite("piece_set_02");
                piece2.SetSprite("piece_set_02");
                piece3.SetSprite("piece_set_02");
                piece4.SetSprite("piece_set_01");
                break;
        }
    }

    #endregion
}
