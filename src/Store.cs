/*
 * Loads game content from a base folder into the shared lookups below: strings first, then data
 * files holding object specs, staff, sounds and parameters, then map saves and map images. Each
 * content kind has two methods. A Read method scans one subfolder, parses it with Json.NET,
 * reports each failing file through a callback and still returns whatever parsed. A Store method
 * merges that result into the collections, and the private Load wrappers join the two with
 * PostError as the callback. PostProcessData must follow loading, because it indexes specs by tag
 * and menu button and builds the menu tag order from them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using System.Linq;

public class Store
{
	/// <summary>
	/// Created in LoadVanillaData before any data file is read; LoadParameters then merges each
	/// file's set fields over it.
	/// </summary>
	public Parameters parameters;

	public Dictionary<string, ObjectSpec> allObjectSpecs = new Dictionary<string, ObjectSpec>();
	public AutoDictionary<string, HashSet<ObjectSpec>> specsByTag = new AutoDictionary<string, HashSet<ObjectSpec>>();
	public AutoDictionary<string, HashSet<ObjectSpec>> specsByMenuButton = new AutoDictionary<string, HashSet<ObjectSpec>>();
	private AutoPrimitiveDictionary<string, int> menuTagOrder = new AutoPrimitiveDictionary<string, int>();
	/// <summary>
	/// Menu tags of specs whose menu button has an entry in parameters.tagCategories that does not
	/// list them. A tag is added once per such spec, so repeats occur, and GenerateMenuOrder then
	/// gives it the number of its last repeat.
	/// </summary>
	private List<string> extraMenuTags = new List<string>();
	public Dictionary<string, StaffDesign> staffById = new Dictionary<string, StaffDesign>();
	public List<StaffDesign> staffList = new List<StaffDesign>();
	public List<AudioClipData> soundList = new List<AudioClipData>();
	public Dictionary<string, AudioClipData> soundById = new Dictionary<string, AudioClipData>();
	public List<string> vanillaMaps = new List<string>();
	public List<string> customMaps = new List<string>();
	public Dictionary<string, string> mapImages = new Dictionary<string, string>();

	private string lastFile = string.Empty;

	public Store()
	{
	}

	/// <summary>
	/// Strings load first so that the language picked by DetectLanguage has its text. Parameters
	/// must exist before LoadDataFromPath, because LoadParameters writes into it rather than
	/// creating it.
	/// </summary>
	public void LoadVanillaData()
	{
		Debug.Log("Loading vanilla game data.");

		LoadStringsFromPath(Backbone.GAME_DATA_PATH);

		GlobalSave.instance.DetectLanguage();

		SS.SetLanguage(GlobalSave.instance.language, false);

		culture = new System.Globalization.CultureInfo("en-US");

		// Pattern 1 puts the minus sign before the currency symbol, so -5 formats as -$5.00.
		culture.NumberFormat.CurrencyNegativePattern = 1;

		this.parameters = new Parameters();

		LoadDataFromPath(Backbone.GAME_DATA_PATH);

		LoadMapsFromPath(Backbone.GAME_DATA_PATH);

		LoadMapImagesFromPath(Backbone.GAME_DATA_PATH);
	}

	public void ClearStore()
	{
		Debug.Log("Clearing all game data.");

		SS.Clear();

		allObjectSpecs.Clear();
		specsByTag.Clear();
		specsByMenuButton.Clear();
		menuTagOrder.Clear();
		extraMenuTags.Clear();
		staffById.Clear();
		staffList.Clear();
		vanillaMaps.Clear();
		customMaps.Clear();
		mapImages.Clear();
	}

	public IEnumerator PostProcessData()
	{
		Backbone.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("postProcessingData"));

		// Yielding twice gives Unity two frames to draw the loading text before the blocking work
		// below. PostProcess must run first, because it fills extraMenuTags, which
		// GenerateMenuOrder ranks.
		yield return null;
		yield return null;

		PostProcess();
		UpdateSearchTags();
		GenerateMenuOrder();
	}

	private void LoadDataFromPath(string basePath)
	{
		StoreDataFiles(ReadDataFromPath(basePath, new System.Action<Exception>(PostError)));
	}

	/// <summary>
	/// Files apply in list order. A later spec whose id is already present replaces the earlier one
	/// in the dictionary, while the staff and sound lists keep both copies.
	/// </summary>
	public void StoreDataFiles(List<DataFile> dataFiles)
	{
		foreach (var d in dataFiles)
		{
			LoadSpecs(d.objects, allObjectSpecs);
			LoadSpecs(d.staff, staffById, staffList);
			LoadSpecs(d.sounds, soundById, soundList);
			LoadParameters(d.parameters);
		}
	}

	/// <summary>
	/// basePath is joined directly to "Data", so it needs a trailing separator. Only files directly
	/// in that folder that end in .data are read. A file that fails is reported and skipped, and a
	/// failure while listing the folder is reported once, returning what was parsed so far.
	/// </summary>
	public List<DataFile> ReadDataFromPath(string basePath, System.Action<Exception> onException)
	{
		lastFile = basePath;

		Debug.Log("Load data from path: " + basePath);

		string dataPath = basePath + "Data";

		List<DataFile> dataFiles = new();

		try
		{
			if (Directory.Exists(dataPath))
			{
				foreach (var f in Directory.GetFiles(dataPath))
				{
					lastFile = f;

					if (f.Substring(f.Length - 5) == ".data")
					{
						try
						{
							DataFile data = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(f));
							// Set before the Add, so an empty file (null) fails here and is left
							// out of the list.
							data.fileName = f.TrimBeforeFinalSlash();
							dataFiles.Add(data);
						}
						catch (Exception ex)
						{
							onException(new System.Exception("Error encountered reading file: " + f.TrimBeforeFinalSlash() + "\n" + ex.Message));
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			onException(new System.Exception("Error encountered reading data files. \n" + ex.Message));
		}

		return dataFiles;
	}


	private void LoadStringsFromPath(string basePath)
	{
		StoreStrings(ReadStringsFromPath(basePath, new System.Action<Exception>(PostError)));
	}

	public void StoreStrings(List<StringFileLanguageCode> strings)
	{
		foreach (var s in strings)
		{
			SS.AddStrings(s.stringFile, s.twoLetterCode);
		}
	}

	public class StringFileLanguageCode
	{
		public StringFile stringFile;
		public string twoLetterCode;
	}

	public List<StringFileLanguageCode> ReadStringsFromPath(string basePath, System.Action<Exception> onException)
	{
		lastFile = basePath;

		Debug.Log("Load strings from path: " + basePath);

		string stringsPath = basePath + "Strings";

		List<StringFileLanguageCode> sfs = new();

		try
		{
			if (Directory.Exists(stringsPath))
			{
				foreach (var f in Directory.GetDirectories(stringsPath))
				{
					var twoLetterCode = f.End(2);

					foreach (var s in Directory.GetFiles(f))
					{
						lastFile = s;

						if (s.Substring(s.Length - 5) == ".json")
						{
							try
							{
								StringFile sf = JsonConvert.DeserializeObject<StringFile>(File.ReadAllText(s));

								sf.fileName = s.TrimBeforeFinalSlash();

								sfs.Add(new StringFileLanguageCode { stringFile = sf, twoLetterCode = twoLetterCode});
							}
							catch (Exception ex)
							{
								onException(new System.Exception("Error encountered reading string file: " + s.TrimBeforeFinalSlash() + "\n" + ex.Message));
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			onException(new System.Exception("Error encountered reading string files. \n" + ex.Message));
		}

		return sfs;
	}

	/// <summary>
	/// Shows a short notice on the loading screen when one exists, and logs the full exception
	/// wrapped with lastFile as context.
	/// </summary>
	private void PostError(Exception e)
	{
		if (Backbone.instance.loadingScreen != null)
		{
			Backbone.instance.loadingScreen.AddLoadingTextThreadSafe("Error loading file: " + "{0}. See log for error message.".Insert(lastFile));
		}

		Debug.LogException(new System.Exception("Error loading file: " + "{0}.".Insert(lastFile), e));
	}

	/// <summary>
	/// Null input adds nothing. Ids come from GetId, and a repeated id leaves the last item in
	/// dict.
	/// </summary>
	private void LoadSpecs<T>(List<T> array, Dictionary<string, T> dict, List<T> list = null) where T : ISpec
	{
		if (array != null)
		{
			foreach (var o in array)
			{
				dict[o.GetId()] = o;
			}

			if (list != null)
			{
				list.AddRange(array);
			}
		}
	}

	private void PostProcess()
	{
		try
		{
			// Iterates a copy of the values, so the loop is unaffected if the dictionary changes
			// during Load. Any exception from a spec or a staff design is reported and rethrown
			// wrapped, which ends post-processing.
			foreach (var os in new List<ObjectSpec>(allObjectSpecs.Values))
			{
				PostProcessSingle(os);
			}

			foreach (var s in staffList)
			{
				s.Load();
			}
		}
		catch (Exception ex)
		{
			if (Backbone.instance.loadingScreen != null)
			{
				Backbone.instance.loadingScreen.AddLoadingTextThreadSafe("Error post-processing data. See log for error message.");
			}
			throw new System.Exception("Error post-processing data.", innerException: ex);
		}
	}

	/// <summary>
	/// Example: tagCategories maps button B to [a, b]. A spec on B with menuTag c adds c to
	/// extraMenuTags. If B has no entry at all, c is neither listed nor extra, so GenerateMenuOrder
	/// never numbers it.
	/// </summary>
	public void PostProcessSingle(ObjectSpec os)
	{
		os.Load();

		if (os.tags != null)
		{
			for (int j = 0; j < os.tags.Count; j++)
			{
				this.specsByTag[os.tags[j]].Add(os);
			}
		}

		if (os.menuButton != null)
		{
			this.specsByMenuButton[os.menuButton].Add(os);

			if (parameters.tagCategories.ContainsKey(os.menuButton) && !parameters.tagCategories[os.menuButton].Contains(os.menuTag))
			{
				extraMenuTags.Add(os.menuTag);
			}
		}
	}

	/// <summary>
	/// Numbers tags consecutively from 0, in the order tagCategories enumerates, and then numbers
	/// the extra tags after them. Example: {B1: [a, b], B2: [c]} plus extra [d] gives a=0, b=1,
	/// c=2, d=3. A tag listed twice keeps its later number.
	/// </summary>
	private void GenerateMenuOrder()
	{
		int order = 0;

		foreach (var t in parameters.tagCategories)
		{
			foreach (var v in t.Value)
			{
				menuTagOrder[v] = order;
				order++;
			}
		}

		foreach (var t in extraMenuTags)
		{
			menuTagOrder[t] = order;
			order++;
		}
	}

	private void LoadMapsFromPath(string basePath)
	{
		StoreMaps(ReadMapsFromPath(basePath, new System.Action<Exception>(PostError)), true, false);
	}

	public void StoreMaps(List<string> mapPaths, bool vanilla, bool custom)
	{
		foreach (var m in mapPaths)
		{
			if (vanilla)
			{
				vanillaMaps.Add(m);
			}
			else if (custom)
			{
				customMaps.Add(m);
			}
		}
	}

	public List<string> ReadMapsFromPath(string basePath, System.Action<Exception> onException)
	{
		lastFile = basePath;

		Debug.Log("Load maps from path: " + basePath);

		string dataPath = basePath + "Maps";

		List<string> mapPaths = new();

		try
		{
			if (Directory.Exists(dataPath))
			{
				foreach (var f in Directory.GetFiles(dataPath))
				{
					lastFile = f;

					if (f.End(4) == ".sav")
					{
						// A .sav file is listed only if its text deserializes as a DataFile; the
						// parsed object is discarded and only the path is returned.
						try
						{
							DataFile data = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(f));
							mapPaths.Add(f);
						}
						catch (Exception ex)
						{
							onException(new System.Exception("Error encountered reading map file: " + f.TrimBeforeFinalSlash() + "\n" + ex.Message));
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			onException(new System.Exception("Error encountered reading map files. \n" + ex.Message));
		}

		return mapPaths;
	}

	private void LoadMapImagesFromPath(string basePath)
	{
		StoreMapImages(ReadMapImagesFromPath(basePath, new System.Action<Exception>(PostError)));
	}

	public void StoreMapImages(List<KeyValuePair<string, string>> mapImages)
	{
		foreach (var m in mapImages)
		{
			this.mapImages[m.Key] = m.Value;
		}
	}

	public List<KeyValuePair<string, string>> ReadMapImagesFromPath(string basePath, System.Action<Exception> onException)
	{
		lastFile = basePath;

		Debug.Log("Load map imags from path: " + basePath);

		string dataPath = basePath + "Maps";

		List<KeyValuePair<string, string>> mapIamgePaths = new();

		try
		{
			if (Directory.Exists(dataPath))
			{
				foreach (var f in Directory.GetFiles(dataPath))
				{
					lastFile = f;

					if (f.End(4) == ".png")
					{
						try
						{
							// Keyed by the file name without its folder, passed through
							// TrimEnd(4). StoreMapImages lets a later entry with the same key
							// overwrite an earlier one.
							mapIamgePaths.Add(new KeyValuePair<string, string>(f.TrimBeforeFinalSlash().TrimEnd(4), f));
						}
						catch (Exception ex)
						{
							onException(new System.Exception("Error encountered reading map image file: " + f.TrimBeforeFinalSlash() + "\n" + ex.Message));
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			onException(new System.Exception("Error encountered reading map image files. \n" + ex.Message));
		}

		return mapIamgePaths;
	}

	/// <summary>
	/// Returns a new set holding the union, so callers cannot alter the index through it. At least
	/// one tag is required; an empty argument list fails on tags[0].
	/// </summary>
	internal IEnumerable<ObjectSpec> GetSpecsWithTag(params string[] tags)
	{
		var ret = new HashSet<ObjectSpec>(specsByTag[tags[0]]);
		for (int i = 1; i < tags.Length; i++)
		{
			ret.UnionWith(specsByTag[tags[i]]);
		}
		return ret;
	}

	internal HashSet<ObjectSpec> GetSpecsWithMenuButton(string menuButton)
	{
		return specsByMenuButton[menuButton];
	}

	internal int GetMenuTagOrder(string menuTag)
	{
		if (menuTag == null)
		{
			// A null tag gets 9999999, which is above any number GenerateMenuOrder assigns unless
			// that many tags exist.
			return 9999999;
		}

		return menuTagOrder[menuTag];
	}

	internal StaffDesign GetStaffById(string id)
	{
		return staffById[id];
	}

	/// <summary>
	/// Copies each public field of the loaded parameters whose value IsDefault rejects. Dictionary
	/// fields merge key by key: current {a:1, b:2} with loaded {b:5, c:3} becomes {a:1, b:5, c:3}.
	/// If the current dictionary is null, the loaded instance itself is stored. Every other field,
	/// lists included, is replaced outright.
	/// </summary>
	private void LoadParameters(Parameters thisParameters)
	{
		if (thisParameters != null)
		{
			foreach (var f in thisParameters.GetType().GetFields())
			{
				if (!f.GetValue(thisParameters).IsDefault())
				{
					object loaded = f.GetValue(thisParameters);

					if (loaded is IDictionary)
					{
						var loadedDict = loaded as IDictionary;
						var currentDict = (IDictionary)f.GetValue(parameters);

						if (currentDict == null)
						{
							f.SetValue(parameters, loaded);
						}
						else
						{
							foreach (var k in loadedDict.Keys)
							{
								currentDict[k] = loadedDict[k];
							}
						}
					}
					else
					{
						f.SetValue(parameters, f.GetValue(thisParameters));
					}
				}
			}
		}
	}

	/// <summary>
	/// Rereads only sounds and parameters from the vanilla Data folder, merging the parameters over
	/// the current ones again. Exceptions from reading or parsing are not caught here and reach the
	/// caller.
	/// </summary>
	public void ReloadSoundData()
	{
		this.soundList.Clear();
		this.soundById.Clear();

		foreach (var filePath in Directory.GetFiles(Backbone.GAME_DATA_PATH + "Data"))
		{
			if (filePath.Substring(filePath.Length - 5) == ".data")
			{
				DataFile data = JsonConvert.DeserializeObject<DataFile>(File.ReadAllText(filePath));

				this.LoadSpecs(data.sounds, soundById, soundList);

				LoadParameters(data.parameters);
			}
		}
	}

	System.Globalization.CultureInfo culture;

	internal IFormatProvider GetCulture()
	{
		return culture;
	}

	internal void UpdateSearchTags()
	{
		foreach (var o in allObjectSpecs.Values)
		{
			if (o.GetMenuTag() != null)
			{
				o.UpdateSearchTags();
			}
		}
	}
}
