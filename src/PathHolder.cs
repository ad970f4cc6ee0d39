/*
 * Loads a PathHolder asset from Resources once and exposes its four paths as Vector2 arrays. The
 * paths are stored as flat float arrays of x,y pairs, and currentPathIdx picks which one
 * CurrentPath returns.
 */
using UnityEngine;
using PriveLio.Diagnostics;

public class PathHolder : ScriptableObject {
	private const string assetName = "PathHolder";
	
	public static int currentPathIdx = 0;
	static Vector2[] path0 = new Vector2[] {
		new Vector2( -0.5f, 0.5f),
		new Vector2( 0.5f, 0.5f)
	};
	
	public float[] path1;
	public float[] path2;
	public float[] path3;
	public float[] path4;
	
	static PathHolder instance;
	public static PathHolder Instance {
		get {
			if( instance == null) {
				instance = Resources.Load( assetName, typeof( PathHolder)) as PathHolder;
				Debugger.Assert( instance != null);
			}
			return instance;
		}
	}
		
	public static Vector2[] CurrentPath {
		get {
			// Indexes 0 to 3 map to path1 to path4; any other index asserts and returns null.
			switch( currentPathIdx) {
			case 0:
				return ConvertVec2( Instance.path1);
			case 1:
				return ConvertVec2( Instance.path2);
			case 2:
				return ConvertVec2( Instance.path3);
			case 3:
				return ConvertVec2( Instance.path4);
			default:
				Debugger.Assert( false, "PathHolder.CurrentPath is null, PathIndex : " + currentPathIdx);
				return null;
			}
		}
	}
	
	static Vector2[] ConvertVec2( float[] f) {
		// Pairs are read in order, and an odd trailing value is dropped: {0,1,2,3,4} gives
		// (0,1),(2,3). Each call builds a new array.
		Vector2[] v2 = new Vector2[ f.Length / 2];
		for( int i = 0; i < v2.Length; i++) {
			v2[i] = new Vector2( f[i * 2], f[i * 2 + 1]);
		}
		return v2;
	}
	
	
	public static Vector2[] Path0 {
		get {
			// Returns the same static array every time, so changes made by a caller persist.
			return path0;
		}
	}
	public static Vector2[] Path1 {
		get {
			return ConvertVec2( Instance.path1);
		}
	}
	public static Vector2[] Path2 {
		get {
			return ConvertVec2( Instance.path2);
		}
	}
	public static Vector2[] Path3 {
		get {
			return ConvertVec2( Instance.path3);
		}
	}
	public static Vector2[] Path4 {
		get {
			return ConvertVec2( Instance.path4);
		}
	}
}
