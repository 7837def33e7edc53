using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// While enabled, catches every touch in front of everything else, so the touches go to this
/// object's handlers and not to the buttons behind it. PostGameMenu turns it on for its
/// presentation and off while its mail dialog is up and once it is done.
/// </summary>
public class AllTouchCapture : BaseRaycaster
{
	/// <summary>
	/// No camera, so the order goes by the priorities below whatever the cameras' depths.
	/// </summary>
	public override Camera eventCamera{
		get { return null; }
	}
	/// <summary>
	/// The highest possible priority sorts this hit in front of every other raycaster's results.
	/// </summary>
	public override int sortOrderPriority{
		get { return int.MaxValue; }
	}
	public override int renderOrderPriority{
		get { return int.MaxValue; }
	}

	public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
	{
		resultAppendList.Add(new RaycastResult() {
			distance = 0f,
			index = 0f,
			module = this,
			screenPosition = eventData.position,
			gameObject = gameObject
		});
	}
}
