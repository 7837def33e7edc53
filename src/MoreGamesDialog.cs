/*
 * A dialog of five buttons, each opening another game's store page through Application.OpenURL.
 * Every button has three URLs set in the Inspector: one for iPhone and tvOS, one for Android, and
 * a fallback used on any other platform, such as the editor or desktop. Back hides the dialog.
 */
using UnityEngine;
using UnityEngine.Events;

public class MoreGamesDialog : Singleton<MoreGamesDialog>, BasicButton.IClickHandler,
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
    /// Back only hides the dialog; nothing else is reset.
    /// </summary>
    void IMenuListener.OnBackClicked() {
        Singleton<MenuController>.Shared.Hide(this);
    }

    bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
        // The buttons are checked in turn by reference; the first match picks its URL by platform,
        // opens it and returns true to mark the click handled.
        if (source == worldVacationButton) {
            string url;

            // iPhone and tvOS share the Apple store URL, Android gets the Google Play one, and
            // every other platform, the editor included, gets the fallback.
            switch (Application.platform) {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.tvOS:
                    url = worldVacationAppStoreUrl;
                    break;
                case RuntimePlatform.Android:
                    url = worldVacationGooglePlayStoreUrl;
                    break;
                default:
                    url = worldVacationFallbackUrl;
                    break;
            }

            Application.OpenURL(url);

            return true;
        }

        // Same platform choice as above, with this button's own three URLs.
        if (source == whosNextButton) {
            string url;

            switch (Application.platform) {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.tvOS:
                    url = whosNextAppStoreUrl;
                    break;
                case RuntimePlatform.Android:
                    url = whosNextGooglePlayStoreUrl;
                    break;
                default:
                    url = whosNextFallbackUrl;
                    break;
            }

            Application.OpenURL(url);

            return true;
        }

        // Same platform choice again, with this button's three URLs.
        if (source == shopkinsRunButton) {
            string url;

            switch (Application.platform) {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.tvOS:
                    url = shopkinsRunAppleAppStoreUrl;
                    break;
                case RuntimePlatform.Android:
                    url = shopkinsRunGooglePlayStoreUrl;
                    break;
                default:
                    url = shopkinsRunFallbackUrl;
                    break;
            }

            Application.OpenURL(url);

            return true;
        }

        // Same platform choice, with this button's three URLs.
        if (source == shopkinsWorldButton) {
            string url;

            switch (Application.platform) {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.tvOS:
                    url = shopkinsWorldAppleAppStoreUrl;
                    break;
                case RuntimePlatform.Android:
                    url = shopkinsWorldGooglePlayStoreUrl;
                    break;
                default:
                    url = shopkinsWorldFallbackUrl;
                    break;
            }

            Application.OpenURL(url);

            return true;
        }

        // Last button, same platform choice with its own three URLs.
        if (source == shoppieStyleButton) {
            string url;

            switch (Application.platform) {
                case RuntimePlatform.IPhonePlayer:
                case RuntimePlatform.tvOS:
                    url = shoppieStyleAppleAppStoreUrl;
                    break;
                case RuntimePlatform.Android:
                    url = shoppieStyleGooglePlayStoreUrl;
                    break;
                default:
                    url = shoppieStyleFallbackUrl;
                    break;
            }

            Application.OpenURL(url);

            return true;
        }

        // A click from any other button is left unhandled.
        return false;
    }

    protected void Awake() {
        Register();
    }

    protected void Start() {
    }

    public void SetMoreGamesOpenSource(MoreGamesOpenSource source) {
    }

    /// <summary>
    /// Button references that OnClicked compares by reference against the clicked source.
    /// </summary>
    [SerializeField]
    private BasicButton worldVacationButton;

    [SerializeField]
    private BasicButton whosNextButton;

    [SerializeField]
    private BasicButton shopkinsRunButton;

    [SerializeField]
    private BasicButton shopkinsWorldButton;

    [SerializeField]
    private BasicButton shoppieStyleButton;

    /// <summary>
    /// Store URLs, three per button, of which OnClicked picks one by the running platform.
    /// </summary>
    [SerializeField]
    private string worldVacationAppStoreUrl;

    [SerializeField]
    private string worldVacationGooglePlayStoreUrl;

    [SerializeField]
    private string worldVacationFallbackUrl;

    [SerializeField]
    private string whosNextAppStoreUrl;

    [SerializeField]
    private string whosNextGooglePlayStoreUrl;

    [SerializeField]
    private string whosNextFallbackUrl;

    [SerializeField]
    private string shopkinsRunAppleAppStoreUrl;

    [SerializeField]
    private string shopkinsRunGooglePlayStoreUrl;

    [SerializeField]
    private string shopkinsRunFallbackUrl;

    [SerializeField]
    private string shopkinsWorldAppleAppStoreUrl;

    [SerializeField]
    private string shopkinsWorldGooglePlayStoreUrl;

    [SerializeField]
    private string shopkinsWorldFallbackUrl;

    [SerializeField]
    private string shoppieStyleAppleAppStoreUrl;

    [SerializeField]
    private string shoppieStyleGooglePlayStoreUrl;

    [SerializeField]
    private string shoppieStyleFallbackUrl;

    public enum MoreGamesOpenSource {
        MainMenu,
        SettingsMenu
    }

    private MoreGamesOpenSource moreGamesOpenSource;
}
