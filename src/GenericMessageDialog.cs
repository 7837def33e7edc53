/*
 * A singleton message dialog that shows a title and a message and runs the caller's callback when
 * it is closed with back.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityStandardAssets.Utility;

public class GenericMessageDialog : Singleton<GenericMessageDialog>, BasicButton.IClickHandler,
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

    /// <summary>
    /// Hides first, then runs the callback once and clears it, so a second back press cannot run it
    /// again.
    /// </summary>
    void IMenuListener.OnBackClicked() {
        Singleton<MenuController>.Shared.Hide(this);

        if (onCloseCallback != null) {
            Debug.Log("Permission 7 (back)");
            onCloseCallback();
            onCloseCallback = null;
        }
    }

    /// <summary>
    /// No click is handled here; false is returned for every button.
    /// </summary>
    bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
        return false;
    }

    protected void Awake() {
        Register();
    }

    protected void Start() {
    }

    /// <summary>
    /// Only fills the text and stores the callback; it does not show the dialog, and a new call
    /// replaces any callback not yet run.
    /// </summary>
    public void ShowMessage(string title, string message, UnityAction callback) {
        Debug.Log("Permission 6");

        titleMessage.text = title;
        displayMessage.text = message;
        onCloseCallback = callback;
    }

    /// <summary>
    /// Disabling drops a pending callback without running it.
    /// </summary>
    protected void OnDisable() {
        onCloseCallback = null;
    }

    private IEnumerator EnableInteria() {
        yield return new WaitForSeconds(0.1f);
    }

    [SerializeField]
    private TextMeshProUGUI titleMessage;

    [SerializeField]
    private TextMeshProUGUI displayMessage;

    private UnityAction onCloseCallback;
}
