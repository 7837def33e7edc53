/*
 * Each public method forwards to the same-named method of the serialized AssistPivot, so callers
 * on this GameObject reach the pivot without their own reference; every call throws if the field
 * is unassigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;

public class AssistPivotAnimationResponder : MonoBehaviour
{
	[ SerializeField ] AssistPivot assistPivot;

	public void PlayDollAnimation( string animationName )
	{
		assistPivot.PlayDollAnimation( animationName );
	}

	public void TriggerDrop()
	{
		assistPivot.TriggerDrop();
	}
	
	public void BeginMarking()
	{
		assistPivot.BeginMarking();
	}

	public void EndMarking()
	{
		assistPivot.EndMarking();
	}

	public void FlushMarked()
	{
		assistPivot.FlushMarked();
	}

	public void TriggerAction()
	{
		assistPivot.TriggerAction();
	}

	public void EndAssist()
	{
		assistPivot.EndAssist();
	}
}
