/*
 * Hides the image whenever the slider sits at its minimum value and shows it otherwise, updating
 * on every value change.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaskedSlider : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private Slider slider;
    [SerializeField]
    private Image image;

    #endregion

    #region Functions

    protected void Awake()
    {
        if (slider)
        {
            slider.onValueChanged.AddListener(UpdateMask);
        }
    }
    public void UpdateMask(float val)
    {
        if (image)
            image.enabled = !Mathf.Approximately(val, slider.minValue);
    }

    #endregion
}
