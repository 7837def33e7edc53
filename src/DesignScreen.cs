/*
 * Stretches the RectTransform to fill its parent on Awake and, in the Scene view, outlines its
 * rect with a grey wire box.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class DesignScreen : MonoBehaviour {
	[SerializeField, HideInInspector] int autoLayoutIndex;

    protected void Awake() {
        RectTransform rectTransform = this.GetComponent<RectTransform>();
        // Anchors at 0 and 1 with zero position and zero size delta make the rect exactly match
        // the parent's bounds.
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.anchorMax = Vector2.one;
        rectTransform.anchoredPosition = Vector2.zero;
        rectTransform.sizeDelta = Vector2.zero;
    }

    protected void OnDrawGizmos() {
        Matrix4x4 matrix = Gizmos.matrix;
        Color color = Gizmos.color;
        try {
            RectTransform rectTransform = this.GetComponent<RectTransform>();
            if(rectTransform != null) {
                Rect rect = rectTransform.rect;
                Gizmos.matrix = rectTransform.localToWorldMatrix;
                Gizmos.color = Color.Lerp(Color.white, Color.black, 0.25f);
                Gizmos.DrawWireCube(rect.center, rect.size);
            }
        }
        finally {
            // Restores the previous Gizmos matrix and color even if drawing throws.
            Gizmos.matrix = matrix;
            Gizmos.color = color;
        }
    }

}
