/*
 * Renders pieces and grid lines into textures through the attached RenderTextureCamera. Cook lays
 * every piece out on a square grid in front of the camera, renders them into one shared texture
 * and has each piece build its cache from it. CreateGridTexture draws a temporary line mesh for a
 * board size and renders it. It keeps one texture per size until the path index changes.
 */
using UnityEngine;
using System.Collections.Generic;
using PriveLio.Diagnostics;

[RequireComponent(typeof(RenderTextureCamera))]
[RequireComponent(typeof(Camera))]
public class PieceCooker : MonoBehaviour {
	
	Texture2D pieceTex;
	int currentBoardSize;

	public Material edgeMaterial;
	Texture2D[] edgeTexes;
	public int cookedGridTexPathIndex = -1;

	static int[] B2I = new int[] { 2, 3, 4, 5, 6, 8, 10, 13, 16, 20 };
	
	/// <summary>
	/// Rounds up to the next power of two, so 1296 becomes 2048 and 1024 stays 1024; 0 wraps around
	/// and returns 0.
	/// </summary>
	uint nlpo2( uint x) {
		x--;
	    x |= x >> 1;  	// handle  2 bit numbers
	    x |= x >> 2;  	// handle  4 bit numbers
	    x |= x >> 4;  	// handle  8 bit numbers
	    x |= x >> 8;  	// handle 16 bit numbers
	    x |= x >> 16; 	// handle 32 bit numbers
	    x++;
	    return x;
	}

	uint GetRenderSize ( float ratio ) {
		float k = Screen.height * ratio;
		uint renderSize = nlpo2 ((uint)k);
		// Screen.height times ratio, rounded up to a power of two and capped at 2048; a 600-pixel
		// screen with ratio 1.2 gives 720, then 1024.
		return (uint)Mathf.Min ((float)renderSize, 2048);
	}

	public void Cook ( List<PieceHandler> pieces ) {
		int renderSize = (int)GetRenderSize (1.2f);
	
		// Allocated only when no texture exists yet; later calls hand the existing one to
		// BuildTexture2D.
		if ( pieceTex == null )
			pieceTex = new Texture2D ( renderSize , renderSize , TextureFormat.ARGB32, false);	
	
		// Pieces fill a col-by-col grid over a 20-unit square. 16 pieces give col 4 and 5-unit
		// cells, so piece 5 centres at (-2.5, 2.5) from the camera, 5 units forward.
		int col = (int)Mathf.Sqrt( (float)pieces.Count);
		float sz = 20f / col;
	
		for ( int i = 0; i < pieces.Count ; ++i ) {
			PieceHandler piece = pieces[i];

			int x = i % col;
			int y = i / col;
		
			piece.transform.position = transform.position + Vector3.left * 10f + Vector3.right * sz * 0.5f + Vector3.right * x * sz +
				Vector3.up * 10f + Vector3.down * sz * 0.5f + Vector3.down * y * sz + Vector3.forward * 5f;
			piece.transform.localScale = piece.transform.localScale * 0.75f;
		}
	
		camera.aspect = 1;
		RenderTextureCamera cam = GetComponent<RenderTextureCamera>();
		cam.width = renderSize;
		cam.height = renderSize;
		cam.useMipMap = false;
		cam.BuildTexture2D( ref pieceTex);

		// After the single render, each piece builds its cache from pieceTex and then returns to
		// its local origin.
		for ( int i = 0; i < pieces.Count ; ++i ) {
			PieceHandler piece = pieces[i];
			piece.BuildCache( pieceTex );
			piece.transform.localPosition = Vector3.zero;
		}
	}

	static int boardSizeToIndex ( int size ) {
		int sizeIdx = System.Array.IndexOf<int> (B2I, size);
		Debugger.Assert (sizeIdx != -1);
		return sizeIdx;
	}

	public Texture2D CreateGridTexture ( int pathIdx, int size , float renderSize, float pxScale , bool cache = true ) {
		int sizeIdx = boardSizeToIndex (size);
	
		//check edgeTex is available
		if ( cache ) {
			// The cache holds textures for one path index only; a new index destroys them all.
			if ( cookedGridTexPathIndex != pathIdx ) {
				if ( edgeTexes != null ) {
					foreach ( Texture2D cachedTex in edgeTexes) {
						if ( cachedTex != null)
							Object.Destroy ( cachedTex );
					}
				}
				edgeTexes = null;
				cookedGridTexPathIndex = pathIdx;
			}
			
			if ( edgeTexes == null) edgeTexes = new Texture2D[10];
		
			if ( edgeTexes [sizeIdx] != null ) {			
				return edgeTexes [sizeIdx];
			}
		}
	
		//create gridTexture
		edgeMaterial.mainTexture = PieceFactory.LineTexture;

		float unit = 20f / size;
		// Line thickness is 20/size units times 1.1, clamped to 2..5 and truncated, so size 4
		// gives 5 and size 20 gives 2.
		int edge = (int)Mathf.Clamp ( unit * 1.1f, 2, 5);
						
		GameObject go = new GameObject();						
		MeshFilter mf = go.AddComponent< MeshFilter >();
		
		float width = PieceFactory.pixelScale * size / renderSize * pxScale;
		if ( size == 2 ) width *= 2;
		mf.sharedMesh = PieceFactory.CreateLine ( "M" , width , edge);
		go.AddComponent< MeshRenderer >();
		go.renderer.sharedMaterial = edgeMaterial;				
		go.transform.parent = transform;
		go.transform.localScale = Vector3.one * 20f;
		go.transform.localPosition = new Vector3 (0, 0, 0);

		// The texture side halves as the size index grows: index 0 (size 2) gives 512, index 6
		// (size 10) gives 256 and index 9 (size 20) gives 128.
		int texSize = Mathf.Max( 64 , 512>>(int)(boardSizeToIndex (size) * .3f) );	
		Texture2D tex = new Texture2D ( texSize , texSize , TextureFormat.ARGB32 , true );	

		camera.aspect = 1;
		RenderTextureCamera cam = GetComponent<RenderTextureCamera>();		
		cam.Clear();
		cam.width = texSize;
		cam.height = texSize;
		cam.useMipMap = true;
		cam.BuildTexture2D ( ref tex );

		Object.Destroy ( mf.sharedMesh );
		Object.Destroy ( go );

		if ( cache )
			edgeTexes [sizeIdx] = tex;
		return tex;
	}

}
