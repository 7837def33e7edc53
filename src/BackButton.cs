/*
 * On its own click, turns gravity back on if play is running with time stopped, then tells the
 * menu to go back.
 */
using UnityEngine;

public class BackButton : BasicButton, BasicButton.IClickHandler {
	bool BasicButton.IClickHandler.OnClicked(BasicButton source) {
		if (source == this) {
			if (Singleton<Play>.Shared.State == Play.States.Running && Time.timeScale == 0f) {
				Singleton<Play>.Shared.GravityOn();
			}
			Singleton<MenuController>.Shared.OnBackClicked();
			return true;
		} else {
			return false;
		}
	}
}
