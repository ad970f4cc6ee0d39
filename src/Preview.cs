/*
 * Draws a picture on a single quad built at Start. The texture comes either from an asset bundle,
 * loaded first through AssetBundleManager when it is not yet in memory, or from ResourceManager by
 * name. Every texture assignment goes through SetTexture, which also sets the material tint and
 * shader. previewType decides both that tint and how much of the texture's height the quad's UVs
 * show. After a bundle texture is taken, the bundle is unloaded unless its name contains 'banner'.
 * The optional callback reports whether a bundle was available.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class Preview : MonoBehaviour
{
    #region ==========> INSPECTOR CONTROLABLE PROPERTY
    public Shader previewShader = null;
    public PreviewType previewType;
    #endregion

    #region ==========> PRIVATE PROPERTY

    /// <summary>
    /// Quad corners in local space, from -1 to 1 on both axes, so the mesh is 2 units wide and
    /// centred on the object.
    /// </summary>
    Rect region = new Rect(-1.0f, -1.0f, 2.0f, 2.0f);
    /// <summary>
    /// Full texture range; BuildMesh narrows its vertical part for the Level and Preview types.
    /// </summary>
    Rect uv = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
    Vector3 scale = Vector3.one;

    Texture2D tex = null;

    #endregion ==========<

    #region ==========> UNITY METHODS
    void Start () 
    {
        BuildMesh();
    }

    void Update () 
    {
    }

    void OnEnable()
    {
    }

    void OnDisable()
    {
    }
    #endregion

    #region ==========> DEBUG METHODS
    #endregion

    #region ==========> PUBLIC METHODS

    /// <summary>
    /// Uses the bundle directly when AssetBundleManager already holds it. Otherwise it starts a
    /// coroutine on this component, so the texture and callback arrive later and never arrive if
    /// this object is disabled or destroyed first.
    /// </summary>
    public void SetTextureByAssetBundle(string bundleName, string imageName, System.Action<bool> callback = null)
    {
        var assetBundle = AssetBundleManager.getAssetBundle(bundleName);

        if(assetBundle == null)
        {
            StartCoroutine(LoadPaidPackage(bundleName, imageName, callback));
        }
        else
        {
            SetTextureAndUnloadAssetBundle(assetBundle, bundleName, imageName, callback);
        }
    }

    IEnumerator LoadPaidPackage(string bundleName, string imageName, System.Action<bool> callback)
    {
        // Waiting on the nested coroutine makes the lookup below run only after the download or
        // local load has ended; a failed load leaves the lookup null, and the callback receives
        // false.
        yield return StartCoroutine(AssetBundleManager.downloadAssetBundle(bundleName));

        var assetBundle = AssetBundleManager.getAssetBundle(bundleName);

        SetTextureAndUnloadAssetBundle(assetBundle, bundleName, imageName, callback);
    }

    void SetTextureAndUnloadAssetBundle(AssetBundle assetBundle, string bundleName, string imageName, System.Action<bool> callback)
    {
        if(assetBundle != null)
        {
            // The cast gives null when the named asset is missing or is not a Texture2D, and the
            // callback still reports true in that case.
            tex = assetBundle.Load(imageName) as Texture2D;
            SetTexture(tex);
            
            //few button assetbudle reference maintain
            if(!bundleName.Contains("banner")) {
                AssetBundleManager.Unload(bundleName, false);
            }

            if(callback != null)
            {
                callback(true);
            }
        }
        else
        {
            if(callback != null)
            {
                callback(false);
            }
        }
    }

    public void SetTextureByResource(string resourceName)
    {
        tex = ResourceManager.GetTexture(resourceName);
        SetTexture(tex);
    }

    /// <summary>
    /// Reading renderer.material gives this renderer its own material instance, so the tint and
    /// shader set here affect only this object. The Preview type gets a dark grey tint (92 of 255
    /// per colour channel) and other types get white. Without an inspector shader, the tk2d shader
    /// is looked up by name.
    /// </summary>
    public void SetTexture(Texture2D pictureTex)
    {
        renderer.material.mainTexture = pictureTex;
        if(previewType == PreviewType.Preview)
            renderer.material.color = new Color32(92, 92, 92, 255);
        else
            renderer.material.color = Color.white;

        if (previewShader != null)
            renderer.material.shader = previewShader;
        else
            renderer.material.shader = Shader.Find("tk2d/BlendVertexColor");
    }

    public void BuildMesh () 
    {
        MeshFilter filter = gameObject.GetComponent<MeshFilter>();
    
        Mesh mesh = new Mesh();
        // Vertex order is bottom-left, top-left, bottom-right, top-right; the triangles 0-1-3 and
        // 0-3-2 below depend on this order to cover the quad.
        mesh.vertices = new Vector3[]
        {
            Vector3.right*region.xMin*scale.x + Vector3.up*region.yMin*scale.y,
            Vector3.right*region.xMin*scale.x + Vector3.up*region.yMax*scale.y,
            Vector3.right*region.xMax*scale.x + Vector3.up*region.yMin*scale.y,
            Vector3.right*region.xMax*scale.x + Vector3.up*region.yMax*scale.y,
        };

        // Level and Preview trim equal amounts from the bottom and top of the V range, so the
        // picture keeps its vertical centre and loses its top and bottom strips; for Level, V runs
        // from about 0.098 to 0.902.
        if (previewType == PreviewType.Level)
        {
            mesh.uv = new Vector2[] {
                new Vector2(uv.xMin, uv.yMin+0.09791667f),
                new Vector2(uv.xMin, uv.yMax-0.09791667f),
                new Vector2(uv.xMax, uv.yMin+0.09791667f),
                new Vector2(uv.xMax, uv.yMax-0.09791667f)
            };
        }
        else if (previewType == PreviewType.Preview)
        {
            mesh.uv = new Vector2[] {
                new Vector2(uv.xMin, uv.yMin+0.17083333f),
                new Vector2(uv.xMin, uv.yMax-0.17083333f),
                new Vector2(uv.xMax, uv.yMin+0.17083333f),
                new Vector2(uv.xMax, uv.yMax-0.17083333f)
            };
        }
        else
        {
            mesh.uv = new Vector2[]
            {
                new Vector2(uv.xMin, uv.yMin),
                new Vector2(uv.xMin, uv.yMax),
                new Vector2(uv.xMax, uv.yMin),
                new Vector2(uv.xMax, uv.yMax)
            };
        }
        mesh.triangles = new int[]
        {
            0,1,3,
            0,3,2
        };
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
        filter.mesh = mesh;

        Mesh sharedMesh = filter.sharedMesh;
        sharedMesh.RecalculateBounds();
        sharedMesh.RecalculateNormals();
    }

    #endregion
}
