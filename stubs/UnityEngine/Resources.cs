// Stand-in for Unity: Resources. Resources.Load(path) reads "Resources/<path>.json" beside the assemblies
// (the asset format of AssetJson.cs); each path is read once and the same asset returned afterwards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public sealed partial class Resources
    {
        static readonly Dictionary<string, Object> sCache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly List<Object> sCreated = new List<Object>();

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (!sCache.TryGetValue(path, out Object asset) || !asset)
            {
                string file = AppContext.BaseDirectory + "Resources/" + path + ".json";
                if (!File.Exists(file)) return null;
                var reader = new AssetReader(other => Load(other));
                try
                {
                    using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
                        asset = reader.Read(doc.RootElement, Path.GetFileName(path), o => sCache[path] = o);
                }
                catch (Exception e) { Debug.LogError("Resources.Load(\"" + path + "\"): " + e.Message); sCache.Remove(path); return null; }
                finally { sCreated.AddRange(reader.created); }
            }
            object picked = asset is GameObject g && systemTypeInstance != typeof(Object) && systemTypeInstance != typeof(GameObject) ? AssetReader.Pick(g, systemTypeInstance, null) : asset;
            return systemTypeInstance.IsInstanceOfType(picked) ? (Object)picked : null;
        }

        /// <summary>
        /// Returns an operation that is already done and unloads nothing, unlike Unity, which
        /// unloads unreferenced assets in the background over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { mIsDone = true, mProgress = 1f }; }

        internal static void ClearCache()
        {
            foreach (Object o in sCreated) Object.DestroyNow(o);
            sCreated.Clear();
            sCache.Clear();
        }
    }
}
