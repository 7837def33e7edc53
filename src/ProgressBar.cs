/*
 * Shows a progress bar filled to value/max by setting a RectMask2D's width over the foreground,
 * with text reading "value/max" or a localized full label. OnEnable moves the foreground under the
 * mask and copies its placement to the mask. Snap sets a value at once, while AnimateTo fills
 * upward over frames with sound and particles.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

[RequireComponent( typeof( RectTransform ) )]
public class ProgressBar : MonoBehaviour {
    private RectTransform rectTransform;
    
    [SerializeField]
    private RectMask2D mask;
    [SerializeField]
    private RectTransform foreground;
    [SerializeField]
    private TextMeshProUGUI progressText;
    [SerializeField]
    private string fullText;

    [SerializeField]
    private ParticleSystem animationParticles;
    
    [SerializeField]
    private AudioClip fillSound;
    
    private int value;
    public int Value {
        get { return value; }
    }

    private int max;
    public int Max {
        get { return max; }
    }
    
    protected void Awake() {
        rectTransform = GetComponent< RectTransform >();
        value = 0;
        // A max of 1 keeps the divisions in SetPosition and AnimateTo defined until Snap sets real
        // values.
        max = 1;
    }

    protected void OnEnable() {
        if( foreground != null ) {

            var foreRect = foreground;
            var fore = foreRect.rect;

            var maskRect = mask.rectTransform;

            // The mask is anchored to its parent's left middle and takes the foreground's size,
            // pivot, rotation and scale, so the reparented foreground keeps its look.
            maskRect.anchorMin = maskRect.anchorMax = new Vector2(0.0f, 0.5f);
            // Once the foreground sits under the mask, its position is relative to the mask and
            // the mask keeps its own.
            if( foreRect.parent != maskRect )
                maskRect.anchoredPosition3D = foreRect.anchoredPosition3D;

            var size = fore.size;
            foreRect.sizeDelta = maskRect.sizeDelta = size;

            maskRect.pivot = foreRect.pivot;
            maskRect.localRotation = foreRect.localRotation;
            maskRect.localScale = foreRect.localScale;

            Hierarchy.ChangeParent(foreground, mask);
            SetPosition( value, max );
        }
    }

    public void Snap( int value, int max ) {
        // The value is clamped to 0..max; max itself is stored as given.
        value = Mathf.Clamp( value, 0, max );
        this.value = value;
        this.max = max;
        SetPosition( value, max );
        if( mask != null ) {
            mask.enabled = false;
            mask.enabled = true;
        }
    }

    /// <summary>
    /// Rate is the fraction of the bar filled per second: 0.5 fills 0 to 10 of 10 in about two
    /// seconds. A target below the current value skips the loop and snaps straight there.
    /// </summary>
    public IEnumerator AnimateTo( int value, float rate ) {
        SoundPlayer.Play(fillSound);

        value = Mathf.Clamp( value, 0, max );
        SetEmission( animationParticles, true );

        var start = this.value;
        this.value = value;

        var progressEnd = (float)( value ) / max;
        var progress = (float)( start ) / max;

        while( progress < progressEnd ) {
            SetMask( progress );
            // The text counts up with the fill and stays between the start and target values.
            // Example: max 10 at progress 0.33 shows ceil(3.3) = 4.
            SetText( Mathf.Clamp( Mathf.CeilToInt( Mathf.Lerp( 0.0f, max, progress ) ), start, value ), max );

            yield return null;
            progress += Time.unscaledDeltaTime * rate;
        }
        
        SetPosition( value, max );
        SetText( value, max );
        SetEmission( animationParticles, false );
    }
    
    private void SetEmission( ParticleSystem particles, bool enabled ) {
        if( particles != null ) {
            var emission = particles.emission;
            emission.enabled = enabled;
        }
    }
    
    private void SetPosition( int value, int max ) {
        var progress = Mathf.Clamp01( (float)( value ) / max );

        SetMask( progress );
        SetText( value, max );
    }

    private void SetText( int value, int max ) {
        if( progressText ) {
            // A value at or above max shows the localized fullText instead of numbers.
            if( value >= max )
                progressText.text = I2.Loc.ScriptLocalization.Get(fullText);
            else
                progressText.text = string.Format( Formatting.LargeNumberFormat, value ) + "/" + string.Format( Formatting.LargeNumberFormat, max );
        }
    }
    
    private void SetMask( float progress ) {
        if( mask != null ) {
            var maskRect = mask.rectTransform;
            var sizeDelta = maskRect.sizeDelta;
            // The width never falls below 0.45, even at zero progress.
            sizeDelta.x = Mathf.Max( foreground.rect.width * Mathf.Clamp01( progress ), 0.45f );
            maskRect.sizeDelta = sizeDelta;
        }
    }
}
