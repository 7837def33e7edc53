/*
 * Shows score gains during play. ShowAddition records each gain as an Instance and spawns floating
 * texts at the last drop (the added amount, the chain length and a localized praise comment, drawn
 * twice), animating them with iTween coroutines. LateUpdate shows the true total minus each
 * instance's not-yet-ticked remainder, so overlapping gains count up together. Every spawned text
 * is tracked in activeTextMeshObjects so ManualDestroyTMP can stop the coroutines and remove all
 * of them at once, and Reset zeroes the label between plays. One particle system is created on
 * first use and reused for the release ring.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using TMPro;
using I2.Loc;

public class ScoreCounter : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI valueText;
    [SerializeField]
    private TextMeshProUGUI additionPrefab;
    [SerializeField]
    private TextMeshProUGUI releaseChainText;
    [SerializeField]
    private TextMeshProUGUI releaseChainComment;
    [SerializeField]
    private TextMeshProUGUI releaseChainCommentBack;
    [SerializeField]
    private ParticleSystem releaseRing;
    /// <summary>
    /// Created from releaseRing on first use and reused for every later chain.
    /// </summary>
    private ParticleSystem releaseParticles;

    [SerializeField]
    private Transform[] additionPivots;
    [SerializeField]
    private AnimationCurve additionCurve;

    [Header("Combos")]
    private int addType = 0;
    private Drop drop;
    private TextMeshProUGUI releaseChainClone;

    [SerializeField]
    private float additionSquishAmount = 0.3f;
    [SerializeField]
    private float additionSquishRate = 60;
    [SerializeField]
    private float additionSquishDuration = 0.6f;

    /// <summary>
    /// Tick time is diff^(1/power)/rate: with the defaults 4 and 10, a gain of 10000 ticks in 10/10
    /// = 1 s and a gain of 16 in 2/10 = 0.2 s, so large gains take far less than proportionally
    /// longer.
    /// </summary>
    [SerializeField]
    private float tickerEasePower = 4.0f;
    [SerializeField]
    private float tickerEaseRate = 10.0f;
    private int total;

    private List<Instance> instances = new List<Instance>();
    /// <summary>
    /// One pending gain: when it starts ticking in game time (delay included), how long it ticks
    /// and the amount being counted.
    /// </summary>
    struct Instance
    {
        public float StartTime;
        public float TickDuration;
        public int Amount;
        public TextMeshProUGUI AdditionVisuals;
    }

    /// <summary>
    /// Holds the tick time while a release-chain text is alive and returns to 0 when that text is
    /// destroyed or all texts are cleared; with overlapping chains it holds the latest value.
    /// </summary>
    public float remainingTime;
    private List<GameObject> activeTextMeshObjects = new List<GameObject>();

    // Implementation

    public void Reset()
    {
        // The format groups thousands: 1234567 shows as 1,234,567, with the separator taken from
        // the current culture.
        this.valueText.text = string.Format("{0:#,###0}", 0);
        this.total = 0;

        // Only per-instance visuals are destroyed here; coroutine-driven texts are left to their
        // coroutines or to ManualDestroyTMP.
        for (int i = 0; i < instances.Count; ++i)
        {
            if (instances[i].AdditionVisuals != null)
            {
                Destroy(instances[i].AdditionVisuals.gameObject);
            }
        }

        this.instances.Clear();
    }

    public void ShowAddition(int addition, int total, List<Drop> drops, int addType, float delay = 0)
    {
        // diff is measured against the previously stored total; the total is stored before the
        // empty check, so a call with no drops advances it without queuing an instance.
        int diff = total - this.total;
        this.total = total;
        // The last drop in the list anchors all the floating texts; with no drops there is nothing to show.
        if (drops.Count == 0) return;
        this.drop = drops[drops.Count - 1];
        this.addType = addType;

        var additionVisuals = Instantiate(additionPrefab);

        additionVisuals.text = string.Format("{0:#,###0}", Mathf.Ceil(addition));

        Hierarchy.ChangeParent(additionVisuals, this, false);

        additionVisuals.transform.localScale = Vector3.zero;
        additionVisuals.gameObject.SetActive(true);
        additionVisuals.transform.position = drop.gameObject.transform.position;

        // The addition text sits 0.65 units above the drop; assist gains go to the fixed world
        // point (0, 2, 0) instead.
        float additionVisualOffset = drop.transform.position.y + 0.65f;
        Vector2 additionVisualPos = additionVisuals.transform.position;
        additionVisualPos.y = additionVisualOffset;
        additionVisuals.transform.position = additionVisualPos;

        if(addType == UserScoreChainEvent.ProviderTypes.Assist)
        {
            additionVisuals.transform.position = new Vector3(0f, 2f, 0f);
        }

        // With delay 0.5 this instance starts counting half a second after the call; it carries no
        // visuals because the floating texts are owned by the coroutines.
        instances.Add(new ScoreCounter.Instance()
        {
            StartTime = Time.time + delay,
            TickDuration = Mathf.Pow(diff, 1.0f / this.tickerEasePower) / this.tickerEaseRate,
            Amount = diff,
            AdditionVisuals = null
        });        

        var releaseChain = Instantiate(releaseChainText);
        Hierarchy.ChangeParent(releaseChain, this, false);
        // The chain text shows how many drops were released.
        releaseChain.text = "" + drops.Count;

        releaseChain.transform.localScale = Vector3.zero;
        releaseChain.transform.position = drop.gameObject.transform.position;
        releaseChain.gameObject.SetActive(true);

        releaseChainClone = releaseChain;

        PlayRingParticles(releaseChain.transform.position);

        var releaseChainCommentText = Instantiate(releaseChainComment);
        releaseChainCommentText.text = GetReleaseCommentText(drops.Count);
        Hierarchy.ChangeParent(releaseChainCommentText, this, false);

        releaseChainCommentText.transform.localScale = Vector3.zero;
        // The comment and its backing copy share one position 0.55 above the addition text and the
        // same string, so they overlap.
        Vector3 releaseChainPosition = additionVisuals.transform.position;
        releaseChainPosition.y += 0.55f;
        releaseChainCommentText.transform.position = releaseChainPosition;
        releaseChainCommentText.gameObject.SetActive(true);

        var releaseChainCommentBackText = Instantiate(releaseChainCommentBack);
        releaseChainCommentBackText.text = releaseChainCommentText.text;
        Hierarchy.ChangeParent(releaseChainCommentBackText, this, false);

        releaseChainCommentBackText.transform.localScale = Vector3.zero;   
        releaseChainCommentBackText.transform.position = releaseChainPosition;
        releaseChainCommentBackText.gameObject.SetActive(true);

        // Equals the instance tick time, so the texts scale in while the total counts up.
        float time = Mathf.Pow(diff, 1.0f / this.tickerEasePower) / this.tickerEaseRate;

        activeTextMeshObjects.Add(releaseChain.gameObject);
        activeTextMeshObjects.Add(additionVisuals.gameObject);
        activeTextMeshObjects.Add(releaseChainCommentText.gameObject);
        activeTextMeshObjects.Add(releaseChainCommentBackText.gameObject);

        StartCoroutine(animateReleaseText(releaseChain.gameObject, time));
        StartCoroutine(animateAdditionText(additionVisuals.gameObject, time));
        StartCoroutine(animateCommentText(releaseChainCommentText.gameObject, releaseChainCommentBackText.gameObject, time));
    }

    private void PlayRingParticles(Vector3 position)
    {
        if(releaseParticles == null)
        {
            releaseParticles = Instantiate(releaseRing);
        }

        // Stopping first restarts the ring at the new position when chains come in quick
        // succession.
        if (releaseParticles.isPlaying)
        {
            releaseParticles.Stop();
        }

        releaseParticles.transform.position = position;
        releaseParticles.Play();
    }

    private string GetReleaseCommentText(int chainCount)
    {
        string newText = string.Empty;

        // Thresholds by drop count: 30+ Fantastic, 20–29 Wonderful, 15–19 Excellent, 11–14 Great,
        // 8–10 VeryGood, 5–7 Good, fewer than 5 an empty comment; 12 drops gives the CommentGreat
        // translation.
        if (chainCount > 29)
        {
            newText = ScriptLocalization.Get("CommentFantastic");
        }
        else if (chainCount > 19)
        {
            newText = ScriptLocalization.Get("CommentWonderful");
        }
        else if (chainCount > 14)
        {
            newText = ScriptLocalization.Get("CommentExcellent");
        }
        else if (chainCount > 10)
        {
            newText = ScriptLocalization.Get("CommentGreat");
        }
        else if (chainCount > 7)
        {
            newText = ScriptLocalization.Get("CommentVeryGood");
        }
        else if (chainCount > 4)
        {
            newText = ScriptLocalization.Get("CommentGood");
        }
        else
        {
            newText = string.Empty;
        }

        return newText;
    }

    private float SmoothInOut(float startTime, float duration)
    {
        // Weight rising from 0 to 1 over the first 0.2 s after start and falling to 0 over the
        // last 0.5 s before start + duration: with duration 2, at 1.75 s it is 1 × 0.5 = 0.5.
        return Mathf.InverseLerp(0.0f, 0.2f, Time.time - startTime) * Mathf.InverseLerp(0.0f, 0.5f, startTime + duration - Time.time);
    }

    public void LateUpdate()
    {
        // With nothing pending, the label keeps its last text.
        if (instances.Count == 0) return;

        float totalVisual = this.total;

        float duration = GetDuration(this.additionCurve);

        // Calculate the total amount for weighting purposes

        float totalWeight = 0;
        // totalWeight sums every instance, while visibleWeight grows as the second loop advances,
        // so totalWeight − visibleWeight is the weight of the instances after the current one.
        float visibleWeight = 0;

        for (int i = 0; i < instances.Count; ++i)
        {
            var instance = instances[i];
            totalWeight += SmoothInOut(instance.StartTime, duration);
        }

        // Calculate the total score and the weighted total

        for (int i = 0; i < instances.Count; ++i)
        {
            var instance = instances[i];
            visibleWeight += SmoothInOut(instance.StartTime, duration);

            // Update the tick

            float ease = Mathf.Clamp01((Time.time - instance.StartTime) / instance.TickDuration);
            // Each instance subtracts its eased remainder, Amount at ease 0 down to 0 at ease 1,
            // so the label lands on the true total once every instance has ticked; an instance
            // whose start is still ahead clamps to ease 0 and keeps its whole gain hidden.
            totalVisual -= Easing.PowerOut(instance.Amount, 0, this.tickerEasePower, ease);

            // Update the addition visuals

            float timeElapsed = Time.time - instance.StartTime;
            float t = timeElapsed / duration;

            if (instance.AdditionVisuals != null)
            {
                float weightFraction = (totalWeight - visibleWeight) / (totalWeight + 1);

                // Calculate the colour and the position of the addition visuals

                float positionProgress = additionCurve.Evaluate(timeElapsed);

                float alphaIn = Easing.BackEase(0, 1, 1, Mathf.InverseLerp(0.0f, 0.3f, t));                
                float alphaOut = Easing.PowerIn(1.0f, 0, 3, Mathf.InverseLerp(0.5f, 1.0f, t));
                float alpha = alphaIn * alphaOut * Easing.PowerIn(1.0f, 0, 2, weightFraction);

                float squish = Mathf.Lerp(this.additionSquishAmount * Mathf.Sin(t * this.additionSquishRate), 0.0f, Mathf.InverseLerp(0.0f, this.additionSquishDuration, t));
                // X is scaled by 2^squish and Y by its inverse, so the squash preserves area; the
                // wobble fades out by additionSquishDuration in normalized time.
                float scaleX = Mathf.Pow(2.0f, squish);
                
                instance.AdditionVisuals.color = SetAlpha(instance.AdditionVisuals.color, alphaOut);
                instance.AdditionVisuals.transform.position = GetPivotPosition(this.additionPivots, (positionProgress * this.additionPivots.Length) )
                    + new Vector3(0, 2, 1) * Mathf.Pow(weightFraction, 1.4f);
                instance.AdditionVisuals.transform.localScale = new Vector3(scaleX, 1.0f / scaleX, 1) * alpha;

                if(instance.AdditionVisuals.name == releaseChainText.name + "(Clone)")
                {
                    instance.AdditionVisuals.gameObject.transform.position = this.drop.gameObject.transform.position;
                }
                if(addType == UserScoreChainEvent.ProviderTypes.Assist)
                {
                    instance.AdditionVisuals.gameObject.transform.position = new Vector3(0f, 2f, 0f);
                }    

                // Visuals go once the normalized lifetime ends; the instance stays until its
                // ticking has also finished.
                if (t >= 1)
                {
                    Destroy(instance.AdditionVisuals.gameObject);
                }
            }

            // Clean up

            if (ease >= 1 && t >= 1)
            {
                // The decrement keeps the loop on the element that shifts into this slot.
                instances.RemoveAt(i--);
            }
        }

        // Ceil rounds the eased value up to a whole number for display.
        this.valueText.text = string.Format("{0:#,###0}", Mathf.Ceil(totalVisual));
    }

    /// <summary>
    /// Scales in over the tick time while rising, waits 0.33 s more, then heads for the score label
    /// while shrinking, and is destroyed one tick time later.
    /// </summary>
    private IEnumerator animateAdditionText(GameObject additionText, float time)
    {
        AdditionAndCommentOffset(additionText);

        iTween.ScaleTo(additionText, Vector3.one, time);

        yield return new WaitForRealSeconds(time + 0.33f);

        iTween.MoveTo(additionText, new Vector3(valueText.gameObject.transform.position.x, valueText.gameObject.transform.position.y, additionText.transform.position.z), 3.0f);
        iTween.ScaleTo(additionText, Vector3.zero, 2.0f);

        yield return new WaitForRealSeconds(time);
        activeTextMeshObjects.Remove(additionText);
        Destroy(additionText);
    }

    /// <summary>
    /// Both comment layers get the same offset and scaling so they stay aligned; they are removed
    /// 0.33 s after the scale-in time.
    /// </summary>
    private IEnumerator animateCommentText(GameObject commentText, GameObject commentTextBack, float time)
    {
        AdditionAndCommentOffset(commentText, true);
        AdditionAndCommentOffset(commentTextBack, true);

        iTween.ScaleTo(commentText, Vector3.one, time);
        iTween.ScaleTo(commentTextBack, Vector3.one, time);

        yield return new WaitForRealSeconds(time + 0.33f);
        activeTextMeshObjects.Remove(commentText);
        activeTextMeshObjects.Remove(commentTextBack);
        Destroy(commentText);
        Destroy(commentTextBack);
    }

    /// <summary>
    /// Grows to 1.5 over the tick time plus 1 s, then shrinks and is destroyed; remainingTime marks
    /// that this text is alive.
    /// </summary>
    private IEnumerator animateReleaseText(GameObject releaseText, float time)
    {
        remainingTime = time;
        iTween.ScaleTo(releaseText, new Vector3(1.5f, 1.5f, 1.5f), time + 1);

        yield return new WaitForRealSeconds(time + 0.25f);

        var tmp = releaseText.GetComponent<TextMeshProUGUI>();
        tmp.alpha = Mathf.Lerp(1.0f, 0.0f, time);

        iTween.ScaleTo(releaseText, Vector3.zero, time + 0.5f);

        yield return new WaitForRealSeconds(time);
        activeTextMeshObjects.Remove(releaseText);
        Destroy(releaseText);

        remainingTime =  0;
    }

    private void AdditionAndCommentOffset(GameObject textObject, bool isComment = false)
    {
        // Snaps the text to 0.45 units (addition) or 1.0 (comment) above the latest drop, then
        // starts a 10 s rise of 1.45 units.
        float offset = drop.transform.position.y + ( isComment ? 1.0f : 0.45f);
        Vector2 pos = textObject.transform.position;
        pos.y = offset;
        textObject.transform.position = pos;
        float targetY = offset + 1.45f;

        iTween.MoveTo(textObject, new Vector3(textObject.transform.position.x, targetY, textObject.transform.position.z), 10.0f);
    }

    public void ManualDestroyTMP()
    {
        // The coroutines that would still move and destroy these objects are stopped with them.
        StopAllCoroutines();
        // Destroys every tracked text, then clears the tracking, resets remainingTime and turns
        // gravity on again through Play.
        foreach (GameObject textObject in activeTextMeshObjects)
        {
            Destroy(textObject);
        }
        activeTextMeshObjects.Clear();
        remainingTime = 0;
        Play.Shared.GravityOn();
    }

    private void ScaleText(GameObject textObject, bool toZero)
    {
    }

    private Color SetAlpha(Color color, float a)
    {
        return new Color(color.r, color.g, color.b, color.a * a);
    }
    private float GetDuration(AnimationCurve curve)
    {
        // Divides the last key time by 1.8, so a curve ending at 1.8 s gives a 1 s lifetime; the
        // curve must have at least one key.
        return curve.keys[curve.length - 1].time / 1.8f;
    }
    private Vector3 GetPivotPosition(Transform[] pivots, float index)
    {
        // The index is a position along the pivot chain: 1.25 lies a quarter of the way from pivot
        // 1 to pivot 2, and indices past either end clamp to the first or last pivot.
        int minIndex = Mathf.Clamp(Mathf.FloorToInt(index), 0, pivots.Length - 1);
        int maxIndex = Mathf.Clamp(minIndex + 1, 0, pivots.Length - 1);
        float fraction = Mathf.Clamp01(index - minIndex);
        return Vector3.Lerp(pivots[minIndex].transform.position, pivots[maxIndex].transform.position, fraction);
    }
}
