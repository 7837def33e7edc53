/*
 * Toggles notification registration on click, then shows the notifications dialog through the menu
 * controller on the next Update.
 */
using UnityEngine;

public class NotificationConfigurationResponder : ConfigurationResponder {
	public override bool CurrentState => Notifications.NotificationsEnabled;

	bool wasClicked;

	public override void OnClicked() {
		// This flag defers showing the dialog to the next frame's Update.
		wasClicked = true;

		if (Notifications.NotificationsEnabled) {
			Notifications.UnregisterNotifications();
		}
		else {
			Notifications.RegisterNotifications();
		}
	}

	protected void Update() {
		if (wasClicked) {
			wasClicked = false;
			Singleton<MenuController>.Shared.Show(Singleton<NotificationsDialog>.Shared);
		}
	}
}
