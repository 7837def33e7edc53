/*
 * Transform helpers: reparenting from any component, dispatching events to handlers until one
 * halts, and walking parent chains to test ancestry, measure depth, find a common ancestor, or
 * find the child directly under a given parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
	
public static class Hierarchy
{
	/// <summary>
	/// Accepts any component on the child or parent and resolves its Transform; a null parent
	/// unparents the child.
	/// </summary>
	public static void ChangeParent(this Component child, Component parent, bool worldPositionStays = false)
	{
		Transform childTransform = child as Transform;
		if (!childTransform)
		{
			childTransform = child.GetComponent<Transform>();
		}

		Transform parentTransform;
		if (parent)
		{
			parentTransform = parent as Transform;
			if (!parentTransform)
			{
				parentTransform = parent.GetComponent<Transform>();
			}
		}
		else
		{
			parentTransform = null;
		}

		childTransform.SetParent(parentTransform, worldPositionStays);
	}
	public static bool HandleEvent<HandlerTy>(Component source, System.Func<HandlerTy, bool> emit)
	{
		List<HandlerTy> handlers = new List<HandlerTy>();
		// Handlers on the source are called first, then those found through GetComponentsInParent,
		// which also includes inactive objects.
		source.GetComponents<HandlerTy>(handlers);
		source.GetComponentsInParent<HandlerTy>(true, handlers);
		bool result = HandleEvent(handlers, emit);
		handlers.Clear();
		return result;
	}

	// useful shortcuts for repetative tasks
	public static bool HandleEvent<HandlerTy>(IEnumerable<HandlerTy> handlers, System.Func<HandlerTy, bool> emit)
	{
		foreach (HandlerTy handler in handlers)
		{
			// Handlers run in list order, and the first to return true stops the rest and makes
			// the result true.
			if (emit(handler))
			{
				// event halted
				return true;
			}
		}

		return false;
	}
	
	public static bool IsDecendent(Component child, Component parent)
	{
		// When parent is null both transforms are null and the result is true. A component counts
		// as its own descendant.
		Transform c = parent != null ? child.transform : null;
		Transform p = parent != null ? parent.transform : null;
		while (c != null && c != p)
		{
			c = c.parent;
		}
		return c == p;
	}
	
	/// <summary>
	/// Counts transforms from the component up to parent, not counting parent; a null parent counts
	/// to the root, so a root object has depth 1.
	/// </summary>
	public static int GetDepth(Component component, Transform parent = null)
	{
		if (component == null)
		{
			return 0;
		}
		int d = 0;
		for (Transform c = component.transform; 
		     c != null && c != parent; 
		     c = c.parent)
		{
			d++;
		}
		return d;
	}
	
	public static Transform GetCommonParent(Component c0, Component c1)
	{
		Transform t0 = c0 != null ? c0.transform : null;
		Transform t1 = c1 != null ? c1.transform : null;
		int d0 = GetDepth(t0);
		int d1 = GetDepth(t1);
		// Raises the deeper transform until both are at equal depth, then steps both up together
		// until they meet; objects under different roots give null.
		for (; d0 > d1; d0--)
		{
			t0 = t0.parent;
		}
		for (; d1 > d0; d1--)
		{
			t1 = t1.parent;
		}
		for (; t0 != null && t0 != t1; t0 = t0.parent, t1 = t1.parent)
		{
			
		}
		return t0;
	}
	
	public static Transform Iterate(Transform parent, Transform child)
	{
		// walks up from child to the ancestor directly under parent
		for (; child != null && child.parent != parent; child = child.parent)
		{
			
		}
		return child;
	}
}
