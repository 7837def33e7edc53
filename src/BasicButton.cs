/*
 * Turns pointer events into a press and release cycle for one pointer at a time. A down on an
 * interactable button records the pointer id, bumps the target down to BumpScale and plays a press
 * sound. A later exit, up, blocked drag, parent canvas group turning non-interactable, or disable
 * clears the id and releases. Only an up whose event is not yet used counts as a click, which is
 * then passed up the hierarchy to IClickHandler implementers. Drag begin, drag and end events are
 * re-sent up the parent hierarchy.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BasicButton : UIBehaviour, IPointerDownHandler, IPointerExitHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
	public const float BumpScale = 0.925f;
	protected int? pointerId;
	RectTransform rectTransform;
	CanvasGroup canvasGroup;

	[SerializeField]
	RectTransform bumpTarget;
	public RectTransform BumpTarget {
		get { return bumpTarget; }
		set { bumpTarget = value; }
	}
	public bool IsPressInProgress => pointerId.HasValue;

	[SerializeField]
	bool preventBump;
	[SerializeField]
	bool preventSound;

	void IPointerDownHandler.OnPointerDown(PointerEventData eventData) {
		if (canvasGroup != null && ! canvasGroup.interactable) {
			return;
		}
		// While one press is active, a second pointer is ignored, so multi-touch cannot restart
		// the bump.
		if (pointerId.HasValue) {
			return;
		}
		pointerId = eventData.pointerId;
		OnPressed();
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData) {
		if (!pointerId.HasValue || pointerId.Value != eventData.pointerId) {
			return;
		}
		pointerId = null;
		OnReleased(true);
	}

	void IPointerUpHandler.OnPointerUp(PointerEventData eventData) {
		if (!pointerId.HasValue || pointerId.Value != eventData.pointerId) {
			return;
		}
		pointerId = null;
		bool isCancel;
		// Marking the event used claims the release; if something else already used it, the press
		// ends as a cancel with no click.
		if (! eventData.used) {
			eventData.Use();
			isCancel = false;

		} else {
			isCancel = true;
		}
		OnReleased(isCancel);
	}

	void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) {
		if (transform.parent != null) {
			ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.beginDragHandler);
		}
	}

	/// <summary>
	/// ExecuteHierarchy returns the object that handled the drag, so a non-null result means a
	/// parent took the drag over.
	/// </summary>
	void IDragHandler.OnDrag(PointerEventData eventData) {
		//Only cancels the button's release result if something is blocking
		//from the outside.
		if (transform.parent != null && ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.dragHandler) != null && pointerId != null) {
			// The press ends here as cancelled, so the bump is restored and no click follows.
			pointerId = null;
			OnReleased(true);
		}
	}
	void IEndDragHandler.OnEndDrag(PointerEventData eventData) {
		if (transform.parent != null) {
			ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, eventData, ExecuteEvents.endDragHandler);
			if (pointerId != null) {
				OnReleased(true);
			}
		}		
	}

	protected override void Awake() {
		base.Awake();
		rectTransform = GetComponent<RectTransform>();
		if (bumpTarget == null) {
			// Without an assigned bump target, the button scales itself.
			bumpTarget = rectTransform;
		}
	}

	protected override void OnCanvasGroupChanged() {
		base.OnCanvasGroupChanged();
		// Caches the nearest parent canvas group, which OnPointerDown checks before accepting a
		// press.
		canvasGroup = GetComponentInParent<CanvasGroup>();
		if (canvasGroup != null && ! canvasGroup.interactable && pointerId != null) {
			pointerId = null;
			OnReleased(true);
		}
	}

	protected override void OnDisable() {
		if (pointerId != null) {
			pointerId = null;
			OnReleased(true);
		}
	}

	protected virtual void OnPressed() {
		if (! preventBump && bumpTarget != null) {
			bumpTarget.localScale = new Vector3(BumpScale, BumpScale, 1f);
		}
		PlayPressedSound();
	}

	protected virtual void OnReleased(bool isCancel) {
		if (! preventBump && bumpTarget != null) {
			bumpTarget.localScale = new Vector3(1f, 1f, 1f);
		}
		PlayReleasedSound(isCancel);

		if (! isCancel) {
			Hierarchy.HandleEvent<IClickHandler>(this, x => x.OnClicked(this));
		}
	}

	protected virtual void PlayPressedSound() {
		if (! preventSound) {
			SoundPlayer.Play(SoundPlayer.AudioClipNames.ButtonPress);
		}
	}

	protected virtual void PlayReleasedSound(bool isCancel) {
		if (isCancel) {
			return;
		}
		if (! preventSound) {
			SoundPlayer.Play(SoundPlayer.AudioClipNames.ButtonRelease);
		}
	}

	public void SetPreventBump(bool preventBump) {
		this.preventBump = preventBump;
	}

	public void SetPreventSound(bool preventSound) {
		this.preventSound = preventSound;
	}

	public interface IClickHandler {
		bool OnClicked(BasicButton source);
	}
}
