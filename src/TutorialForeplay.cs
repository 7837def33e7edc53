using UnityEngine;

/// <summary>
/// The base of the tutorial's foreplays, such as ActivationForeplay. Nothing calls into it.
/// </summary>
public class TutorialForeplay : MonoBehaviour
{
}
