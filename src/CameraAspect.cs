using System.Collections;
using UnityEngine;

/// <summary>
/// Controls the extent of the camera forced vertically to match aspect ratio.
/// </summary>
[RequireComponent(typeof(Transform), typeof(Camera))]
public class CameraAspect : MonoBehaviour {
  private Transform transform;
  private Camera camera;

  /// <summary>
  /// Our estimation of the design width.  Based on the full size background camera.
  /// </summary>
  [SerializeField]
  private int designWidth;

  /// <summary>
  /// Height of the design output is aimed towards.
  /// </summary>
  [SerializeField]
  private int designHeight;

  /// <summary>
  /// Object within the world to be aligned to screen.
  /// </summary>
  [SerializeField]
  private Transform worldAffixPivot;

  /// <summary>
  /// Object within the interface to be aligned to screen.
  /// </summary>
  [SerializeField]
  private RectTransform interfaceAffixPivot;

  protected void Awake() {
    transform = GetComponent<Transform>();
    camera = GetComponent<Camera>();
  }

  protected IEnumerator Start() {
    // It appears as though we need to skip a frame before camera sizes are predictable to the app.
    yield return null;

    // Expected orthographic size from the designed aspect width (which is a little odd)
    float designRatio = (float)designWidth / designHeight;
    float orthoSize = camera.orthographicSize;
    // Keeps the designed horizontal extent fixed. With 1080x1920 design, ortho 10 and a 9:18
    // screen, the ortho size becomes 10*0.5625/0.5 = 11.25.
    float orthoSizeWidth = orthoSize * designRatio;
    float screenRatio = (float)Screen.width / Screen.height;
    float screenOrthoSize = orthoSizeWidth / screenRatio;

    camera.orthographicSize = screenOrthoSize;

    // Wait another frame to confirm changes with predictable perspective matrix results.
    yield return null;

    // Calculate the distance between the resting points of the menu and the field.
    float worldAffix = camera.WorldToViewportPoint(worldAffixPivot.TransformPoint(Vector2.zero)).y;
    float interfaceAffix = camera.WorldToViewportPoint(interfaceAffixPivot.TransformPoint(Vector2.zero)).y;
    Vector3 position = transform.position;
    // Viewport y spans 0 to 1 across 2*orthoSize world units, so a 0.1 viewport gap moves the
    // camera 0.1*2*11.25 = 2.25 units.
    position.y += (worldAffix - interfaceAffix) * screenOrthoSize * 2f;
    transform.position = position;
  }
}
