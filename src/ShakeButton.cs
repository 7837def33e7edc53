/*
 * A shake button with a cooldown: a non-cancel release made while ready calls Play's shake handler
 * and starts the cooldown, and Update counts it down while refreshing the greyed icons and radial
 * overlay. Start shows the Spanish icon when the system language is Spanish and the default icon
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShakeButton : BasicButton
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Image iconES;
    [SerializeField]
    private Color iconDisabledColor;
    [SerializeField]
    private Image overlay;

    [SerializeField]
    private float cooldown;
    /// <summary>
    /// IsReady holds once this reaches 0 or below; it counts down in scaled time, so a zero
    /// timeScale also stops the cooldown.
    /// </summary>
    private float cooldownTimer = 0f;

    public bool IsReady { get { return cooldownTimer <= 0f; } }

    protected override void Start()
    {
        if(Application.systemLanguage == SystemLanguage.Spanish)
        {
            iconES.gameObject.SetActive(true);
            icon.gameObject.SetActive(false);
        }
        else
        {
            iconES.gameObject.SetActive(false);
            icon.gameObject.SetActive(true);
        }
        UpdateVisuals();
    }

    protected void Update()
    {
        if(!IsReady)
        {
            cooldownTimer -= Time.deltaTime;

            UpdateVisuals();
        }
    }

    private void UpdateVisuals()
    {
        if(IsReady)
        {
            icon.color = Color.white;
            iconES.color = Color.white;
            overlay.enabled = false;
        }
        else
        {
            icon.color = iconDisabledColor;
            iconES.color = iconDisabledColor;
            overlay.enabled = true;
            // The overlay fill is the fraction of cooldown remaining: with cooldown 5 and 2 s left
            // it is 0.4.
            overlay.fillAmount = Mathf.Clamp01(cooldownTimer / cooldown);
        }
    }

    protected override void OnReleased(bool isCancel)
    {
        if(IsReady && !isCancel)
        {
            Play.Shared.OnShakePressed();

            cooldownTimer = cooldown;

            UpdateVisuals();
        }

        base.OnReleased(true);
    }
}
