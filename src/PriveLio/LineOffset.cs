namespace PriveLio
{
	/// <summary>
	/// Where BMTool.CreateLineMesh puts the strip relative to its path: Centered straddles the path,
	/// Inner lies wholly on the inside of it (the interior side of a closed path, the right-hand
	/// side of an open one).
	/// </summary>
	public enum LineOffset
	{
		Centered,
		Inner
	}
}
