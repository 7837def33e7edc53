/*
 * Settings dialog that registers itself with its singleton base and routes its buttons. The
 * more-games button first sets the dialog's open source and then shows it. The advertising and
 * code buttons show their own dialogs. Back hides this dialog. On wake, the reset, ad console and
 * announcement buttons are turned off outside debug builds. On start, the version label is filled
 * in.
 */
using UnityEngine;
using TMPro;

public class SettingsDialog
  : Singleton<SettingsDialog>
  , BasicButton.IClickHandler
  , IMenuListener
{
  private const string PRIVACY_POLICY_URL = "http://www.studio.example/privacy-policy/";
  [SerializeField] private TextMeshProUGUI versionNumber;
  [SerializeField] private BasicButton moreGamesButton;
  [SerializeField] private BasicButton advertisingButton;
  [SerializeField] private BasicButton vipCodeButton;
  [SerializeField] private GameObject resetButton;
  [SerializeField] private GameObject adConsoleButton;
  [SerializeField] private GameObject announcementDebugButton;

#region IMenuListener Implementation

  void IMenuListener.OnBegan()
  {
  }

  void IMenuListener.OnEnded()
  {
  }

  void IMenuListener.OnSuspended()
  {
  }

  void IMenuListener.OnResumed()
  {
  }

  void IMenuListener.OnBackClicked()
  {
    MenuController.Shared.Hide(this);
  }

#endregion

#region BasicButton.IClickHandler Implementation

  /// <summary>
  /// Returns true when one of the three known buttons handled the click, and false for any other
  /// source.
  /// </summary>
  bool BasicButton.IClickHandler.OnClicked(BasicButton source)
  {
    if (source == this.moreGamesButton)
    {
      // The open source is set before showing, so the more-games dialog already knows on display
      // that it was opened from settings.
      MoreGamesDialog.Shared.SetMoreGamesOpenSource(MoreGamesDialog.MoreGamesOpenSource.SettingsMenu);
      MenuController.Shared.Show(MoreGamesDialog.Shared);
      return true;
    }
    if (source == this.advertisingButton)
    {
      MenuController.Shared.Show(AdvertisingInformationDialog.Shared);
      return true;
    }
    if (source == this.vipCodeButton)
    {
      MenuController.Shared.Show(VIPCodesDialog.Shared);
      return true;
    }

    return false;
  }

#endregion

  /// <summary>
  /// These buttons are only turned off, never turned back on, so their scene state decides whether
  /// they show in debug builds.
  /// </summary>
  protected void Awake()
  {
    this.Register();
    if (!Debug.isDebugBuild)
    {
      this.resetButton.SetActive(false);
      this.adConsoleButton.SetActive(false);
      this.announcementDebugButton.SetActive(false);
    }

  }

  protected void Start()
  {
    // The localized "Version" text is used as a format string, with the version string filling its
    // first placeholder.
    this.versionNumber.text = string.Format(I2.Loc.ScriptLocalization.Get("Version"), MobileOS.VersionString);
  }
}
