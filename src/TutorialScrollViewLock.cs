/*
 * While the tutorial's navigation mode is anything but None, stops this ScrollRect every frame and
 * pins it to the serialized normalized position; otherwise scrolling is left free.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialScrollViewLock : MonoBehaviour {
    private ScrollRect scrollRect;
    [SerializeField] private Vector2 normalizedPosition;
    protected void Awake() {
        this.scrollRect = this.GetComponent<ScrollRect>();
    }
    protected void Update() {
        if(this.scrollRect != null) {
            if(Tutorial.State.NavigationMode != Tutorial.NavigationModes.None) {
                this.scrollRect.StopMovement();
                this.scrollRect.normalizedPosition = this.normalizedPosition;
            }
        }
    }
}
