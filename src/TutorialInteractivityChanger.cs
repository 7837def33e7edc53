/*
 * Makes a canvas group non-interactive, and invisible if hide is set, whenever the tutorial's
 * navigation mode equals disabledMode.
 */
using UnityEngine;

public class TutorialInteractivityChanger : MonoBehaviour
{
	[SerializeField]
	private Tutorial.NavigationModes disabledMode;

	[SerializeField]
	private CanvasGroup canvasGroup;

	[SerializeField]
	private bool hide;

	protected void Update()
	{
		bool isEnabled = Tutorial.State.NavigationMode != disabledMode;
		canvasGroup.interactable = isEnabled;
		if (hide)
		{
			canvasGroup.alpha = isEnabled ? 1f : 0f;
		}
	}
}
