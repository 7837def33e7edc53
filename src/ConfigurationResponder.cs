/*
 * Abstract base that ConfigurationOption queries for its on/off value and click handling.
 */
using UnityEngine;

public abstract class ConfigurationResponder : MonoBehaviour {
	public abstract bool CurrentState { get; }
	public abstract void OnClicked();
}
