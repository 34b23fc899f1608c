/*
 * Loads FBX models from the game data folder into a store keyed by model id, then hands that store
 * to the mesh store to build texture atlases. LoadVanillaFBX sets the debug flags and runs
 * LoadFBXFilesIn, which fills a list through ReadFBXFilesIn and then writes it into the dictionary
 * with StoreModels. ReadFBXFilesIn walks the Models tree for .fbx and .tc3d files and lets
 * FBXCache load cached models first, passing it both lists and an id-to-path mapping. It then
 * parses each listed .fbx file in a thread-pool job, caching and collecting every success.
 * TransferDataToMeshStore reads the dictionary, so it belongs after loading, and ClearStore
 * empties it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace ZalsaRix.Fbx
{
    public class FBXImporter
    {
        /// <summary>
        /// Static, so shared by every instance; LoadVanillaFBX and TransferDataToMeshStore both
        /// overwrite it.
        /// </summary>
        public static bool DEBUG = false;
        /// <summary>
        /// Log also prints when its modelName argument equals this value, but the Log calls in
        /// ImportFBX pass no name, so only DEBUG enables them.
        /// </summary>
        public static string DebugModel = null;
        
        /// <summary>
        /// The lazy capture stops at the first closing brace followed by optional newlines and the
        /// "; Object connections" comment line, so files without that exact marker fail to match.
        /// </summary>
        private const string OBJECT_ARRAY_REGEX = @"Objects:\s*{([\s\S]*?)}\n*; Object connections";
        /// <summary>
        /// Lazy matching ends at the first closing brace, so any nested brace inside the block
        /// would cut the match short.
        /// </summary>
        private const string CONNECTIONS_REGEX = @"Connections:\s*{([\s\S]*?)}";
        
        /// <summary>
        /// A later model with an id already present replaces the earlier one in StoreModels.
        /// </summary>
        private Dictionary<string, FBXModel> FBXModelById;
        private FBXCache fbxCache;
        public float normalTolerance;

        public FBXImporter(float normalTolerance)
        {
            this.normalTolerance = normalTolerance;

            FBXModelById = new Dictionary<string, FBXModel>();
            fbxCache = new FBXCache();
        }

        public static void Log(string s, string modelName = null)
        {
            if (DEBUG || (DebugModel != null && modelName == DebugModel))
            {
                Debug.Log(s);
            }
        }

        public IEnumerator LoadVanillaFBX(bool debug = false, string debugModel = null)
        {
            ThreadProfiler.StartProfile("Loading fbx files");
            
            Debug.Log("Loading FBX files...");
            DEBUG = debug;
            DebugModel = debugModel;
            yield return LoadFBXFilesIn(Backbone.GAME_DATA_PATH);
            
            ThreadProfiler.StopProfile("Loading fbx files");
        }

        IEnumerator LoadFBXFilesIn(string basePath)
        {
            // The capacity is only an initial size; the list grows past it.
            List<FBXModel> loadedModels = new List<FBXModel>(402);
            
            yield return ReadFBXFilesIn(basePath,loadedModels, delegate(Exception e)
            {
                Debug.LogException(e);
            });
            StoreModels(loadedModels);
        }

        public IEnumerator ReadFBXFilesIn(string basePath, List<FBXModel> loadedModels, Action<Exception> onException)
        {
            List<string> fbxFiles = new List<string>();
            List<string> cachedModelFiles = new List<string>();
            List<string> directories = new List<string>();

            string modelPath = basePath + "Models/";
            string cachePath = basePath + "Models/tc3d";
            
            try
            {
                if (Directory.Exists(modelPath))
                {
                    directories.Add(modelPath);
                    // Count is read again on each pass, so subdirectories appended here are
                    // visited later, giving a breadth-first walk of the whole tree.
                    for (int counter = 0; counter < directories.Count; counter++)
                    {
                        directories.AddRange(Directory.GetDirectories(directories[counter]));
                        fbxFiles.AddRange(Directory.GetFiles(directories[counter], "*.fbx"));
                        cachedModelFiles.AddRange(Directory.GetFiles(directories[counter], "*.tc3d"));
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is reported, but loading goes on with whatever file lists were
                // gathered before it.
                onException(new Exception($"Error encountered reading model files. \n" + ex.Message));
            }

            Dictionary<string, string> overwriteMapping = new Dictionary<string, string>();
            
            yield return fbxCache.LoadCachedModelFiles(cachedModelFiles, fbxFiles,loadedModels,overwriteMapping, onException);
            
            JobSet<FBXModelLoadData> loadJobSet = new JobSet<FBXModelLoadData>();

            foreach (var file in fbxFiles)
            {
                // Each job captures its own file, since a foreach variable is scoped per
                // iteration.
                loadJobSet.Add(Job<FBXModelLoadData>.Create(() =>
                {
                    try
                    {
                        var model = ImportFBX(file);
                        SingletonPrefab<Backbone>.instance.loadingScreen.AddLoadingTextThreadSafe(SS.Get("loading") + ": " + model.id);
                        return new FBXModelLoadData() {model = model, result = FBXModelLoadData.Result.success};
                    }
                    catch (Exception e)
                    {
                        Exception processedException = new Exception($"Error loading: {file}" + "\n" + e.Message,e);
                        onException(processedException);
                        Debug.LogException(processedException);
                        // An error result carries no model and is skipped when results are
                        // collected.
                        return new FBXModelLoadData() {result = FBXModelLoadData.Result.error};
                    }
                }));
            }

            loadJobSet.DoJobsOnThreadPool();
            
            // Yielding lets the coroutine resume only after every job has finished.
            yield return loadJobSet.WaitUntilFinished();

            foreach (var loadedModel in loadJobSet.GetResults())
            {
                if (loadedModel.result == FBXModelLoadData.Result.success)
                {
                    // An id mapped during cache loading is recached at that path; any other model
                    // goes to the default tc3d folder.
                    if (overwriteMapping.TryGetValue(loadedModel.model.id, out var value))
                    {
                        fbxCache.CacheModel(loadedModel.model, value);
                    }
                    else
                    {
                        fbxCache.CacheModel(loadedModel.model, cachePath);    
                    }
                    
                    loadedModels.Add(loadedModel.model);
                }
            }
        }
        public void StoreModels(List<FBXModel> list)
        {            
            foreach (var model in list)
            {
                FBXModelById[model.id] = model;
            }
        }
        public FBXModel ImportFBX(string path)
        {
            Log("Loading FBX at: " + path);
            
            // folderPath is the path minus the model name and four more characters; for
            // "Models/Props/Crate.fbx" the name "Crate" gives length 22 - 5 - 4 = 13, which is
            // "Models/Props/".
            string modelName = path.TrimBeforeFinalSlash().TrimEnd(4);
            string folderPath = path.Substring(0, path.Length - modelName.Length - 4);
            
            Log("modelName = " + modelName);
            Log("folderPath = " + folderPath);

            string fbxString;
            long lastWriteTime = 0;
            try
            {
                fbxString = File.ReadAllText(path);
                lastWriteTime = new FileInfo(path).LastWriteTime.ToFileTime();
            }
            catch (Exception e)
            {
                throw new Exception($"Could not read file at: {path}" + "\n" + e.ToString());
            }
            
            // Always true here, so objects, connections and animations are always loaded.
            bool loadAnimation = true;
            
            string objectArrayString = GetObjectArrayString(fbxString, modelName);
            string connectionsString = GetConnectionsString(fbxString, modelName);
            
            FBXModel fbxModel = new FBXModel(modelName,lastWriteTime);

            fbxModel.LoadObjects(objectArrayString, folderPath,loadAnimation);
            fbxModel.LoadConnections(connectionsString,loadAnimation);

            // A sidecar file with the same base name holds a JSON map of string keys to ints;
            // without it CacheAnimations gets null.
            string dataFile = path.Substring(0, path.Length - 4) + ".data";
            Dictionary<string, int> bindSets = null;
            
            if (File.Exists(dataFile))
            {
                bindSets = JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(dataFile));
            }
            fbxModel.CacheAnimations(bindSets);
            
            return fbxModel;
        }
        public IEnumerator TransferDataToMeshStore(bool debug=false)
        {
            DEBUG = debug;

            Log("Creating texture atlas...");
            yield return SingletonPrefab<Backbone>.instance.meshStore.CombineTextures(FBXModelById);
            Log("Number of materials after generating atlases = " + SingletonPrefab<Backbone>.instance.meshStore.materialList.Count);
        }

        public static char[] SLASHES = new char[] {'/','\\'};

        private string GetObjectArrayString(string dataString, string modelName)
        {
            Match match = Regex.Match(dataString, OBJECT_ARRAY_REGEX, RegexOptions.None);
            if (match.Success)
            {
                // Group 0 is the whole match, so the header and the closing marker are included,
                // not only the captured body.
                return match.Groups[0].Value;
            }
            throw new Exception("Could not find Object array in FBX file: " + modelName);
        }

        private string GetConnectionsString(string dataString, string modelName)
        {
            Match match = Regex.Match(dataString, CONNECTIONS_REGEX, RegexOptions.None);
            if (match.Success)
            {
                return match.Groups[0].Value;
            }
            throw new Exception("Could not find Connections in FBX file: " + modelName);
        }
        
        /// <summary>
        /// Deletes the directory from Geometry.GetCachePath with all its contents, if it exists.
        /// </summary>
        internal static void WipeCache()
        {
            Debug.Log("Wiping cache");
            var cachePath = Geometry.GetCachePath(string.Empty);

            if (Directory.Exists(cachePath))
            {
                Directory.Delete(cachePath,true);
            }
        }

        internal void ClearStore()
        {
            FBXModelById.Clear();
        }
    }
}
