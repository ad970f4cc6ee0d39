/*
 * Builds and caches the meshes for jigsaw pieces, and a separate grid-line mesh. A piece's shape
 * comes from a pattern string with one letter per side ('F', 'M' or 'P'). Create needs
 * SetPixelSizeInWorld to have set a non-zero pixelScale first. It keys its results by the current
 * path index, size and pattern, so repeated calls return the same Mesh objects. For a piece,
 * CreatePiecePointList chains the four side outlines into one closed path, turning each side a
 * further -90 degrees. That path then feeds an edge strip, a shaded shadow strip and a
 * triangulated fill mesh. BuildGridMesh uses none of this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriveLio;
using PriveLio.Diagnostics;
using UnityEngine;

public static class PieceFactory
{
    /// <summary>
    /// Cache of built meshes, keyed by path index, size and pattern; a cached entry shares its Mesh
    /// instances with every caller that asks for the same key.
    /// </summary>
    private static Dictionary<string, PieceEntry> pieceDic = new Dictionary<string, PieceEntry>();
	/// <summary>
	/// Zero until SetPixelSizeInWorld runs; Create asserts it is non-zero because it divides it by
	/// size.
	/// </summary>
	public static float pixelScale = 0f;

	public static void SetPixelSizeInWorld(float _pixelScale)
	{
		Debug.Log("PieceFactory.SetPixelSizeInWorld : " + _pixelScale);
		pixelScale = _pixelScale;
	}

    public struct PieceEntry
    {
        public Mesh piece;
        public Mesh edge;
        public Mesh shadow;
        public PieceEntry(Mesh p, Mesh e, Mesh s)
        {
            piece = p;
            edge = e;
            shadow = s;
        }
    }
    
	static Texture2D lineTexture;
	/// <summary>
	/// Created on first access and reused afterwards: a 1x3 texture whose middle texel is opaque
	/// white and outer texels transparent, so it gives a soft-edged line across the strip's width.
	/// </summary>
	public static Texture2D LineTexture
	{
		get {
			if (lineTexture == null) {
				lineTexture = new Texture2D (1, 3, TextureFormat.ARGB32, false);
				lineTexture.SetPixel (0, 0, new Color (1, 1, 1, 0));
				lineTexture.SetPixel (0, 1, new Color (1, 1, 1, 1));
				lineTexture.SetPixel (0, 2, new Color (1, 1, 1, 0));
				lineTexture.Apply ();
			}
			return lineTexture;
		}
	}

	/// <summary>
	/// Lays the pattern's side outlines side by side along x, unrotated, and turns them into a
	/// centred line mesh of the given width.
	/// </summary>
	public static Mesh CreateLine(string pattern, float width, int seg)
	{
		// CatmullRom
		var temp = CreateLinePointList (pattern, seg);
		var path = new Vector3[temp.Count];
		for (int i = 0; i < path.Length; i++) {
			path[i]=new Vector3(temp[i].x, temp[i].y, 0);
		}
		return BMTool.CreateLineMesh(path, width, 1, false, false, LineOffset.Centered);
	}

	/// <summary>
	/// PieceHandler.SetPattern passes its line width as size. That value sets the edge width, the
	/// shadow width and the sample count, and it is part of the cache key.
	/// </summary>
	public static PieceEntry Create (string pattern, float size) 
	{
		Debugger.Assert (pixelScale != 0);
		var piece = new PieceEntry ();
		// The path index is part of the key so that switching PathHolder's current path builds new
		// meshes instead of returning ones made from the old outline.
		string uniqueKey = PathHolder.currentPathIdx.ToString() + "_" + size.ToString() + "_" + pattern;
		if (pieceDic.ContainsKey (uniqueKey)) {
			return pieceDic [uniqueKey];
		}

		// PieceHandler scales the piece by size, and dividing by size cancels that scale: the edge
		// strip px*3 ends up 3*pixelScale wide in world units.
		float px = pixelScale / size;
		
	    // Sample count comes from size and is clamped to 2..5, then truncated. For example, size
	    // 1.85 gives 2.035, so 2; size 3.08 gives 3.39, so 3; and size 0.925 gives 1.02, which is
	    // clamped up to 2.
	    int seg = (int)Mathf.Clamp(size*1.1f, 2,5);
		
		var temp = CreatePiecePointList (pattern, seg);
		var path = new Vector3[temp.Count];
		for (int i = 0; i < path.Length; i++) {
			path[i]=new Vector3(temp[i].x, temp[i].y, 0);
		}

	    piece.edge = BMTool.CreateLineMesh(path, px*3, 1, false, true, LineOffset.Centered);
		float sdWidth = 0.035f;
		// Larger pieces get half the shadow width: the shadow strip is 0.035*1.9 = 0.0665 wide, or
		// 0.03325 above size 2.32.
		if (size > 2.32f) {
			sdWidth *= 0.5f;
        }

        float[] uvDist = new float[path.Length];

        Vector3 lightDir = new Vector3(-1, 1, 0);
        lightDir.Normalize();
        for (int i = 0; i < path.Length; i++)
        {
            // The path is closed and its last point repeats the first, so the point before index 0
            // is taken from Length - 2, not Length - 1, and the point after the last from 1, not 0.
            int iprev = (i == 0) ? path.Length - 2 : i - 1;
            int inext = (i == path.Length - 1) ? 1 : i + 1;

            Vector3 dir1 = (path[i] - path[iprev]);
            Vector3 dir2 = (path[inext] - path[i]);
            dir1.Normalize();
            dir2.Normalize();

            //edgeVector3 : 이등변삼각형의 높이 벡터
            Vector3 edgeVector3 = (dir1 + dir2).normalized;
            Vector3 outVector3 = edgeVector3;
            outVector3 = Vector3Ext.RotateZ(outVector3, -90);
            outVector3.Normalize();

            // The dot product of two unit vectors lies in [-1, 1], so dist runs from 0, where
            // -outVector3 points along lightDir, to 1, where it points against it. This shades
            // each path point by how its side faces the light from the upper left.
            float dist = (1 - Vector3.Dot(-outVector3, lightDir)) * 0.5f;

            uvDist[i] = dist;
        }

		piece.shadow = BMTool.CreateLineMesh(path, sdWidth*1.9f, 1, false, true, LineOffset.Inner);
	    var shadow_uv = piece.shadow.uv;
	    Color[] colors = new Color[shadow_uv.Length];
        // The indexing assumes the shadow strip has two vertices per path point. Both vertices of
        // a pair get that point's shade in u. The first gets alpha 0 and the second alpha 1, so
        // the shadow fades across its width.
        for (int i = 0; i < uvDist.Length; i++)
        {
            shadow_uv[i*2+0].x = uvDist[i];
            shadow_uv[i*2+1].x = uvDist[i];

            colors[i * 2 + 0] = new Color(1, 1, 1, 0);
            colors[i * 2 + 1] = new Color(1, 1, 1, 1);
        }

	    piece.shadow.colors = colors;
	    piece.shadow.uv = shadow_uv;

        // The closing point that repeats the first is dropped so the triangulated fill has no
        // duplicate vertex; the edge and shadow strips above still use the closed path.
        temp.RemoveAt(temp.Count - 1);
        piece.piece = CreateMesh(temp.ToArray());

		pieceDic.Add (uniqueKey, piece);
		return piece;
	}
	
	/// <summary>
	/// Fills a polygon with triangles from Triangulator. UVs are the positions shifted by 0.5, so
	/// the unit square centred at the origin maps onto 0..1; for example, (-0.5, 0.5) becomes (0,
	/// 1).
	/// </summary>
	static Mesh CreateMesh(Vector2[] v)
	{
		var vertices = new Vector3[v.Length];
        var uv = new Vector2[v.Length];
		for(int i = 0; i < vertices.Length; i++) {
            vertices[i] = new Vector3(v[i].x, v[i].y, 0);
            uv[i] = new Vector2(v[i].x + 0.5f, v[i].y + 0.5f);
		}
		var triangulator = new Triangulator (v);
		var trianglePath = triangulator.Triangulate ();

		Mesh m = new Mesh();
		m.vertices = vertices;
		m.triangles = trianglePath;
		m.uv = uv;
		m.RecalculateBounds();
		return m;
	}

    /// <summary>
    /// Unlike CreatePiecePointList, nothing is rotated here. Each side is shifted right by its
    /// position in the string, and nothing is dropped at the joins.
    /// </summary>
    static List<Vector2> CreateLinePointList(string sign, int sample)
    {
		var data_0 = PathHolder.CurrentPath;
		Debugger.Assert (data_0.Length > 0);
		
		var data_1 = new Vector2[data_0.Length*sample];
		CatmullRom.Interpolate (data_0, out data_1, sample);
		
		// 'F' sides use the outline mirrored about y = 0.5, since y becomes 1 - y, while 'M' sides
		// use it as stored. 'P' uses PathHolder.Path0 without interpolation.
		var rev_data_0 = Array.ConvertAll(data_0, o=>new Vector2(o.x, 1-o.y)).ToArray();
		var rev_data_1 = new Vector2[rev_data_0.Length*sample];
		CatmullRom.Interpolate (rev_data_0, out rev_data_1, sample);		
		
		var data_other = PathHolder.Path0;
        
        var list = new List<Vector2>();

        var newPos = Vector2.zero;
		var dir = Vector2.zero;

		// The sides are centred on x = 0. For four letters the first offset is -1.5, so the sides
		// sit at -1.5, -0.5, 0.5 and 1.5, all at y = -0.5.
		newPos.x = -sign.Length * 0.5f + 0.5f;
		newPos.y = -0.5f;
		dir.x = 1;

		for (int i = 0; i < sign.Length; i++)
		{
			switch (sign[i])
			{
				case 'F':
				{
					list.AddRange(Translate(rev_data_1, newPos + dir * i));
					//rev_data_1={return ram}
					break;
				}
				case 'M':
				{
					list.AddRange(Translate(data_1, newPos + dir * i));
					//data={return dent}
					break;
				}
				case 'P':
				{
					//spot line
					list.AddRange(Translate(data_other, newPos + dir * i));
					break;
				}
			}
		}

		return list;
    }

	/// <summary>
	/// Letters are read in up, right, down, left order. Each side's outline is rotated a further
	/// -90 degrees, so consecutive sides wrap around the piece clockwise and form one closed
	/// outline.
	/// </summary>
	static List<Vector2> CreatePiecePointList(string sign, int sample)
	{
        
        var data_0 = PathHolder.CurrentPath;
	    Debugger.Assert (data_0.Length > 0);
	    
	    var data_1 = new Vector2[data_0.Length*sample];
        CatmullRom.Interpolate (data_0, out data_1, sample);
	    
	    var rev_data_0 = Array.ConvertAll(data_0, o=>new Vector2(o.x, 1-o.y)).ToArray();
	    var rev_data_1 = new Vector2[rev_data_0.Length*sample];
	    CatmullRom.Interpolate (rev_data_0, out rev_data_1, sample);
			                
        
		var data_other = PathHolder.Path0;

        var list = new List<Vector2>();
		var rotateZ = 0.0f;
		foreach (var ch in sign)
		{
			switch (ch)
			{
				case 'F':
				{
				    // After the first side, offset 1 drops each side's first point, which would
				    // otherwise repeat the previous side's last point where they meet.
				    list.AddRange(Rotate(rev_data_1, rotateZ, list.Count == 0 ? 0 : 1));
					//rev_data=return ram
					break;
				}
				case 'M':
				{
                    list.AddRange(Rotate(data_1, rotateZ, list.Count == 0 ? 0 : 1));
					//data=return dent
					break;
				}
				case 'P':
				{
					//spot line
                    list.AddRange(Rotate(data_other, rotateZ, list.Count == 0 ? 0 : 1));
					break;
				}
			}
			// The angle steps through 0, -90, -180 and -270 for the four letters; it advances even
			// for a letter that matches no case.
			rotateZ -= 90.0f;
		}

		return list;
	}
	
	/// <summary>
	/// Standard 2D rotation, dropping the first offset points. At -90 degrees cos is 0 and sin is
	/// -1, so (x, y) becomes (y, -x); for example, (1, 0) becomes (0, -1).
	/// </summary>
	static Vector2[] Rotate(Vector2[] v, float deg, int offset)
	{
	    // Only 0 and 360 skip the work, and they return the input array itself without applying
	    // offset.
	    if (deg == 0 || deg == 360) return v;
	    
		var deg_to_rad = 0.0174532924f;
		var radian = deg_to_rad * deg;
		var cos = Mathf.Cos(radian);
		var sin = Mathf.Sin(radian);

        var asdf = new Vector2[v.Length - offset];

		for (int i = offset; i < v.Length; i++)
		{
			asdf[i - offset].x = v[i].x * cos - v[i].y * sin;
			asdf[i - offset].y = v[i].x * sin + v[i].y * cos;
		}
		return asdf;
	}

	static Vector2[] Translate(Vector2[] v, Vector2 offset)
	{
		var vertices = new Vector2[v.Length];
		for (int i = 0; i < v.Length; i++)
		{
			vertices[i] = v[i] + offset;
		}
		return vertices;
	}

	/// <summary>
	/// Builds one quad per cell along each interior grid line. horiUp and vertRight must be
	/// transposes in shape; the asserts check this. Each flag flips or rotates its quad's UVs, so a
	/// directional line texture can face either way.
	/// </summary>
	public static Mesh BuildGridMesh(bool[,] horiUp, bool[,] vertRight)
	{
		Debugger.Assert (horiUp.GetLength (0) == vertRight.GetLength (1));
		Debugger.Assert (horiUp.GetLength (1) == vertRight.GetLength (0));
		var gridSize = horiUp.GetLength (0);
		// For gridSize 4, unit is 0.25. The horizontal line quads are centred at y = 0.25, 0 and
		// -0.25, the three interior lines of the unit square.
		var unit = 1.0f / gridSize;
		var halfUnit = unit * 0.5f;
		var vertices = new List<Vector3> ();
		var uv = new List<Vector2> ();
		var index = new List<int> ();
		var curPos = new Vector3 (-0.5f + halfUnit, 0.5f - unit, 0f);
		for (int y = 0; y < gridSize - 1; y++) {
			curPos.x = -0.5f + halfUnit;
			for (int x = 0; x < gridSize; x++) {
				var arrayIdx = vertices.Count;
				vertices.Add (curPos + new Vector3 (-halfUnit, halfUnit, 0f));
				vertices.Add (curPos + new Vector3 (-halfUnit, -halfUnit, 0f));
				vertices.Add (curPos + new Vector3 (halfUnit, halfUnit, 0f));
				vertices.Add (curPos + new Vector3 (halfUnit, -halfUnit, 0f));

				// Vertices go top-left, bottom-left, top-right, bottom-right. A false flag swaps
				// v, mirroring the texture vertically.
				if (horiUp [x, y]) {
					uv.Add (new Vector2 (0f, 1f));
					uv.Add (new Vector2 (0f, 0f));
					uv.Add (new Vector2 (1f, 1f));
					uv.Add (new Vector2 (1f, 0f));
				} else {
					uv.Add (new Vector2 (0f, 0f));
					uv.Add (new Vector2 (0f, 1f));
					uv.Add (new Vector2 (1f, 0f));
					uv.Add (new Vector2 (1f, 1f));
				}

				// Two triangles per quad, (0, 2, 1) and (1, 2, 3), share the diagonal from vertex
				// 1 to vertex 2, with the same winding for both.
				index.Add (arrayIdx);
				index.Add (arrayIdx + 2);
				index.Add (arrayIdx + 1);
				index.Add (arrayIdx + 1);
				index.Add (arrayIdx + 2);
				index.Add (arrayIdx + 3);

				curPos.x += unit;
			}
			curPos.y -= unit;
		}


		// The second pass does the vertical interior lines column by column, starting one unit in
		// from the left edge.
		curPos = new Vector3 (-0.5f + unit, 0.5f - halfUnit, 0f);
		for (int x = 0; x < gridSize - 1; x++) {
			curPos.y = 0.5f - halfUnit;
			for (int y = 0; y < gridSize; y++) {
				var arrayIdx = vertices.Count;
				vertices.Add (curPos + new Vector3 (-halfUnit, halfUnit, 0f));
				vertices.Add (curPos + new Vector3 (-halfUnit, -halfUnit, 0f));
				vertices.Add (curPos + new Vector3 (halfUnit, halfUnit, 0f));
				vertices.Add (curPos + new Vector3 (halfUnit, -halfUnit, 0f));

				// Here the flag picks between two UV layouts that differ by a half turn, rather
				// than a mirror.
				if (vertRight [x, y]) {
					uv.Add (new Vector2 (0f, 0f));
					uv.Add (new Vector2 (1f, 0f));
					uv.Add (new Vector2 (0f, 1f));
					uv.Add (new Vector2 (1f, 1f));
				} else {
					uv.Add (new Vector2 (1f, 1f));
					uv.Add (new Vector2 (0f, 1f));
					uv.Add (new Vector2 (1f, 0f));
					uv.Add (new Vector2 (0f, 0f));
				}

				index.Add (arrayIdx);
				index.Add (arrayIdx + 2);
				index.Add (arrayIdx + 1);
				index.Add (arrayIdx + 1);
				index.Add (arrayIdx + 2);
				index.Add (arrayIdx + 3);

				curPos.y -= unit;
			}
			curPos.x += unit;
		}


		var mesh = new Mesh ();
		mesh.vertices = vertices.ToArray();
		mesh.triangles = index.ToArray();
		mesh.uv = uv.ToArray();
		mesh.RecalculateBounds();
		return mesh;
	}
    
}
