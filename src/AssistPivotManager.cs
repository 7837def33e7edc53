/*
 * Keeps one AssistPivot per character: it creates one under this object on the first request and
 * returns the same one on later requests. Cleanup destroys them all.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class AssistPivotManager: MonoBehaviour
{
    public AssistPivotManager()
    {
    }

    [SerializeField]
    AssistPivot assistViewPrefab;

    List<AssistPivot> assistViews = new List<AssistPivot>();

    /// <summary>
    /// True while any pivot has an assist attached.
    /// </summary>
    public bool IsRunning
    {
        get
        {
            for (int i = 0; i < assistViews.Count; ++i)
            {
                if (assistViews[i].IsRunning)
                    return true;
            }
            return false;
        }
    }

    AssistPivot RequireAssistView(Character character)
    {
        for (int i = 0; i < assistViews.Count; ++i)
        {
            if (assistViews[i].Character == character)
                return assistViews[i];
        }

        var view = AssistPivot.Instantiate(assistViewPrefab);
        Hierarchy.ChangeParent(view, this, false);
        assistViews.Add(view);
        view.SetCharacter(character);

        return view;
    }

    public AssistPivot GetAssistPivot(Character character)
    {
        return RequireAssistView(character);
    }

    /// <summary>
    /// Unity defers Destroy to the end of the frame, but the list is cleared now, so the next
    /// request builds a fresh pivot.
    /// </summary>
    public void Cleanup()
    {
        for (int i = 0; i < assistViews.Count; ++i)
        {
            UnityEngine.Object.Destroy(assistViews[i].gameObject);
        }
        assistViews.Clear();
    }
}
