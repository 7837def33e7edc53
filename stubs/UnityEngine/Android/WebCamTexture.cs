// Stand-in for UnityEngine.WebCamTexture: the device's one camera, which sees the PNG at FramePath (the host's `camera FILE`); no file, no frame.
using System;
using System.IO;

namespace UnityEngine
{
    public sealed class WebCamTexture : Texture
    {
        /// <summary>
        /// The PNG the camera sees; the host sets it.
        /// </summary>
        internal static string FramePath;

        [NonSerialized] private Texture2D frame;
        [NonSerialized] private int refreshedFrame = -1;
        [NonSerialized] private bool updated;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            this.requestedFPS = requestedFPS;
        }

        public static WebCamDevice[] devices
        {
            get { return new[] { new WebCamDevice("Camera 0", false) }; }
        }

        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }

        public bool didUpdateThisFrame
        {
            get
            {
                Refresh();
                return updated;
            }
        }

        /// <summary>
        /// 16 x 16 until the first frame, as on a device.
        /// </summary>
        public override int width
        {
            get
            {
                Refresh();
                return frame != null ? frame.width : 16;
            }
        }

        public override int height
        {
            get
            {
                Refresh();
                return frame != null ? frame.height : 16;
            }
        }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public Color32[] GetPixels32()
        {
            Refresh();
            return frame != null ? frame.GetPixels32() : new Color32[16 * 16];
        }

        /// <summary>
        /// The file's bytes, or null when there is no file.
        /// </summary>
        internal static byte[] ReadFrame()
        {
            return !string.IsNullOrEmpty(FramePath) && File.Exists(FramePath) ? File.ReadAllBytes(FramePath) : null;
        }

        /// <summary>
        /// While playing, the camera takes a new frame once each game frame.
        /// </summary>
        private void Refresh()
        {
            if (refreshedFrame == Time.frameCount)
                return;
            refreshedFrame = Time.frameCount;
            byte[] bytes = isPlaying ? ReadFrame() : null;
            updated = false;
            if (bytes == null)
                return;
            Texture2D decoded = frame != null ? frame : new Texture2D(2, 2, TextureFormat.ARGB32, false);
            updated = decoded.LoadImage(bytes);
            if (updated)
                frame = decoded;
        }
    }
}
