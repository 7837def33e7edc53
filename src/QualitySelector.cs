using UnityEngine;
using UnityEngine.UI;


public class QualitySelector : MonoBehaviour
{
	// Script to adjust the Quality Level and Target FPS based on the screen resolution
	
	void Awake ()
	{
		// Longest screen edge in pixels; above 1280 the quality level is raised by one step.
		float maxSize = Mathf.Max (Screen.height, Screen.width);
		
		if (maxSize > 1280f)
			QualitySettings.SetQualityLevel(QualitySettings.GetQualityLevel() + 1);
		
		Application.targetFrameRate = 60;
	}
}
