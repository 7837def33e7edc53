/*
 * Pops up a "+Ns" bubble when time is added: Show sets the text and activates the object, and
 * OnEnable then resets and scales in the icon and bubble and starts a timed hide. After 1.2 s the
 * icon flies to the timer while the bubble shrinks, and the object deactivates itself after 2.5 s
 * in all.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class TimeExtensionView : MonoBehaviour {

    [SerializeField]
    private GameObject speechBubble;
    [SerializeField]
    private Transform timer;
    [SerializeField]
    private GameObject icon;
    [SerializeField]
    private TextMeshProUGUI textBox;

    /// <summary>
    /// Captured once, so each showing starts the icon from its original spot after the previous one
    /// moved it to the timer.
    /// </summary>
    private Vector3 initialIconPos;

    void Awake()
    {
        initialIconPos = icon.transform.localPosition;
    }

    public void Show(int time)
    {
        // With 10 the text reads +10s.
        textBox.text = "+" + time + "s";
        gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        icon.transform.localPosition = initialIconPos;

        icon.transform.localScale = Vector3.zero;
        speechBubble.transform.localScale = Vector3.zero;

        iTween.ScaleTo(speechBubble, Vector3.one, 0.3f);
        iTween.ScaleTo(icon, Vector3.one, 0.3f);

        StartCoroutine(HideSelf());
    }

    private IEnumerator HideSelf()
    {
        yield return new WaitForSeconds(1.2f);

        iTween.MoveTo(icon, timer.position, 0.8f);
        iTween.ScaleTo(speechBubble, Vector3.zero, 0.3f);

        yield return new WaitForSeconds(0.8f);

        iTween.ScaleTo(icon, Vector3.zero, 0.3f);

        yield return new WaitForSeconds(0.5f);

        gameObject.SetActive(false);
    }
}
