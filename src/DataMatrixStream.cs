/*
 * Decodes Data Matrix codes from queued camera frames using ZXing. AddFrame appends a private copy
 * of each frame. Update takes one frame per Unity frame, oldest first, and runs it through a
 * hybrid binarizer and a DataMatrixReader. The first successful result is stored, the event fires,
 * queued frames are dropped, and the result is cleared after one second. While a result is stored,
 * later decodes are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using ZXing;
using ZXing.Datamatrix;

public class DataMatrixStream : MonoBehaviour
{
    private class Frame
    {
        public Color32[] Data; // Pixels
        public int Width;
        public int Height;
    }

    /// <summary>
    /// FIFO queue: AddFrame appends and Update removes index 0.
    /// </summary>
    List<Frame> frameQueue;

    [SerializeField]
    private int frameQueueMax;

    DataMatrixReader reader;

    [SerializeField]
    private UnityEvent dataMatrixDecoded;

    /// <summary>
    /// Non-null from a successful decode until cleared, and acts as the cooldown that blocks new
    /// results.
    /// </summary>
    private string lastDecodedData;

    public string LastDecodedData { get { return lastDecodedData; } }

    protected void Awake()
    {
        frameQueue = new List<Frame>();
        reader = new DataMatrixReader();
    }

    public int FrameQueueVacancies
    {
        // Clamped at zero, e.g. a max of 3 with 5 queued gives 0 rather than -2.
        get { return Mathf.Max(frameQueueMax - frameQueue.Count, 0); }
    }

    public void AddFrame(Color32[] data, int width, int height)
    {
        // Color32 is a struct, so this element copy keeps the queued frame independent of later
        // writes to the caller's array.
        Color32[] clonedData = new Color32[data.Length];
        for (int i = 0; i < data.Length; i++)
            clonedData[i] = data[i];

        frameQueue.Add(new Frame { Data = clonedData, Width = width, Height = height});
        Debug.Log("Adding Frame: " + frameQueue.Count); 
    }

    protected void Update()
    {
        if(frameQueue.Count > 0)
        {
            Frame frame = frameQueue[0];
            frameQueue.RemoveAt(0);
            string decodedData = Process(frame);
            Debug.Log("Processing Frame: 1 of " + (frameQueue.Count + 1));

            // A decode while a previous result is still stored is discarded, so the event fires at
            // most once per cooldown.
            if (decodedData != null && lastDecodedData == null)
            {
                lastDecodedData = decodedData;

                Debug.LogFormat(this, "Processed data matrix '{0}'", decodedData);
                dataMatrixDecoded.Invoke();

                // Frames queued before the hit are dropped so they are not decoded after the
                // cooldown ends.
                ClearFrames();
                StartCoroutine(ClearLastDecodedData(1.0f));
            }
        }
    }

    IEnumerator ClearLastDecodedData(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        lastDecodedData = null;
    }

    /// <summary>
    /// Returns the decoded text, or null when the reader finds no code. The reader is reset after
    /// each frame.
    /// </summary>
    string Process(Frame frame)
    {
        LuminanceSource source;
        source = new Color32LuminanceSource(frame.Data, frame.Width, frame.Height);

        Binarizer binarizer = new ZXing.Common.HybridBinarizer(source);
        BinaryBitmap bin = new BinaryBitmap(binarizer); 

        var result = reader.decode(bin);
        reader.reset();
        if (result == null) return null;
        return result.Text;
    }

    public void ClearLastDecodedData()
    {
        lastDecodedData = null;
    }

    public void ClearFrames()
    {
        if (frameQueue.Count > 0)
        {
            Debug.Log("Clearing " + frameQueue.Count + " frames."); 
            frameQueue.Clear();
        }
    }

    /// <summary>
    /// Drops frames left from before the component was disabled.
    /// </summary>
    void OnEnable()
    {
        ClearFrames();
    }
}
