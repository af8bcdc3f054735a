/*
 * Holds the import options that FJImportDialog edits, stored as JSON under snake_case keys.
 * ImportParameters is left out of serialization and is set at runtime. LoadFromJsonFile falls back
 * to default values (zero threshold, false flags, null root name) when the file is missing, and
 * also after showing the error when reading or parsing fails.
 */
using WELBETOR.Plugins.Intergration.EvdaRen.Importer;
using Newtonsoft.Json;
using System;
using System.IO;

namespace WELBETOR.Plugins.Intergration.EvdaRen
{
	/// <summary>
	/// Being a struct, each assignment copies it, so setting ImportParameters on one copy leaves
	/// other copies unchanged.
	/// </summary>
	public struct FJSettings
	{
		[JsonIgnore]
		public FJImportParameters ImportParameters { get; set; }

		[JsonProperty("identical_threshold")]
		public double IdenticalCoordinatesDistanceThreshold { get; set; }

		[JsonProperty("remove_dublicate_nodes")]
		public bool RemoveDublicateCoordinateNodes { get; set; }

		[JsonProperty("convert_layers_to_folders")]
		public bool ConvertLayerStructureToFolderStructure { get; set; }

		[JsonProperty("layer_root_name")]
		public string LayerStructureRootName { get; set; }

		public static FJSettings LoadFromJsonFile(string file)
		{
			if (!File.Exists(file))
			{
				return default(FJSettings);
			}

			try
			{
				return JsonConvert.DeserializeObject<FJSettings>(File.ReadAllText(file));
			}
			catch (Exception ex)
			{
				ex.ShowMessage();
				return default(FJSettings);
			}
		}

		public void SaveToJsonFile(string file)
		{
			var serialized = JsonConvert.SerializeObject(this, Formatting.Indented);
			File.WriteAllText(file, serialized);
		}
	}
}
