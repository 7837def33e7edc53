/*
 * Keeps one tinting entry in a ColorStack while the serialized color has any alpha. It creates the
 * entry on demand and removes it when alpha reaches zero or the component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorModifier : MonoBehaviour
{
	[SerializeField]
	private ColorStack stack;
	[SerializeField]
	private Color color;

	private ColorStack.Instance modInstance;

	public void OnDisable()
	{
		DiscardInstance();
	}

	public void LateUpdate()
	{
		if (color.a > 0f)
		{
			if (modInstance == null)
			{
				modInstance = stack.CreateInstance(color);
			}
			modInstance.Color = color;
		}
		else
		{
			DiscardInstance();
		}
	}

	private void DiscardInstance()
	{
		if (modInstance != null)
		{
			stack.RemoveInstance(modInstance);
			modInstance = null;
		}
	}
}
