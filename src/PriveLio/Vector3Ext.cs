using UnityEngine;

namespace PriveLio
{
	public static class Vector3Ext
	{
		/// <summary>
		/// Turns v about the z axis by degrees, counterclockwise for positive angles (x right, y up);
		/// z is kept. RotateZ((1, 0, 0), 90) gives (0, 1, 0).
		/// </summary>
		public static Vector3 RotateZ(Vector3 v, float degrees)
		{
			float rad = degrees * Mathf.Deg2Rad;
			float cos = Mathf.Cos(rad);
			float sin = Mathf.Sin(rad);
			return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, v.z);
		}
	}
}
