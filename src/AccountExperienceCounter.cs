/*
 * Keeps the ExperienceBar on the same object showing the player's account level, experience and
 * experience needed to level up. It snaps the bar once in Start, then again on every
 * ExperienceChanged event until the component is destroyed.
 */
using UnityEngine;

[RequireComponent(typeof(ExperienceBar))]
public class AccountExperienceCounter : MonoBehaviour
{
	private ExperienceBar experienceBar;

	public ExperienceBar ExperienceBar
	{
		get { return experienceBar; }
	}

	protected void Awake()
	{
		experienceBar = GetComponent<ExperienceBar>();
	}

	protected void Start()
	{
		// The current value is applied before subscribing, so the bar is correct without waiting
		// for the first change.
		OnExperienceChanged(Singleton<Player>.Shared.AccountExperience);
		Singleton<Player>.Shared.ExperienceChanged += OnExperienceChanged;
	}

	protected void OnDestroy()
	{
		Singleton<Player>.Shared.ExperienceChanged -= OnExperienceChanged;
	}

	private void OnExperienceChanged(int experience)
	{
		MakeLive();
	}

	public void SetActivation(bool isVisible, bool isInteractable)
	{
		gameObject.SetActive(isVisible);
	}

	public void MakeLive()
	{
		experienceBar.Snap(Singleton<Player>.Shared.AccountLevelIndex, Singleton<Player>.Shared.AccountExperience, Singleton<Player>.Shared.GetExperienceToLevelUpAccount());
	}
}
