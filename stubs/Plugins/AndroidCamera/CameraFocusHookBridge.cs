// Stand-in for the device's Java camera bridge com.torvara.camerafocushook.Bridge, which the scanner calls through AndroidJavaClass: the camera sees the PNG at WebCamTexture.FramePath (the host's `camera FILE`); no file, no frame.
using UnityEngine;

public static class CameraFocusHookBridge
{
    private static bool previewing;
    private static bool backFacing;
    private static int previewSize;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Register()
    {
        AndroidJavaClass.Register("com.torvara.camerafocushook.Bridge", typeof(CameraFocusHookBridge));
    }

    /// <summary>
    /// facing: 0 back, 1 front.
    /// </summary>
    public static void StartPreview(int facing, int reserved, int captureSize)
    {
        previewing = true;
        backFacing = facing == 0;
        previewSize = captureSize;
    }

    /// <summary>
    /// Width, height and rotation (0: the frames are upright) of the preview: the seen image's
    /// size, or captureSize square while there is none; null when no preview runs.
    /// </summary>
    public static int[] GetCameraDimens()
    {
        if (!previewing)
            return null;
        int width = previewSize;
        int height = previewSize;
        byte[] bytes = WebCamTexture.ReadFrame();
        if (bytes != null)
        {
            var decoded = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            if (decoded.LoadImage(bytes))
            {
                width = decoded.width;
                height = decoded.height;
            }
            Object.DestroyImmediate(decoded);
        }
        return new[] { width, height, 0 };
    }

    public static bool IsCameraBackFacing()
    {
        return backFacing;
    }

    /// <summary>
    /// The seen image is always sharp, so focus areas change nothing.
    /// </summary>
    public static void SetSizedAutofocusAreas(int x, int y, int width, int height)
    {
    }

    /// <summary>
    /// The current frame as an encoded image (the PNG file itself, whatever the quality); empty
    /// when there is no frame.
    /// </summary>
    public static byte[] GetCameraTexture(int quality)
    {
        byte[] bytes = previewing ? WebCamTexture.ReadFrame() : null;
        return bytes ?? new byte[0];
    }

    public static void StopPreview()
    {
        previewing = false;
    }
}
