/*
 * Shows an assist team member's doll pivot and hides it again once the doll stops playing its
 * assist splash. Start hides the pivot and disables the component. PlayAssistSplash turns both
 * back on and swaps in the character.
 */
using UnityEngine;

/// Draws the assist team member
[RequireComponent(typeof(TeamMemberView))]
public class AssistSplashView : MonoBehaviour {
    private TeamMemberView teamMemberView;

    /// Is it animating?
    public bool IsRunning { get { return teamMemberView.Doll && teamMemberView.Doll.IsPlayingAssistSplash; } }

    protected void Awake() {
        teamMemberView = GetComponent<TeamMemberView>();
    }

    protected void Start() {
        enabled = false;
        teamMemberView.DollPivot.gameObject.SetActive(false);
    }

    /// <summary>
    /// Update runs only while the component is enabled. Each frame it checks IsRunning, and when
    /// the splash is over it switches off both itself and the pivot.
    /// </summary>
    protected void Update() {
        if (!IsRunning) {
            enabled = false;
            teamMemberView.DollPivot.gameObject.SetActive(false);
        }
    }

    public void PlayAssistSplash(Character character) {
        enabled = true;
        teamMemberView.DollPivot.gameObject.SetActive(true);

        teamMemberView.ChangeCharacter(character);
        throw new System.Exception("Code should no longer be used");
    }
}
