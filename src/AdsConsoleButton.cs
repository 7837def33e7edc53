/*
 * Button that sends each press, through the BasicButton override, to OpenAdConsole.
 */
using UnityEngine;
using UnityEngine.UI;

public class AdsConsoleButton : BasicButton
{
	
	private void OpenAdConsole()
	{
	   
	}
	
	protected override void OnPressed()
	{
		OpenAdConsole();
	}
}
