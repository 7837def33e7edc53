/*
 * Declares a TutorialForeplay subclass that adds no members of its own.
 */
using UnityEngine;

public class ActivationForeplay : TutorialForeplay {}
