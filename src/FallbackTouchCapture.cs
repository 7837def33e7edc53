using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Simple fallback implementation for detecting touches when there are no inherent objects to catch them
/// Optimised for areas next to the UI, probably don't need this for strictly touchscreen areas
/// Uses separate layers instead of independent sorting because we can alter the layer for any conflicts
/// </summary>
public class FallbackTouchCapture : BaseRaycaster
{
	[SerializeField]
	private Camera camera;

	/// <summary>
	/// Gets the event camera
	/// </summary>
	/// <value>The event camera.</value>
	public override Camera eventCamera{
		get { return camera; }
	}
	/// <summary>
	/// Gets the sort order priority.
	/// </summary>
	/// <value>The sort order priority.</value>
	public override int sortOrderPriority{
		// The lowest possible priority sorts this hit behind every other raycaster's results.
		get { return int.MinValue; }
	}
	/// <summary>
	/// Gets the render order priority.
	/// </summary>
	/// <value>The render order priority.</value>
	public override int renderOrderPriority{
		get { return int.MinValue; }
	}

	/// <summary>
	/// Capture the specified pointer event.
	/// </summary>
	/// <param name="eventData">Event data.</param>
	/// <param name="resultAppendList">Result append list.</param>
	public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
	{
		// Always reports exactly one hit, on this object, at the far clip plane, so any touch the
		// other raycasters miss still lands here.
		resultAppendList.Add(new RaycastResult() {
			depth = Mathf.RoundToInt(camera.depth),
			distance = camera.farClipPlane,
			index = 0f,
			module = this,
			sortingLayer = 0,
			sortingOrder = 0,
			screenPosition = eventData.position,
			worldNormal = -Vector3.forward,
			worldPosition = camera.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, 1f)),
			gameObject = gameObject
		});
	}
}
