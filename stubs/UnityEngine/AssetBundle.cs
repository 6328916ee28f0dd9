// Stand-in for Unity: AssetBundle and AssetBundleRequest. A bundle file is JSON:
// {"mainAsset": "Name" or "Name:ComponentType", "assets": {"Name": <asset>, ...}} (assets as in AssetJson.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public sealed partial class AssetBundle : Object
    {
        internal static readonly List<AssetBundle> sLoaded = new List<AssetBundle>();
        JsonDocument mDoc;
        readonly Dictionary<string, Object> mAssets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        AssetReader mReader;
        string mMain;

        /// <summary>
        /// Reads the file as JSON text, whereas Unity's CreateFromFile opens its binary archive
        /// format, so a bundle built by Unity does not parse here and gives null.
        /// </summary>
        public static AssetBundle CreateFromFile(string path)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return Create(File.ReadAllText(path), Path.GetFileName(path));
        }

        /// <summary>
        /// The bytes are decoded as UTF-8 JSON and the bundle gets an empty name; Unity reads the
        /// binary archive form from memory.
        /// </summary>
        public static AssetBundle CreateFromMemoryImmediate(byte[] binary) { return Create(Encoding.UTF8.GetString(binary), ""); }

        static AssetBundle Create(string json, string name)
        {
            var b = new AssetBundle();
            b.name = name;
            try { b.mDoc = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }); }
            catch (JsonException e) { Debug.LogError("AssetBundle " + name + " is not a bundle: " + e.Message); return null; }
            JsonElement root = b.mDoc.RootElement;
            if (root.TryGetProperty("mainAsset", out JsonElement m)) b.mMain = m.GetString();
            b.mReader = new AssetReader(other => b.LoadAsset(other));
            sLoaded.Add(b);
            return b;
        }

        public Object mainAsset
        {
            get
            {
                if (mMain == null) return null;
                int colon = mMain.IndexOf(':');
                if (colon < 0) return LoadAsset(mMain);
                GameObject g = LoadAsset(mMain.Substring(0, colon)) as GameObject;
                return g != null ? g.GetComponent(mMain.Substring(colon + 1)) : null;
            }
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public Object LoadAsset(string name, Type type)
        {
            if (mDoc == null) return null;
            if (!mAssets.TryGetValue(name, out Object asset))
            {
                if (!mDoc.RootElement.TryGetProperty("assets", out JsonElement assets)) return null;
                JsonElement found = default;
                bool any = false;
                foreach (JsonProperty p in assets.EnumerateObject())
                    if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) { found = p.Value; any = true; break; }
                if (!any) return null;
                try { asset = mReader.Read(found, name, o => mAssets[name] = o); }
                catch (Exception e) { Debug.LogError("AssetBundle " + this.name + ": can't read " + name + ": " + e.Message); return null; }
            }
            object picked = asset is GameObject g && type != typeof(Object) && type != typeof(GameObject) ? AssetReader.Pick(g, type, null) : asset;
            return type.IsInstanceOfType(picked) ? (Object)picked : null;
        }

        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest { mBundle = this, mName = name, mType = type, mFrame = PlayerLoop.sFrame };
        }

        // Unload(true) also destroys every asset loaded from the bundle; the bundle itself is gone either way.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects && mReader != null)
                foreach (Object o in mReader.created) DestroyNow(o);
            mDoc?.Dispose();
            mDoc = null;
            mDestroyed = true;
            sLoaded.Remove(this);
        }
    }

    // Done on the frame after it was asked for; reading asset before that loads it at once, as Unity does.
    public sealed partial class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundle mBundle;
        internal string mName;
        internal Type mType;
        internal int mFrame;
        Object mAsset;
        bool mLoaded;

        internal override bool IsDone() { return mLoaded || PlayerLoop.sFrame > mFrame; }
        public Object asset
        {
            get
            {
                if (!mLoaded) { mAsset = mBundle.LoadAsset(mName, mType); mLoaded = true; mProgress = 1f; }
                return mAsset;
            }
        }
    }
}
