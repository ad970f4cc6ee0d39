/// <summary>
/// Hands out the one game data object. The first read builds it (Data.Root's constructor reads the
/// catalog from Resources and the saved records from PlayerPrefs); later reads return the same one.
/// </summary>
public class DataContainer<T> where T : class, new()
{
	static T data;

	public static T Data
	{
		get
		{
			if (data == null)
				data = new T();
			return data;
		}
	}
}

/// <summary>The non-generic form PuzzleCtrl uses: the same data as DataContainer&lt;Data.Root&gt;.</summary>
public class DataContainer : DataContainer<global::Data.Root> { }
