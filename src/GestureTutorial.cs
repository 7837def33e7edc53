/*
 * Shows a hand sprite swiping along a parabolic arc whenever the tutorial asks for a gesture. Each
 * frame Update reads the gesture mode from Tutorial.State, and a change of mode sends a visible
 * hand into Leaving and restarts the first-loop delay. On unscaled time the hand cycles through
 * four states: Left waits, Entering fades it in, Animating slides it across Width along GetYForX,
 * and Leaving fades it out.
 */
using UnityEngine;

public class GestureTutorial : MonoBehaviour
{
	private enum States
	{
		Left,
		Entering,
		Animating,
		Leaving
	}

	public enum Modes
	{
		None,
		Short,
		Long
	}

	/// <summary>
	/// Only Short uses shortWidth; Long and None both give longWidth.
	/// </summary>
	public float Width
	{
		get
		{
			return (mode != Modes.Short) ? longWidth : shortWidth;
		}
	}

	private bool isRequiredByTutorial;

	private bool isTouchActive;

	[SerializeField]
	private float arcExponentialFactor;

	[SerializeField]
	private float enterLeaveDuration;

	[SerializeField]
	private float enterLeaveScale;

	[SerializeField]
	private float restDuration;

	[SerializeField]
	private SpriteRenderer hand;

	[SerializeField]
	private Sprite handSprite;

	[SerializeField]
	private Sprite handSpritePressed;

	[SerializeField]
	private TrailRenderer trail;

	[SerializeField]
	private float shortWidth;

	[SerializeField]
	private float longWidth;

	[SerializeField]
	private float handTravelSpeed;

	[SerializeField]
	private float firstLoopDelay;

	private Modes mode;

	private States state;

	/// <summary>
	/// Seconds spent in the current state, reset to zero on each state change.
	/// </summary>
	private float stateTimer;

	/// <summary>
	/// Counts down firstLoopDelay after a mode change, and only while Left has already rested for
	/// restDuration.
	/// </summary>
	private float delayTimer;

	private Vector3 baseHandScale;

	protected void Start()
	{
		mode = Modes.None;
		state = States.Left;
		hand.enabled = false;
		stateTimer = 0f;
		delayTimer = firstLoopDelay;
		// Captured once so that the enter and leave scaling multiplies the authored scale instead
		// of compounding it.
		baseHandScale = hand.transform.localScale;
	}

	protected void Update()
	{
		Modes gestureMode = Tutorial.State.GestureMode;
		if (gestureMode != mode)
		{
			// A hand that is entering or swiping starts fading out with the unpressed sprite,
			// while Left and Leaving carry on as they are.
			switch (state)
			{
			case States.Entering:
				state = States.Leaving;
				hand.sprite = handSprite;
				break;
			case States.Animating:
				state = States.Leaving;
				stateTimer = 0f;
				hand.sprite = handSprite;
				break;
			}
			mode = gestureMode;
			delayTimer = firstLoopDelay;
		}
		// Unscaled time keeps the demo running even when Time.timeScale is zero.
		stateTimer += Time.unscaledDeltaTime;
		switch (state)
		{
		case States.Entering:
		{
			float enterProgress = Mathf.Clamp01(stateTimer / enterLeaveDuration);
			hand.color = new Color(1f, 1f, 1f, enterProgress);
			hand.transform.localScale = baseHandScale * Mathf.Lerp(enterLeaveScale, 1f, enterProgress);
			if (stateTimer >= enterLeaveDuration)
			{
				state = States.Animating;
				stateTimer = 0f;
				hand.sprite = handSpritePressed;
				hand.color = Color.white;
				hand.transform.localScale = baseHandScale;
			}
			break;
		}
		case States.Leaving:
		{
			float leaveProgress = Mathf.Clamp01(stateTimer / enterLeaveDuration);
			hand.color = new Color(1f, 1f, 1f, 1f - leaveProgress);
			hand.transform.localScale = baseHandScale * Mathf.Lerp(1f, enterLeaveScale, leaveProgress);
			if (stateTimer >= enterLeaveDuration)
			{
				state = States.Left;
				stateTimer = 0f;
				hand.enabled = false;
			}
			break;
		}
		case States.Animating:
		{
			// With Width 4 and speed 2 the swipe takes 2 seconds, and at 1 second the hand is at x
			// 0, the arc's vertex.
			float travelDuration = Width / handTravelSpeed;
			float travelProgress = Mathf.Clamp01(stateTimer / travelDuration);
			float handX = Mathf.Lerp(-Width * 0.5f, Width * 0.5f, travelProgress);
			hand.transform.localPosition = new Vector2(handX, GetYForX(handX));
			if (travelProgress >= 1f)
			{
				state = States.Leaving;
				stateTimer = 0f;
				hand.sprite = handSprite;
			}
			break;
		}
		case States.Left:
			if (mode != Modes.None && stateTimer >= restDuration)
			{
				if (delayTimer > 0f)
				{
					delayTimer -= Time.unscaledDeltaTime;
					break;
				}
				state = States.Entering;
				stateTimer = 0f;
				hand.enabled = true;
				hand.sprite = handSprite;
				// Start at the arc's left end, so the fade-in happens where the swipe begins.
				float startX = -Width * 0.5f;
				hand.transform.localPosition = new Vector2(startX, GetYForX(startX));
			}
			break;
		}
	}

	/// <summary>
	/// Parabola through the local origin: with factor 0.5, x 2 gives y 2, and a negative factor
	/// bends the arc downward.
	/// </summary>
	public float GetYForX(float x)
	{
		return arcExponentialFactor * x * x;
	}

	protected void OnDrawGizmos()
	{
		if (transform != null)
		{
			Matrix4x4 matrix = Gizmos.matrix;
			Color color = Gizmos.color;
			try
			{
				Gizmos.matrix = transform.localToWorldMatrix;
				Gizmos.color = Color.green;
				float step = 0.25f;
				// Draws 32 segments from x -4 to 4, and Epsilon keeps the last start at 3.75
				// despite accumulated float error.
				for (float x = -4f; x < 4f - step + Mathf.Epsilon; x += step)
				{
					float y = arcExponentialFactor * x * x;
					float nextX = x + step;
					float y2 = arcExponentialFactor * nextX * nextX;
					Gizmos.DrawLine(new Vector2(x, y), new Vector2(nextX, y2));
				}
			}
			finally
			{
				// Restoring the saved matrix and color leaves other gizmo drawing unaffected.
				Gizmos.matrix = matrix;
				Gizmos.color = color;
			}
		}
	}
}
