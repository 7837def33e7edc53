/*
 * Gives a UI Graphic its own copy of its material while enabled and writes Progress into that
 * copy's _Progress shader property, so other graphics sharing the original material are not
 * changed. OnDisable puts the original back and destroys the copy.
 */
using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(Graphic))]
public class TimerMaterialController : MonoBehaviour
{
	private Graphic graphic;
	private Material original;
	private Material material;

	private static readonly int ProgressId = Shader.PropertyToID("_Progress");

	private float progress;

	public float Progress
	{
		get { return progress; }
		set
		{
			var changed = !Mathf.Approximately(progress, value);
			progress = value;

			if (changed && material != null)
				material.SetFloat(ProgressId, progress);
		}
	}

	protected void Awake()
	{
		graphic = GetComponent<Graphic>();
	}

	protected void OnEnable()
	{
		original = graphic.material;
		material = new Material(original);
		// Applies any Progress set while disabled, because the setter skips the shader while no
		// copy exists.
		material.SetFloat(ProgressId, progress);
		graphic.material = material;
	}

	protected void OnDisable()
	{
		if (material != null)
		{
			graphic.material = original;
			Destroy(material);
			material = null;
		}

		original = null;
	}
}
