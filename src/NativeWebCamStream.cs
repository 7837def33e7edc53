/*
 * Provides camera frames through Unity's WebCamTexture. Each Update lazily creates the texture
 * from the first device after back-facing cameras are sorted to the front, plays it, and compares
 * its size, rotation and mirroring with cached values. A change or a fresh texture raises a
 * configuration event and skips the frame event for that Update. Otherwise a frame event is raised
 * once when the texture updated. Disabling or destroying the component stops and destroys the
 * texture and raises a configuration event with a null texture.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

public class NativeWebCamStream : WebCamStream
{
    /// <summary>
    /// Orders back-facing devices before front-facing ones and treats two of the same facing as
    /// equal. List.Sort is not stable, so order among equal devices is not guaranteed.
    /// </summary>
    [Serializable]
    public class WebCamDeviceSorter : IComparer<WebCamDevice>
    {
        // Return -1 if a should come before b
        // Return 1 if a should come after b
        public int Compare(WebCamDevice a, WebCamDevice b)
        {
            if (!a.isFrontFacing && b.isFrontFacing)
            {
                return -1;
            }

            else if (a.isFrontFacing && !b.isFrontFacing)
            {
                return 1;
            }

            return 0;
        }
    }

    private WebCamTexture webCamTexture;

    [SerializeField]
    private int captureSize;
    [SerializeField]
    private int requestedFPS;

    /// <summary>
    /// One comparer instance shared by all components.
    /// </summary>
    private static WebCamDeviceSorter webCamDeviceSorter = new WebCamDeviceSorter();

    /// <summary>
    /// Last configuration sent with RaiseDidChangeConfiguration, compared each Update to detect
    /// changes.
    /// </summary>
    private int lastWidth;
    private int lastHeight;
    private bool lastIsBackFacing;
    private int lastRotation;
    private bool lastVerticalMirror;
    /// <summary>
    /// Reset at the start of each Update and set when a frame event is raised.
    /// </summary>
    private bool didDispatchFrameReceivedThisFrame;

    protected void OnDestroy()
    {
        Clean(true);
    }

    protected void OnDisable()
    {
        Clean(false);
    }

    protected void Update()
    {
        didDispatchFrameReceivedThisFrame = false;
        ProcessWebCam();
    }

    /// <summary>
    /// Returns true only when the texture exists, is playing and its configuration matched the
    /// cache. In every other case it returns false, and the next Update tries again.
    /// </summary>
    private bool ProcessWebCam()
    {
        if (webCamTexture == null)
        {
            var devices = new List<WebCamDevice>(WebCamTexture.devices);

            devices.Sort(webCamDeviceSorter);
			
            // With no cameras, nothing is created and this runs again on the next Update.
            if (devices.Count == 0)
            {
                return false;
            }

            var device = devices[0];
            Debug.LogFormat (this, "Selected web cam device '{0}' (isFrontFacing={1})", device.name, device.isFrontFacing);

            // Both requested width and height are captureSize. The device actually chosen may
            // deliver another size, which the configuration check picks up.
            webCamTexture = new WebCamTexture(devices[0].name, captureSize, captureSize, requestedFPS);
            // Forcing the cache clear raises a configuration event for the new texture even if its
            // values equal the cached ones.
            VerifyWebCamTexture(true, !device.isFrontFacing);
        }
        if (!webCamTexture.isPlaying)
        {
            Debug.LogFormat (this, "Running web cam");
            webCamTexture.Play();

            // If Play did not start the texture, no frame is reported this Update.
            if (!webCamTexture.isPlaying)
            {
                return false;
            }
        }

        // A changed configuration is reported alone; the frame event waits for a later Update.
        if (!VerifyWebCamTexture (false, lastIsBackFacing)) {
            return false;
        }
        
        if (webCamTexture.didUpdateThisFrame && !didDispatchFrameReceivedThisFrame ) {
            didDispatchFrameReceivedThisFrame = true;
            RaiseDidReceiveFrame();
        }

        return true;
    }

    /// <summary>
    /// Returns true when nothing changed. Otherwise it updates the cache, raises a configuration
    /// event and returns false. While width or height is 16 or less, rotation and mirroring are
    /// treated as 0 and false.
    /// </summary>
    private bool VerifyWebCamTexture(bool clearCache, bool isBackFacing)
    {
        
        int width = webCamTexture.width;
        int height = webCamTexture.height;

        int rotation;
        bool verticalMirror;
        if (width > 16 && height > 16) {
            rotation = webCamTexture.videoRotationAngle;
            verticalMirror = webCamTexture.videoVerticallyMirrored;
        } else {
            rotation = 0;
            verticalMirror = false;
        }

        // Any single difference, e.g. rotation moving from 0 to 90, counts as a change.
        if (clearCache ||
            width != lastWidth ||
            height != lastHeight ||
            isBackFacing != lastIsBackFacing ||
            rotation != lastRotation ||
            verticalMirror != lastVerticalMirror
        ) {
            lastWidth = webCamTexture.width;
            lastHeight = webCamTexture.height;
            lastIsBackFacing = isBackFacing;
            // The values the check above used are cached, zeros while the texture is small.
            lastRotation = rotation;
            lastVerticalMirror = verticalMirror;

            Debug.LogFormat (this, "Web cam texture became {0}x{1}@{2} (videoRotationAngle={3}, videoVerticallyMirrored={4})", 
                width,
                height,
                webCamTexture.requestedFPS,
                rotation,
                verticalMirror);

            RaiseDidChangeConfiguration(webCamTexture, lastIsBackFacing, lastRotation, lastVerticalMirror);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only acts when a texture exists. The null configuration event is then raised once per
    /// teardown.
    /// </summary>
    private void Clean(bool isDestroying)
    {
        if (webCamTexture != null)
        {
            if (webCamTexture.isPlaying)
            {
                webCamTexture.Stop();
            }

            DestroyImmediate(webCamTexture);
            webCamTexture = null;

            RaiseDidChangeConfiguration(null, false, 0, false);
        }
    }


    /// <summary>
    /// Returns false with null data and zero size when no texture exists. The pixels come from the
    /// texture's current content.
    /// </summary>
    public override bool GetPixels(out Color32[] data, out int width, out int height)
    {
        if (webCamTexture == null) {
            data = null;
            width = 0;
            height = 0;
            return false;
        }

        data = webCamTexture.GetPixels32();
        width = webCamTexture.width;
        height = webCamTexture.height;
        return true;
    }
}
