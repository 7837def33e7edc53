	/*
	 * Toggles announcement debugging on the shared AnnouncementManager and labels the button with
	 * the state that results, which stays off in release builds.
	 */
	using UnityEngine;
	using TMPro;

	public class AnnouncementsDebugButton : BasicButton
	{
		public TextMeshProUGUI announcementLabel;
		
		protected override void OnPressed()
		{
			Singleton<AnnouncementManager>.Shared.DebuggingEnabled = !Singleton<AnnouncementManager>.Shared.DebuggingEnabled;
			if (Singleton<AnnouncementManager>.Shared.DebuggingEnabled)
			{
				announcementLabel.text = "Announcement\nDebugging On";
			}
			else
			{
				announcementLabel.text = "Announcement\nDebugging Off";
			}
		}
	}
