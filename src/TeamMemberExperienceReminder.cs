/*
 * Shows a character's stored level and experience on an ExperienceBar, switches the required
 * TeamMemberView to that character, and shows the level-up text only when didLevelUp is true.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TeamMemberView))]
public class TeamMemberExperienceReminder : MonoBehaviour
{
	private TeamMemberView teamMemberView;

	[SerializeField]
	private ExperienceBar experienceBar;

	[SerializeField]
	private TextMeshProUGUI levelUpText;

	protected void Awake()
	{
		this.teamMemberView = this.GetComponent<TeamMemberView>();
	}

	public void ChangeValues(Character character, int experienceGained, bool didLevelUp)
	{
		CharacterRecord record = Singleton<Player>.Shared.GetRecord(character);
		// The bar is snapped to the saved record, not animated.
		this.experienceBar.Snap(record.LevelIndex, record.Experience, Singleton<Player>.Shared.GetExperienceToLevelUpCharacter(record.LevelIndex));

		this.teamMemberView.ChangeCharacter(character);
		this.levelUpText.gameObject.SetActive(didLevelUp);
	}
}
