using UnityEngine;
using UnityEngine.Assertions;

public class PlayEnvironment : MonoBehaviour
{
	public enum AreaSizes
	{
		XS = 0,
		S,
		M,
		L,
		XL
	}
	/// <summary>
	/// Must equal the number of AreaSizes values; the per-size arrays are indexed by size.
	/// </summary>
	public const int AreaSizeCount = 5;
	public enum Areas
	{
		Entire = 0,
		Bottom,
		Top,
		Inside,
		Outside
	}

	//Whole of both arcs
	[SerializeField]
	private float width;
	[SerializeField]
	private float bottom;
	[SerializeField]
	private float top;

	//Bottom area
	[SerializeField]
	private float bottomAreaBottom;
	[SerializeField]
	private float[] bottomAreaHeight;

	//Top area
	[SerializeField]
	private float topAreaMiddle;
	[SerializeField]
	private float[] topAreaHeight;

	//Central area
	[SerializeField]
	private float centralAreaMiddle;
	//Inside radius (as large as possible without touching the top circle)
	[SerializeField]
	private float[] insideRadius;
	//Outside radius (as small as possible but large enough for the element to fit)
	[SerializeField]
	private float[] outsideRadius;

	[SerializeField]
	private Transform elementContainer;

	//
	//Properties
	//
	public Rect Area
	{
		// The area is centred horizontally on x = 0 and spans from bottom to top.
		get { return new Rect(-width * 0.5f, bottom, width, top - bottom); }
	}
	public Rect GetBottomArea(AreaSizes size)
	{
		// Out-of-range sizes are clamped to XS or XL, but a serialized array shorter than
		// AreaSizeCount still throws.
		float height = bottomAreaHeight[Mathf.Clamp((int)size, 0, AreaSizeCount - 1)];
		return new Rect(-width * 0.5f, bottomAreaBottom, width, height);
	}
	public Rect GetTopArea(AreaSizes size)
	{
		float height = topAreaHeight[Mathf.Clamp((int)size, 0, AreaSizeCount - 1)];
		// The top area is centred vertically on topAreaMiddle, e.g. middle 5 and height 2 give a
		// rect from y 4 to y 6.
		return new Rect(-width * 0.5f, topAreaMiddle - height * 0.5f, width, height);
	}
	public Vector2 Center
	{
		get { return new Vector2(0f, centralAreaMiddle); }
	}
	public float GetInsideRadius(AreaSizes size)
	{
		return insideRadius[Mathf.Clamp((int)size, 0, AreaSizeCount - 1)];
	}
	public float GetOutsideRadius(AreaSizes size)
	{
		return outsideRadius[Mathf.Clamp((int)size, 0, AreaSizeCount - 1)];
	}

	//Automatically assign any arrays with the correct sizes
	protected void Reset()
	{
		bottomAreaHeight = new float[AreaSizeCount];
		topAreaHeight = new float[AreaSizeCount];
		insideRadius = new float[AreaSizeCount];
		outsideRadius = new float[AreaSizeCount];
	}
	//
	//Setup
	//
	protected void Start()
	{
		// The play element starts hidden until it is shown explicitly.
		ChangeElementVisibility(false);
	}

	/// <summary>
	/// Changes the visibility of the play element.
	/// </summary>
	/// <param name="isVisible">If set to <c>true</c> is visible.</param>
	public void ChangeElementVisibility(bool isVisible)
	{
		elementContainer.gameObject.SetActive(isVisible);
	}
}
