/*
 * When pressed, erases all persisted data and then quits the application.
 */
using UnityEngine;

public class ResetProgressButton : BasicButton
{
    protected override void OnPressed()
    {
        Persistence.ResetAllData();
        Application.Quit();
    }
}
