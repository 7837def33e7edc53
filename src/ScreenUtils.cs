/*
 * Classifies the screen once at startup as tall or wide relative to a 1080 by 1728 reference
 * aspect.
 */
using UnityEngine;

public static class ScreenUtils {
    public const int TallWidth = 1080;
    public const int TallHeight = 1728;
    private static bool isTall;
    public static bool IsTall { get { return isTall; } }
    public static bool IsWide { get { return !isTall; } }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init() {
        // Cross-multiplied aspect test: 1080x1920 gives 1866240 <= 2073600, so the device is tall.
        isTall = TallHeight * Screen.width <= TallWidth * Screen.height;
        Debug.LogFormat("This device is {0} ({1} * {2} <= {3} * {4}).", isTall ? "tall" : "wide", TallHeight, Screen.width, TallWidth, Screen.height);
    }
}
