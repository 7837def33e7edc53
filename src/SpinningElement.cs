/*
 * Turns the foreground about its z axis at rate degrees per second of unscaled time, so it keeps
 * spinning at a zero time scale, and keeps the angle's magnitude below 360.
 */
using UnityEngine;

public class SpinningElement : MonoBehaviour {
    [SerializeField]
    private Transform foreground;

    [SerializeField]
    private float rate;
    
    protected void Update() {
        if( foreground != null ) {
            var foreAngles = foreground.localEulerAngles;
            foreAngles.z = ( foreAngles.z + Time.unscaledDeltaTime * rate ) % 360.0f;
            foreground.localEulerAngles = foreAngles;
        }
    }
}
