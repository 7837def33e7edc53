/*
 * Each time it is enabled, holds a ScrollRect at a stored normalized position for 25 frames with
 * inertia off and motion stopped, then turns inertia back on. The stored position starts at the
 * top-left corner (0, 1) and is replaced by RecordScrollPosition, so the view returns to the
 * recorded place the next time it is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

[RequireComponent( typeof( ScrollRect ) )]
public class ScrollRectFix : MonoBehaviour {
    private ScrollRect scrollRect;

    public Vector2 normalizedPosition;

    private Coroutine fixRoutine;


    protected void Awake() {
        scrollRect = GetComponent< ScrollRect >();
    }
    
    protected void Start() {
        ResetScrollPosition();
    }

    protected void OnEnable() {
        fixRoutine = StartCoroutine( PerformScrollRectFix() );
    }
    
    protected void OnDisable() {
        scrollRect.inertia = false; //prevent scroll bar transition bug
        scrollRect.StopMovement();
        // The routine may still be running if the object is disabled within its 25 frames.
        if( fixRoutine != null )
            StopCoroutine( fixRoutine );
    }

    public void RecordScrollPosition() {
        normalizedPosition = scrollRect.normalizedPosition;
    }

    public void ResetScrollPosition() {
        normalizedPosition = new Vector2( 0, 1 );
    }
    
    protected IEnumerator PerformScrollRectFix() {
        scrollRect.inertia = false;
        for( int i = 0; i < 25; ++i ) {
            scrollRect.normalizedPosition = normalizedPosition;
            scrollRect.StopMovement();
            yield return null;
        }
        scrollRect.inertia = true;
    }

}
