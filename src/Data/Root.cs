using System.Text.Json;
using UnityEngine;

namespace Data
{
	/// <summary>
	/// The game's data: the package catalog (Resources "Data/packages"), the options, and what is
	/// being played or bought. Built once by DataContainer.
	/// </summary>
	public class Root
	{
		public Package[] packages;
		public Options.OptionInfo options;
		public Package currentPackage;
		public LevelInfo currentLevel;
		public Package willBuyPackage;

		class Catalog
		{
			public Package[] packages;
		}

		public Root()
		{
			TextAsset asset = Resources.Load("Data/packages") as TextAsset;
			packages = JsonSerializer.Deserialize<Catalog>(asset.text, new JsonSerializerOptions { IncludeFields = true }).packages;
			foreach (Package p in packages)
				p.LoadRecords();

			options = new Options.OptionInfo();
		}

		/// <summary>True when the package's pictures ship in Resources rather than being downloaded.</summary>
		public bool IsInternalImagePack(Package package)
		{
			return package != null && package.isInternal;
		}
	}
}
