/*
 * Lets a TeamMemberView on the same object be checked against Shopdex characters. The arrow keys
 * step an index through Shopdex.Main.Characters, clamped at both ends, and a context-menu item
 * shows the character named in CharacterToTest.
 */
using UnityEngine;

namespace QA
{
	public class TeamMemberViewTest : MonoBehaviour
	{
		public string CharacterToTest;

		public Shopdex shopdex;

		TeamMemberView _teamMemberView;

		int _currentIndex = 118;

		void Awake()
		{
            // Runs in Awake, so the registration comes before any key handling in Update.
            Shopdex.Register(shopdex);
            _teamMemberView = GetComponent<TeamMemberView>();
		}

		void Update()
		{
			if(Input.GetKeyDown(KeyCode.RightArrow))
			{
				SetNextCharacter();
			}
			if(Input.GetKeyDown(KeyCode.LeftArrow))
			{
				SetPreviousCharacter();
			}
		}

		void SetNextCharacter()
		{
			_currentIndex++;
			// Clamps at the last index; with 120 characters, stepping from 119 gives 120, which is
			// set back to 119.
			if(_currentIndex >= Shopdex.Main.Characters.Length - 1)
			{
				_currentIndex = Shopdex.Main.Characters.Length - 1;
			}
			_teamMemberView.ChangeCharacter(Shopdex.Main.Characters[_currentIndex]);
		}

		void SetPreviousCharacter()
		{
			_currentIndex--;
			if(_currentIndex < 0)
			{
				_currentIndex = 0;
			}
            _teamMemberView.ChangeCharacter(Shopdex.Main.Characters[_currentIndex]);
		}

		[ContextMenu("Set Character")]
		void SetNewCharacter()
		{
			GetComponent<TeamMemberView>().ChangeCharacter(Shopdex.Main.GetCharacter(CharacterToTest));
		}
	}
}
