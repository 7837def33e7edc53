/*
 * Draws the assist charge meter as a row of slider bars, one per unit of capacity. Change resizes
 * the row, stores the new target ready count and fill, and queues a fill event that records the
 * jump. LateUpdate subtracts the unfinished part of each event from those targets, so the bars
 * ease toward the new value. It then sets each bar's value, sprite and pulse flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class AssistMeter: MonoBehaviour
{
    /// <summary>
    /// A pending change to animate: the delta in whole ready units, the delta in fill, and the
    /// window over which that delta fades in.
    /// </summary>
    struct FillEvent
    {
        public int ReadyAmount;
        public float FillAmount;
        public float StartTime;
        public float Duration;
    }

    /// <summary>
    /// Exponent of the ease-out: the hidden share of an event is (1 - t)^5. So at half the duration
    /// only 1/32 of the delta is still held back.
    /// </summary>
    public const float FillPower = 5.0f;

    [SerializeField]
    Slider barSliderPrefab;

    [SerializeField]
    Sprite filledImage;

    [SerializeField]
    Sprite unfilledImage;


    float fill = 0.0f;
    int ready = 0;

    float readyAvailableTime;
    List<FillEvent> fillEvents = new List<FillEvent>();
    List<Slider> bars = new List<Slider>();

    public bool ReadyAvailable
    {
        get { return ready > 0; }
    }

    public float TimeSinceReadyChanged
    {
        get { return UnityEngine.Time.time - readyAvailableTime; }
    }
    
    public void Awake()
    {
        barSliderPrefab.gameObject.SetActive(false);
    }
    
    public void LateUpdate()
    {
        float showFill = fill;
        float showReady = ready;
        for (int i = 0; i < fillEvents.Count; ++i)
        {
            var fillEvent = fillEvents[i];
            // An event whose StartTime lies in the future because of a delay clamps to t = 0, so
            // its whole delta stays hidden until it starts.
            float unitTime = Mathf.Clamp01((UnityEngine.Time.time - fillEvent.StartTime) / fillEvent.Duration);
            if (unitTime >= 1.0f)
            {
                // The i-- stops the loop from skipping the element that slides into this slot.
                fillEvents.RemoveAt(i--);
            }
            else
            {
                float amount = Mathf.Pow(1.0f - unitTime, FillPower);
                showFill -= fillEvent.FillAmount * amount;
                showReady -= fillEvent.ReadyAmount * amount;
            }
        }

        // For example, showFill 2.4 fills bars 0 and 1, sets bar 2 to 0.4 and empties the rest.
        int filledBarCount = Mathf.FloorToInt(showFill);
        float remainFill = showFill - filledBarCount;
        for (int i = 0; i < bars.Count; ++i)
        {
            var bar = bars[i];
            if (i < filledBarCount)
            {
                bar.value = 1.0f;
            }
            else if (i == filledBarCount)
            {
                bar.value = remainFill;
            }
            else
            {
                bar.value = 0.0f;
            }

            // Flip fill image based on fullness
            if (bar.value == 1.0f)
            {
                bar.fillRect.GetComponent<TesselatedNineSlice>().sprite = filledImage;

                // Enable Pulse Animation
                bar.GetComponentInChildren<Animator>().SetBool("Pulsing", true);
            }
            else
            {
                bar.fillRect.GetComponent<TesselatedNineSlice>().sprite = unfilledImage;
                
                // Disable Pulse Animation
                bar.GetComponentInChildren<Animator>().SetBool("Pulsing", false);
            }
        }
    }

    public void Change(int ready, float next, int capacity, float delay = 0.0f)
    {
        while (bars.Count > capacity)
        {
            UnityEngine.Object.Destroy(bars[bars.Count - 1].gameObject);
            bars.RemoveAt(bars.Count - 1);
        }

        while (bars.Count < capacity)
        {
            var bar = GameObject.Instantiate(barSliderPrefab);
            bar.name = bars.Count + " BAR";
            Hierarchy.ChangeParent(bar, barSliderPrefab.transform.parent, false);
            bar.gameObject.SetActive(true);
            bars.Add(bar);
        }

        // Total fill counts the full ready units plus the partial next one, so ready 2 and next
        // 0.3 give 2.3.
        float fill = ready + next;

        if (fill != this.fill || ready != this.ready)
        {
            fillEvents.Add(new FillEvent
            {
                ReadyAmount = ready - this.ready,
                FillAmount = fill - this.fill,
                Duration = 0.5f,
                StartTime = (UnityEngine.Time.time + delay),
            });
        }

        // Only a change between zero and non-zero ready moves the timestamp that
        // TimeSinceReadyChanged reads.
        if ((this.ready > 0) != (ready > 0))
        {
            readyAvailableTime = (UnityEngine.Time.time + delay);
        }

        this.ready = ready;
        this.fill = fill;
    }

    /// <summary>
    /// Resets the targets and discards pending animation, so the next LateUpdate shows empty bars
    /// at once. Existing bars are kept.
    /// </summary>
    public void Clear(int capacity)
    {
        ready = 0;
        fill = 0.0f;
        fillEvents.Clear();
    }
}
