/*
 * Clickable tab that moves up by pulledOffset and recolours its border while pulled. It reports
 * clicks to every IResponder found on itself or its parents. It also shows either an English or a
 * Spanish image, depending on the system language.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class Tab : MonoBehaviour
{
	public interface IResponder
	{
		void OnClicked(Tab source);
	}

    RectTransform rectTransform;
    [SerializeField]
    Image borderImage;
	[SerializeField]
	float pulledOffset;
	[SerializeField]
	Color pulledColor;

    [SerializeField]
    Image engImage;

    [SerializeField]
    Image espImage;
    
    /// <summary>
    /// Both are captured in Awake, so the unpulled visuals return to the authored colour and
    /// position. A new BaseBorderColor takes effect on the next ChangePulled.
    /// </summary>
    Color baseBorderColor;
    Vector3 originalPosition;

	List<IResponder> responders;

	public Color BaseBorderColor
	{
		get { return baseBorderColor; }
		set { baseBorderColor = value; }
	}

	protected void Awake ()
	{
		rectTransform = GetComponent<RectTransform>();
        baseBorderColor = borderImage.color;
		originalPosition = rectTransform.anchoredPosition;
		responders = new List<IResponder>();


        // Locales
        if (engImage != null && espImage != null)
        {
            if (Application.systemLanguage == SystemLanguage.Spanish)
            {
                engImage.gameObject.SetActive(false);
                espImage.gameObject.SetActive(true);
            }
            else
            {
                engImage.gameObject.SetActive(true);
                espImage.gameObject.SetActive(false);
            }
        }
	}

	public void ChangePulled (bool isPulled)
	{
		UpdateVisuals(isPulled);
	}

	void UpdateVisuals (bool isPulled)
	{
		rectTransform.anchoredPosition = originalPosition + new Vector3(0.0f, isPulled ? pulledOffset : 0.0f, 0.0f);
		borderImage.color = isPulled ? pulledColor : baseBorderColor;
	}


	public void OnClicked ()
	{
		// The list is reused for every click and cleared afterwards, so responders are not held
		// between clicks. Only active components are collected.
		GetComponentsInParent(false, responders);
		for (int i = 0; i < responders.Count; ++i)
			responders[i].OnClicked(this);
		responders.Clear();
	}
}
