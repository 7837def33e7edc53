/*
 * Caches the numeric IDs of four named sorting layers at startup and serves them either by
 * property or by SortingLayerNames value.
 */
using UnityEngine;

public static class SortingLayerIDs {
    private static int ui0;
    private static int uiDolls0;
    private static int ui1;
    private static int uiDolls1;
        
    public static int UI0 { get { return ui0; } }
    public static int UIDolls0 { get { return uiDolls0; } }
    public static int UI1 { get { return ui1; } }
    public static int UIDolls1 { get { return uiDolls1; } }
        
    /// <summary>
    /// Without a load type this runs after the first scene loads, so reads made earlier, such as in
    /// that scene's Awake, return 0.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void Init() {
        ui0 = SortingLayer.NameToID("UI0");
        uiDolls0 = SortingLayer.NameToID("UIDolls0");
        ui1 = SortingLayer.NameToID("UI1");
        uiDolls1 = SortingLayer.NameToID("UIDolls1");
    }

    public static int Get(SortingLayerNames name) {
        switch (name) {
        case SortingLayerNames.UI0: return ui0;
        case SortingLayerNames.UIDolls0: return uiDolls0;
        case SortingLayerNames.UI1: return ui1;
        case SortingLayerNames.UIDolls1: return uiDolls1;
        // Unmatched names also yield 0.
        default: return 0;
        }
    }
}
