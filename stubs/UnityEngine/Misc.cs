// Stand-in for Unity: WWW (file:// URLs are read for real, at once; there is no network) and UnityException.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed partial class WWW : IDisposable
    {
        byte[] mBytes;
        AssetBundle mBundle;

        public WWW(string url)
        {
            this.url = url;
            if (!url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) { error = "Cannot connect to destination host"; return; }
            string path = Uri.UnescapeDataString(url.Substring(7));
            while (path.StartsWith("//")) path = path.Substring(1);
            try { mBytes = File.ReadAllBytes(path); }
            catch (Exception) { error = "Couldn't open file " + path; }
        }

        public string url { get; private set; }
        /// <summary>
        /// Always true here, while Unity's WWW reports false until its download has finished.
        /// </summary>
        public bool isDone { get { return true; } }
        public string error { get; private set; }
        public byte[] bytes { get { return mBytes ?? new byte[0]; } }

        public AssetBundle assetBundle
        {
            get
            {
                if (mBundle == null && mBytes != null) mBundle = AssetBundle.CreateFromMemoryImmediate(mBytes);
                return mBundle;
            }
        }

        public void Dispose() { mBytes = null; }
    }

    [Serializable]
    public partial class UnityException : SystemException
    {
        public UnityException() : base("A Unity Runtime error occurred!") { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }
}
