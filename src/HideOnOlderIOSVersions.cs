/*
 * Component whose Awake has an empty body, so attaching it does nothing at runtime.
 */
using UnityEngine;
using UnityEngine.UI;


public class HideOnOlderIOSVersions : MonoBehaviour
{
	void Awake()
	{

	}
}
