/*
 * Singleton that sets the target frame rate: menus and the unconfigured state use the platform
 * default (-1), while play targets 60.
 */
using UnityEngine;

public class QualityController : Singleton<QualityController> {
    public enum Framerates {
        Unconfigured = 0,
        Menu = 30,
        Play = 60,
        // The names Game uses.
        Max = Play,
        InMenus = Menu,
    }
    protected void Awake() {
        Register();
        SetFramerate(Framerates.Unconfigured);
    }
    public void SetFramerate(Framerates fr) {
        Application.targetFrameRate = fr == Framerates.Menu || fr == Framerates.Unconfigured ? -1 : (int)fr;
    }
}
