using System;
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
			public Entry[] packages;
		}

		class Entry
		{
			public int num;
			public string name;
			public string display;
			public string iap;
			public string storeType;
			public bool isPromote;
			public bool isInternal;
			public int levels;
		}

		public Root()
		{
			TextAsset asset = Resources.Load("Data/packages") as TextAsset;
			if (asset == null)
				throw new InvalidOperationException("Resources Data/packages is missing");
			Catalog catalog = JsonSerializer.Deserialize<Catalog>(asset.text, new JsonSerializerOptions { IncludeFields = true });

			packages = new Package[catalog.packages.Length];
			for (int i = 0; i < packages.Length; i++)
			{
				Entry e = catalog.packages[i];
				Package p = new Package
				{
					num = e.num,
					name = e.name,
					display = e.display,
					iap = e.iap,
					storeType = e.storeType,
					isPromote = e.isPromote,
					isInternal = e.isInternal,
				};
				p.LoadRecords(e.levels);
				packages[i] = p;
			}

			options = new Options.OptionInfo();
		}

		/// <summary>True when the package's pictures ship in Resources rather than being downloaded.</summary>
		public bool IsInternalImagePack(Package package)
		{
			return package != null && package.isInternal;
		}
	}
}
