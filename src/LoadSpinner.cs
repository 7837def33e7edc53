/*
 * Rotates the foreground in discrete steps rather than smoothly, making one full turn per period
 * using unscaled time.
 */
using UnityEngine;


public class LoadSpinner : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private RectTransform foreground;
    [SerializeField]
    private float period;
    [SerializeField]
    private int segments;
    private float timer;

    #endregion

    #region Functions

    protected void OnEnable()
    {
        timer = 0;
    }
    protected void Update()
    {
        timer = (timer + Time.unscaledDeltaTime) % period;

        // Example: 8 segments, a period of 1 and a timer of 0.3 give segment 2 and a rotation of
        // -90 degrees; the clamp keeps the index below the segment count.
        int segment = Mathf.Clamp(Mathf.FloorToInt(timer / period * segments), 0, segments - 1);
        foreground.localEulerAngles = new Vector3(0, 0, -segment * 360f / segments);
    }

    #endregion
}
