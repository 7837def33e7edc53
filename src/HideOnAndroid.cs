using UnityEngine;
using UnityEngine.UI;


public class HideOnAndroid : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Deactivates its GameObject unconditionally on Start.
		gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update ()
	{

	}
}
