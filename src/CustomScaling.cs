/*
 * In Awake, offsets the position and size when the screen's tallness matches isForTall; otherwise,
 * if disableInAlternate is set, it deactivates the object.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class CustomScaling : MonoBehaviour {
	[SerializeField]
	bool isForTall, disableInAlternate;
	[SerializeField]
	Vector3 anchoredPositionDelta;
	[SerializeField]
	Vector2 sizeDeltaDelta;

	RectTransform rectTransform;

	protected void Awake() {
		rectTransform = GetComponent<RectTransform>();
		if (isForTall == ScreenUtils.IsTall) {
			rectTransform.anchoredPosition3D += anchoredPositionDelta;
			rectTransform.sizeDelta += sizeDeltaDelta;
		} else if (disableInAlternate) {
			gameObject.SetActive(false);
		}
	}
}
