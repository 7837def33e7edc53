// Stand-in for UnityEngine.WWW: reads local files only (file:// or a plain path) and is done at once; any other address gives no data.
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        readonly byte[] m_Bytes = new byte[0];

        public WWW(string url)
        {
            string path = url;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                path = Uri.UnescapeDataString(url.Substring("file://".Length));
            }
            if (!path.Contains("://") && File.Exists(path))
            {
                m_Bytes = File.ReadAllBytes(path);
            }
        }

        public override bool keepWaiting { get { return false; } }
        public bool isDone { get { return true; } }

        // A new texture on each read, as in Unity; it stays 2x2 when the data is no image.
        public Texture2D texture
        {
            get
            {
                var texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                texture.LoadImage(m_Bytes);
                return texture;
            }
        }
    }
}
