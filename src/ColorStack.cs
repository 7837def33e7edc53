/*
 * Blends a default color with a list of tint entries each frame and writes the result to every
 * listed Image. Entries can fade in or out over unscaled time and are applied in insertion order,
 * so later entries sit on top.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ColorStack : MonoBehaviour
{
	private Color defaultColor;

	[SerializeField]
	private Image[] images;

	private List<Instance> instances = new List<Instance>();

	public void Awake()
	{
		if (images.Length > 0)
		{
			defaultColor = images[0].color;
		}
	}

	public Instance CreateInstance(Color color, float duration = 0)
	{
		Instance instance = new Instance()
		{
			Color = color,
			State = true,
			StateChangeTime = Time.unscaledTime,
			StateChangeDuration = duration
		};

		instances.Add(instance);
		return instance;
	}

	public void RemoveInstance(Instance instance, float duration = 0)
	{
		if (duration == 0)
		{
			// With no duration the entry leaves at once; otherwise LateUpdate fades it out and
			// drops it when the fade completes.
			instances.Remove(instance);
		}
		else
		{
			if (!instance.State)
			{
				Debug.LogError("ColorStack instance already removed!");
				return;
			}
			instance.State = false;
			instance.StateChangeTime = Time.unscaledTime;
			instance.StateChangeDuration = duration;
		}
	}

	public void LateUpdate()
	{
		Color color = defaultColor;

		for (int i = 0; i < instances.Count; i++)
		{
			Instance instance = instances[i];
			float stateLerp = instance.StateChangeDuration <= float.Epsilon ? 1 : Mathf.Clamp01((Time.unscaledTime - instance.StateChangeTime) / instance.StateChangeDuration);

			if (!instance.State && stateLerp >= 1)
			{
				instances.RemoveAt(i--);
			}
			else
			{
				float instanceLerp = instance.State ? stateLerp : 1 - stateLerp;
				// Weight is the entry's alpha times its fade, e.g. red at alpha 0.5, fully faded
				// in, moves the running color halfway to red.
				color = Color.Lerp(color, instance.Color, instance.Color.a * instanceLerp);
			}
		}

		for (int i = 0; i < images.Length; i++)
		{
			images[i].color = color;
			images[i].enabled = color.a > 0f;
		}
	}

	[Serializable]
	public class Instance
	{
		public Color Color;
		public bool State;
		public float StateChangeTime;
		public float StateChangeDuration;
	}
}
