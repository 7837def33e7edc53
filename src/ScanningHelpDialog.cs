/*
 * Help dialog for scanning that registers itself with its singleton base. Back closes it through
 * the menu controller, and a button plays the scan tutorial video. Each time it is enabled, its
 * scroll view is reset to the top after a short delay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ScanningHelpDialog
  : Singleton<ScanningHelpDialog>
  , BasicButton.IClickHandler
  , IMenuListener
{

  [SerializeField] private BasicButton videoInstructionsButton;
  [SerializeField] private ScrollRect scrollRect;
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
  /// Returns true only for the video button, which hands playback to the scan dialog. Any other
  /// button returns false.
  /// </summary>
  bool BasicButton.IClickHandler.OnClicked(BasicButton source)
  {
    if (source == this.videoInstructionsButton)
    {
      ScanDialog.Shared.PlayTutorialVideo();
      return true;
    }

    return false;
  }

#endregion

  protected void Awake()
  {
    this.Register();
  }

  protected void Start()
  {
  }
  /// <summary>
  /// Inertia stays off from enabling until the coroutine runs.
  /// </summary>
  void OnEnable()
  {
    scrollRect.inertia = false;

    StartCoroutine(EnableInteria());

  }
  /// <summary>
  /// Waits 0.1 seconds, then sets the normalized vertical position to 1, which is the top of a
  /// Unity ScrollRect, and turns inertia back on.
  /// </summary>
  IEnumerator EnableInteria()
  {
    yield return new WaitForSeconds(0.1f);
    scrollRect.verticalNormalizedPosition = 1f;
    scrollRect.inertia = true;
  }

}
