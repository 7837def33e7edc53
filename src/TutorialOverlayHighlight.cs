using UnityEngine;

/// <summary>
/// Marks an element that the tutorial overlay highlights: it is activated while the overlay's open
/// dialog has this element's shared state index. Index 0 is never activated.
/// </summary>
public class TutorialOverlayHighlight : MonoBehaviour
{
	[SerializeField]
	private int sharedStateIndex;

	public bool IsActivated
	{
		get
		{
			var overlay = Singleton<TutorialOverlay>.Shared;
			return sharedStateIndex != 0 && overlay != null && overlay.SharedStateIndex == sharedStateIndex;
		}
	}
}
