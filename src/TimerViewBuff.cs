/*
 * Shows a buff timer. RunTimer picks the glass or rainbow icon, plays the rainbow image's Enter
 * trigger for the rainbow buff and reveals the clock. Update then drains the radial overlay from
 * full to empty over showTime on scaled Time.time. When the timer expires or ClearRainbowEffect is
 * called, the clock hides and the rainbow animator receives Exit.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class TimerViewBuff : TimerView
{
    [SerializeField] private Image timerIcon;
    [SerializeField] private Sprite rainbowIcon;
    [SerializeField] private Sprite glassIcon;
    [SerializeField] private GameObject rainbowImage;
    [SerializeField] private Animator rainbowAnimator;

    private float startTime;
    private float endTime;
    private float showTime;
    private bool running;
    
    public enum BuffIcon
    {
        rainbow,
        glass
    }

    void Awake()
    {
        rainbowImage.SetActive(false);
        clockRect.gameObject.SetActive(false);
        rainbowImage.transform.localEulerAngles = new Vector3(0, 0, 120);
    }

    public void RunTimer(float showTime, BuffIcon icon)
    {
        startTime = Time.time;
        endTime = Time.time + showTime;
        this.showTime = showTime;
        if (icon == BuffIcon.glass)
        {
            rainbowImage.SetActive(false);
            timerIcon.sprite = glassIcon;
        }

        if (icon == BuffIcon.rainbow)
        {
            rainbowImage.SetActive(true);
            rainbowAnimator.SetTrigger("Enter");
            timerIcon.sprite = rainbowIcon;
        }

        running = true;

        clockRect.gameObject.SetActive(true);
    }

    void Update()
    {
        if (!running)
            return;

        // This is the fraction remaining. With showTime 4 and 1 second elapsed it is 1 - 1/4 =
        // 0.75, and Clamp01 holds it at 0 after expiry.
        var newTimer = Mathf.Clamp01(1 - (Time.time - startTime) / (endTime - startTime));
        radialOverlay.fillAmount = newTimer;

        if (newTimer <= 0)
        {
            running = false;
            clockRect.gameObject.SetActive(false);
            // Exit is sent only if the rainbow image is active, and the image is not deactivated
            // here.
            if (rainbowImage.activeInHierarchy)
                rainbowAnimator.SetTrigger("Exit");
        }
    }

    public void ClearRainbowEffect()
    {
        running = false;
        clockRect.gameObject.SetActive(false);
        if (rainbowImage.activeInHierarchy)
        {
            // Unlike expiry in Update, this hides the image at once, before Exit is set.
            rainbowImage.SetActive(false);
            rainbowAnimator.SetTrigger("Exit");
        }
    }
}
