/*
 * Shows an announcement with a title, text and a downloaded image, and tells an optional callback
 * whether it was closed by a button (true) or by back (false). ShowMessage must fill the fields
 * before the dialog is enabled, because OnEnable starts the image download from the stored URL. A
 * button click can also follow the announcement's deep link on to another dialog.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.Utility;

public class ImageAnnouncementDialog : Singleton<ImageAnnouncementDialog>, BasicButton.IClickHandler,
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

        if (onCloseCallback != null) {
            onCloseCallback(false);
            onCloseCallback = null;
        }
    }

    /// <summary>
    /// Any button closes the dialog, and the callback fires before the deep link opens the next
    /// dialog.
    /// </summary>
    bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
        Singleton<MenuController>.Shared.Hide(this);

        if (onCloseCallback != null) {
            onCloseCallback(true);
            onCloseCallback = null;
        }

        // Only the deep links Collection and BuyJars lead anywhere; any other value just closes.
        if (announcement.DeepLink == "Collection") {
            Singleton<MenuController>.Shared.Show(Singleton<CollectionDialog>.Shared);
        }
        else if (announcement.DeepLink == "BuyJars") {
            Singleton<BuyDialog>.Shared.Show(BuyDialog.Pages.Jars);
        }

        return false;
    }

    protected void Awake() {
        Register();
    }

    protected void Start() {
    }

    /// <summary>
    /// Resets the view to a loading state, with the spinner on, the image hidden and both buttons
    /// hidden until LoadImage finishes.
    /// </summary>
    public void ShowMessage(POAnnouncement announcement, UnityAction<bool> callback = null) {
        this.announcement = announcement;
        titleMessage.text = announcement.Title;
        displayMessage.text = announcement.Announcement_ENG;
        onCloseCallback = callback;

        imageUrl = announcement.ImageUrl;
        spinner.gameObject.SetActive(true);
        announcementImage.enabled = false;

        goButton.SetActive(false);
        closeButton.SetActive(false);
    }

    protected void OnDisable() {
        onCloseCallback = null;
    }

    protected void OnEnable() {
        StartCoroutine(LoadImage());
    }

    private IEnumerator LoadImage() {
        // With no URL the coroutine ends at once, leaving the spinner on and both buttons hidden.
        if (imageUrl == null)
            yield break;

        var www = new WWW(imageUrl);

        float timer = 0.0f;
        // Polls each frame until the download is done or timeOut seconds (20 by default) of frame
        // time have passed; either way the close button appears next.
        while (www.isDone == false && (timer += Time.deltaTime) < timeOut) {
            yield return null;
        }

        closeButton.SetActive(true);
        // Still waits for the download to complete before swapping the spinner for the image.
        yield return www;

        spinner.gameObject.SetActive(false);
        announcementImage.enabled = true;
        // The go button appears only when the deep link is non-empty.
        if (announcement.DeepLink != null && announcement.DeepLink.Length > 0) {
            goButton.SetActive(true);
        }

        announcementImage.texture = www.texture;
        // The float cast avoids integer division: an 800 by 600 texture gives 1.333 rather than 1.
        announcementImage.GetComponent<AspectRatioFitter>().aspectRatio = (float)www.texture.width / www.texture.height;
        announcementImage.color = Color.white;
    }

    private void LoadAnnouncement(bool isLoading, bool isCanceled = false) {
        spinner.gameObject.SetActive(isLoading && !isCanceled);
        announcementImage.enabled = !isLoading && !isCanceled;
        if (isLoading) {
            goButton.SetActive(!isLoading);
        } else if (announcement.DeepLink != null && announcement.DeepLink.Length > 0) {
            goButton.SetActive(!isLoading || !isCanceled);
        }

        closeButton.SetActive(!isLoading || isCanceled);
    }

    [SerializeField]
    private TextMeshProUGUI titleMessage;

    [SerializeField]
    private TextMeshProUGUI displayMessage;

    [SerializeField]
    private RawImage announcementImage;

    [SerializeField]
    private LoadSpinner spinner;

    [SerializeField]
    private GameObject goButton;

    [SerializeField]
    private GameObject closeButton;

    POAnnouncement announcement;
    private string imageUrl;
    private UnityAction<bool> onCloseCallback;

    [SerializeField]
    private float timeOut = 20;
}
