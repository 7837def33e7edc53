/*
 * Forces the Canvas into screen-space camera mode and its CanvasScaler into scale-with-screen-size
 * on Awake, overriding whatever the inspector set.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
[RequireComponent(typeof(Canvas))]
public class DesignCanvas : MonoBehaviour {
    protected void Awake() {
        Canvas canvas = this.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        CanvasScaler canvasScaler = this.GetComponent<CanvasScaler>();
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
    }
}
