using UnityEngine;

public class SpinningElement : MonoBehaviour {
    [SerializeField]
    private Transform foreground;

    [SerializeField]
    private float rate;
    
    protected void Update() {
        if( foreground != null ) {
            var forePosition = foreground.localEulerAngles;
            // Wraps into 0–360; unscaled time keeps it spinning while the game is paused.
            forePosition.z = ( forePosition.z + Time.unscaledDeltaTime * rate ) % 360.0f;
            foreground.localEulerAngles = forePosition;
        }
    }
}
