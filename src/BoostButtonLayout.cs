/*
 * On tall screens, moves the icon up one parent as its first child and caps the description text
 * at 28.
 */
using UnityEngine;

using TMPro;

public class BoostButtonLayout : MonoBehaviour {
	[SerializeField]
	Transform icon;
	[SerializeField]
	TextMeshProUGUI description;

	void Awake() {
		if (ScreenUtils.IsTall) {
			icon.parent = icon.parent.parent;
			icon.SetAsFirstSibling();
			description.fontSizeMax = 28f;
		}
	}
}
