/*
 * Sets up and draws one puzzle piece. The piece knows its grid index, board size, texture and a
 * four-letter side pattern. SetData must run before SetPattern or BuildCache, which read Pattern,
 * index and boardSize. SetPattern takes shared meshes from PieceFactory, scales the piece and maps
 * its cell of the image onto it. BuildCache swaps all that for a single textured quad whose sides
 * are pushed out or in by the pattern. FadeOut disables input and tweens every renderer to
 * transparent.
 */
using System;
using PriveLio;
using PriveLio.Diagnostics;
using Holoville.HOTween;
using UnityEngine;
using Random = UnityEngine.Random;

public class PieceHandler : MonoBehaviour, IHandlerBase, IWidget
{
	public BoxCollider pieceCollider;
	public MeshFilter filter;
	public GameObject shadow;
	public GameObject edge;
	public GameObject cache;

    public bool IsConnectedUp { get; set; }

    public bool IsConnectedRight { get; set; }

	public bool IsConnectedDown { get; set; }

	public bool IsConnectedLeft { get; set; }

    private int index;
	public int Index { get { return index; } }

	public bool IsSetPutPos { get; set; }

	public bool IsEdge { get; set; }

	public string Pattern { get; set; }

	/// <summary>
	/// The side accessors read one character each from Pattern, in up, right, down, left order;
	/// they need Pattern to have at least four characters.
	/// </summary>
	public string Up {
		get{
			return Pattern.Substring(0,1);}
	}

	public string Right {
		get{
			return Pattern.Substring(1,1);}
	}

	public string Down {
		get{
			return Pattern.Substring(2,1);}
	}

	public string Left {
		get{
			return Pattern.Substring(3,1);}
	}

	private int boardSize;

	private Texture2D tex;

	public void SetData(int _index, int _boardSize, string _pattern, Texture2D _tex)
    {
        this.index = _index;
        this.boardSize = _boardSize;
		this.tex = _tex;

		IsSetPutPos = false;
		// IsEdge depends only on index and boardSize, so it can be set before Pattern.
		this.IsEdge = IsEdgePiece();
		this.Pattern = _pattern;
		InitConnected();

        DoDataExchange();

		this.gameObject.name = "P" + this.index + "_" + this.Pattern;
    }

    public void DoDataExchange()
    {
        
    }

	public void SetPattern()
	{
		// For example, boardSize 10 gives 1.85. The same value is the factory size, which fixes
		// the cache key and edge width, and the piece's scale.
		var line_width = 18.5f / boardSize;

		var entry = PieceFactory.Create(this.Pattern, line_width);
		this.filter.sharedMesh = entry.piece;
		this.edge.renderer.sharedMaterial.mainTexture = PieceFactory.LineTexture;
		this.edge.GetComponent<MeshFilter> ().sharedMesh = entry.edge;
		shadow.GetComponent<MeshFilter> ().sharedMesh = entry.shadow;
		this.transform.localScale = new Vector3 (line_width, line_width, 1);
		SetMesh (this.tex);
	}

	private bool IsEdgePiece()
	{
		if (index / boardSize == 0)
		{
			return true;
		}

		if (index / boardSize == boardSize - 1)
		{
			return true;
		}

		if (index % boardSize == 0)
		{
			return true;
		}

		if (index % boardSize == boardSize - 1)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// A side on the board's border has no neighbour, so it starts out counted as connected; index
	/// &lt; boardSize is the top row.
	/// </summary>
	private void InitConnected()
	{
		if (index < boardSize)
		{
			IsConnectedUp = true;
		}
		else
		{
			IsConnectedUp = false;
		}

		if (index % boardSize == boardSize - 1)
		{
			IsConnectedRight = true;
		}
		else
		{
			IsConnectedRight = false;
		}

		if (index / boardSize == boardSize - 1)
		{
			IsConnectedDown = true;
		}
		else
		{
			IsConnectedDown = false;
		}

		if (index % boardSize == 0)
		{
			IsConnectedLeft = true;
		}
		else
		{
			IsConnectedLeft = false;
		}
	}

	/// <summary>
	/// Texture rows count up from the bottom, so the row is flipped. For example, boardSize 4 and
	/// index 5 are column 1, row 1, giving offset (0.25, 0.5). Reading renderer.material makes a
	/// per-renderer copy of the shared material in Unity. The shared texture and scale are set
	/// first, so the copy keeps them while the offset stays per piece.
	/// </summary>
	private void SetMesh(Texture2D tex)
	{
		this.renderer.sharedMaterial.mainTexture = tex;
		this.renderer.sharedMaterial.mainTextureScale = Vector2.one*(1f/boardSize);

		var f = 1f / boardSize;
			this.renderer.material.mainTextureOffset = new Vector2 (index % boardSize * f, (boardSize-(index / boardSize)-1) * f);
	}

	/// <summary>
	/// Every tween starts from the main material's colour with alpha 0, so all four renderers end
	/// with that colour.
	/// </summary>
	public void FadeOut()
	{
		this.pieceCollider.enabled = false;
		// Finishing earlier tweens first means the fade starts from their final values.
		HOTween.Complete (this.renderer.material);
		HOTween.Complete (this.shadow.renderer.material);
		HOTween.Complete (this.edge.renderer.material);
		HOTween.Complete (this.cache.renderer.material);

		var color = this.renderer.material.color;
		color.a = 0;
		HOTween.To(this.renderer.material, 0.7f, new TweenParms().Prop("color", color));
		HOTween.To(this.shadow.renderer.material, 0.7f, new TweenParms().Prop("color", color));
		HOTween.To(this.edge.renderer.material, 0.7f, new TweenParms().Prop("color", color));
		HOTween.To(this.cache.renderer.material, 0.7f, new TweenParms().Prop("color", color));
	}

	/// <summary>
	/// The quad's vertices run bottom-left, top-left, bottom-right, top-right, and the UVs cover
	/// this piece's cell. For example, boardSize 4 gives unit 0.25.
	/// </summary>
	public void BuildCache(Texture2D cacheTex)
	{
		var cube = new Mesh();
		var vertices = new[]
		{
			new Vector3(-0.5f, -0.5f, 0),new Vector3(-0.5f, 0.5f, 0),
			new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0),
		};
		var unit = 1.0f/boardSize;
		var fx = index%boardSize*unit;
		var fy = (boardSize-(index/boardSize)-1)*unit;
		var uv = new[]
		{
			new Vector2(fx, fy), new Vector2(fx, fy+unit),
			new Vector2(fx+unit, fy), new Vector2(fx+unit, fy+unit),
		};

		// Rows are the up, right, down and left sides, each naming the two vertices on that side.
		var linkIdx = new[,]
		{
			{1,3},
			{2,3},
			{0,2},
			{0,1},
		};
		var skirtBrow = 0.05f;

        
		var forward = new[]
		{
			Vector3.up*skirtBrow, 
            Vector3.right*skirtBrow, 
            -Vector3.up*skirtBrow, 
            -Vector3.right*skirtBrow
		};

		for(int i = 0; i < 4; i++)
		{
			var c = Pattern[i];
			switch (c)
			{
				// 'M' pushes that side out by 0.05, and its UVs by 0.05*unit, so the texture stays
				// aligned. For example, an 'M' on the up side raises the top vertices from y 0.5
				// to 0.55.
				case 'M':
				{
					vertices[linkIdx[i, 0]]+=forward[i];
					vertices[linkIdx[i, 1]]+=forward[i];
					uv[linkIdx[i, 0]]+=new Vector2(forward[i].x, forward[i].y)*unit;
					uv[linkIdx[i, 1]]+=new Vector2(forward[i].x, forward[i].y)*unit;
					break;
				}
				// 'F' pulls the side inward by the same amount; 'P' leaves the side flat.
				case 'F':
				{
					vertices[linkIdx[i, 0]]-=forward[i];
					vertices[linkIdx[i, 1]]-=forward[i];
					uv[linkIdx[i, 0]]+=new Vector2(-forward[i].x, -forward[i].y)*unit;
					uv[linkIdx[i, 1]]+=new Vector2(-forward[i].x, -forward[i].y)*unit;
					break;
				}
			}
		}
		cube.vertices = vertices;
		cube.uv = uv;
		cube.triangles = new int[]
		{
			0,1,3,
			0,3,2,
		};
		cube.RecalculateBounds();
		cache.renderer.sharedMaterial.mainTexture = cacheTex;
		cache.GetComponent<MeshFilter>().sharedMesh = cube;
		// The quad draws in place of the piece mesh, edge and shadow, which are all hidden.
		edge.SetActive(false);
		shadow.SetActive(false);
		renderer.enabled = false;
	}
}
