/*
 * Streams camera frames on Android through a Java bridge class that is driven only by static
 * calls. On enable it checks camera permission, asking at most once, and starts scanning only when
 * the permission is granted. StartScanning starts the preview and reads the size and rotation. It
 * then sizes a texture to match and starts two coroutines: one periodically resets a centred
 * autofocus area, the other pulls an encoded image every other frame and decodes it into the
 * texture. Consumers are notified through RaiseDidChangeConfiguration and RaiseDidReceiveFrame and
 * read pixels with GetPixels. OnDisable stops both coroutines, frees the texture and stops the
 * preview.
 */
using System.Collections;
using UnityEngine;
using I2.Loc;
using UnityEngine.Events;

public class AndroidHackedUpWebCamStream : WebCamStream
{
    /// <summary>
    /// Cast to int and passed as the first argument of StartPreview, so Back sends 0 and Front
    /// sends 1.
    /// </summary>
    public enum CameraFacings
    {
        Back = 0,
        Front = 1
    }

    /// <summary>
    /// Passed as the third argument of StartPreview each time scanning starts.
    /// </summary>
    [SerializeField]
    private int captureSize;
    /// <summary>
    /// Passed to GetCameraTexture on every pull.
    /// </summary>
    [SerializeField]
    private int requestedCaptureQuality;
    /// <summary>
    /// Scales the 1000-unit square focus area centred on the origin, e.g. 0.2 gives x=-100, y=-100,
    /// width=200, height=200.
    /// </summary>
    [SerializeField]
    private float captureSizeFactor;
    /// <summary>
    /// Seconds of unscaled time between AdjustFocus calls.
    /// </summary>
    [SerializeField]
    private float adjustFocusPeriod;
    /// <summary>
    /// Localization key for the body of the denial message.
    /// </summary>
    [SerializeField]
    private string permissionDeniedString;
	[SerializeField]
	CameraFacings cameraFacing;

    private int captureWidth;
    private int captureHeight;
    /// <summary>
    /// Holds the negated angle reported by the bridge, or a facing-based default when that angle is
    /// zero.
    /// </summary>
    private int videoRotationAngle;
    private Texture2D copyTexture;
    /// <summary>
    /// Set once a permission check has run, so re-enabling does not ask or show the denial again
    /// until OnComplete clears it.
    /// </summary>
    private bool checkedPermissions;
    private AndroidJavaClass bridge;

    protected void OnEnable()
    {
        Debug.Log("Permission 1");

        if (PermissionManager.HasPermission("CAMERA"))
        {
            StartScanning();
        }
        else if (!checkedPermissions)
        {
            CheckPermissions();
        }
    }

    /// <summary>
    /// If the permission was never requested, it is requested with StartScanning and
    /// OnPermissionDenied as the two outcomes. If it was requested before and is still not granted,
    /// the denial path runs at once.
    /// </summary>
    protected void CheckPermissions()
    {
        checkedPermissions = true;
        Debug.Log("Permission 2");

        if (!PermissionManager.HasRequestedPermission("CAMERA"))
        {
            Debug.Log("Permission 3");

            PermissionManager.RequestPermission(
                "CAMERA",
                ScriptLocalization.Get("CameraPermissionTitle"),
                ScriptLocalization.Get("CameraPermissionType3"),
                new UnityAction(StartScanning),
                new UnityAction(OnPermissionDenied));
        }
        else
        {
            OnPermissionDenied();
        }
    }

    /// <summary>
    /// The message's dismissal runs the menu controller's back action.
    /// </summary>
    protected void OnPermissionDenied()
    {
        Singleton<MenuController>.Shared.ShowMessage(
            ScriptLocalization.Get("CameraPermissionTitle"),
            ScriptLocalization.Get(permissionDeniedString),
            new UnityAction(Singleton<MenuController>.Shared.OnBackClicked));
    }

    protected void StartScanning()
    {
        // In the editor no bridge is created, so there is nothing to start.
        if (bridge == null && !Application.isEditor)
        {
            bridge = new AndroidJavaClass("com.torvara.camerafocushook.Bridge");
        }
        if (bridge == null)
        {
            return;
        }

        Debug.LogFormat(this, "Starting web cam bridge");
        // Arguments are facing, 0 and captureSize.
        bridge.CallStatic("StartPreview", (int)cameraFacing, 0, captureSize);

        // Read as width, height and rotation. When the result is null, the previous values are
        // kept, which are 0 before the first successful read.
        var dimens = bridge.CallStatic<int[]>("GetCameraDimens");

        if (dimens != null)
        {
            captureWidth = dimens[0];
            captureHeight = dimens[1];
            // The angle is negated, e.g. a reported 90 becomes -90.
            videoRotationAngle = -dimens[2];
        }

        var isBackFacing = bridge.CallStatic<bool>("IsCameraBackFacing");

        // A zero angle, including one left by a null dimension read, falls back to -90 for a back
        // camera and -270 for a front camera.
        if (videoRotationAngle == 0)
        {
            videoRotationAngle = isBackFacing ? -90 : -270;
        }

        Debug.LogFormat(this, "Web cam bridge reports it's at {0}x{1} (videoRotationAngle={2}, isBackFacing={3})",
            captureWidth, captureHeight, videoRotationAngle, isBackFacing);

        // The texture is reallocated, and the configuration change raised, only when none exists
        // yet or the size differs. The last argument marks front-camera frames as mirrored.
        if (!copyTexture ||
            copyTexture.width != captureWidth ||
            copyTexture.height != captureHeight)
        {
            if (copyTexture)
            {
                DestroyImmediate(copyTexture);
                copyTexture = null;
            }

            copyTexture = new Texture2D(captureWidth, captureHeight, TextureFormat.ARGB32, false);
            RaiseDidChangeConfiguration(copyTexture, isBackFacing, videoRotationAngle, !isBackFacing);
        }

        // Both coroutines start on every StartScanning call. OnDisable's StopAllCoroutines is what
        // ends them.
        StartCoroutine(AdjustFocusRoutine());
        StartCoroutine(PullImageRoutine());
    }

    /// <summary>
    /// Clearing the flag lets the next OnEnable run the permission check again.
    /// </summary>
    public override void OnComplete()
    {
        Debug.Log("scan complete");
        checkedPermissions = false; 
    }

    protected void OnDisable()
    {
        // Coroutines stop first, so neither one keeps pulling or focusing once the texture is
        // destroyed and the preview is stopped.
        StopAllCoroutines();

        if (copyTexture)
        {
            DestroyImmediate(copyTexture);
            copyTexture = null;
        }

        Debug.LogFormat(this, "Stopping web cam bridge");
        if(bridge != null)
            bridge.CallStatic("StopPreview");
    }

    protected void Start()
    {

    }

    /// <summary>
    /// Counts unscaled delta time, so changes to Time.timeScale do not stretch or shrink the focus
    /// period.
    /// </summary>
    protected IEnumerator AdjustFocusRoutine()
    {
        while (true)
        {
            var timer = 0f;
            while (timer < adjustFocusPeriod)
            {
                yield return null;
                timer += Time.unscaledDeltaTime;
            }

            AdjustFocus();
        }
    }

    private void AdjustFocus()
    {
        // There's a bug in the parallel focusing, which results in really bad focus,
        // so we're sticking to a single focus area exactly in the middle.

        var area = new Rect(
            captureSizeFactor * (-500f),
            captureSizeFactor * (-500f),
            captureSizeFactor * 1000f,
            captureSizeFactor * 1000f);

        // The bridge takes integers, so each rectangle value is rounded.
        bridge.CallStatic("SetSizedAutofocusAreas",
            Mathf.RoundToInt(area.x),
            Mathf.RoundToInt(area.y),
            Mathf.RoundToInt(area.width),
            Mathf.RoundToInt(area.height));
    }

    /// <summary>
    /// Two yields put one frame without a pull between consecutive pulls.
    /// </summary>
    protected IEnumerator PullImageRoutine()
    {
        while (true)
        {
            // Wait for all the stuff to happen...
            yield return null;
            yield return null;

            PullImage();
        }
    }

    private void PullImage()
    {
        if (copyTexture)
        {
            // The bridge returns encoded image bytes at the requested quality. Unity's LoadImage
            // decodes them into the texture and resizes it to the image's dimensions.
            var bytes = bridge.CallStatic<byte[]>("GetCameraTexture", requestedCaptureQuality);
            copyTexture.LoadImage(bytes);
            copyTexture.Apply();

            RaiseDidReceiveFrame();
        }
    }

    /// <summary>
    /// Returns false with null data and zero size until StartScanning has created the texture.
    /// </summary>
    public override bool GetPixels(out Color32[] data, out int width, out int height)
    {
        if (!copyTexture)
        {
            data = null;
            width = 0;
            height = 0;
            return false;
        }

        data = copyTexture.GetPixels32();
        width = copyTexture.width;
        height = copyTexture.height;
        return true;
    }
}
