/*
 * Shows a message that depends on whether notifications are on, refreshed each time the dialog is
 * enabled.
 */
using TMPro;
using UnityEngine;

public class NotificationsDialog : Singleton<NotificationsDialog>, BasicButton.IClickHandler,
    IMenuListener {
    //
    // Behaviour
    //
    void IMenuListener.OnBegan() {
    }

    void IMenuListener.OnEnded() {
    }

    void IMenuListener.OnSuspended() {
    }

    void IMenuListener.OnResumed() {
    }

    void IMenuListener.OnBackClicked() {
        Singleton<MenuController>.Shared.Hide(this);
    }

    bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
        // Clicks are left unhandled.
        return false;
    }

    protected void Awake() {
        Register();
    }

    protected void Start() {
    }

    private void OnEnable() {
        UpdateNotifcationText();
    }

    private void UpdateNotifcationText() {
        // The two serialized strings are localization keys, not text; the matching key is looked
        // up on each refresh, so the message follows the current language and setting.
        displayMessage.SetText(Notifications.NotificationsEnabled ? I2.Loc.ScriptLocalization.Get(enabledMessage) : I2.Loc.ScriptLocalization.Get(disabledMessage));
    }

    [SerializeField]
    private TextMeshProUGUI displayMessage;
    [SerializeField]
    private string enabledMessage;
    [SerializeField]
    private string disabledMessage;
}
