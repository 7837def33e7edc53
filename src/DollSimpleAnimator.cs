/*
 * Eases a doll's visual state, currently only its tint, toward pushed targets over time. Each doll
 * gets an Instance holding a list of timed transitions. Get starts from a default value and lerps
 * through every entry in order, so newer entries blend over the result of older ones. Instances
 * with two or more entries sit in activeInstances, and Update cleans, evaluates and applies only
 * those. It drops each one when its transitions have all expired or its doll is destroyed. End and
 * Discard snap dolls to their last pushed state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DollSimpleAnimator : MonoBehaviour
{
    [Serializable]
    public class Instance
    {
        private struct TranstitionProperties
        {
            public float StartTime;
            public float Duration;

            public float EndTime { get { return StartTime + Duration; } }
            public bool IsExpired( float time )
            {
                return time >= EndTime;
            }
            public float GetInterpolation( float time )
            {
                if ( Duration > 0 )
                {
                    return Mathf.Clamp01( ( time - StartTime ) / Duration );
                }
                else
                {
                    // A zero duration is a step: nothing before StartTime, full weight from
                    // StartTime on.
                    return time < StartTime ? 0 : 1;
                }
            }
        }

        private struct VisualPropertyTransition
        {
            public VisualProperties State;
            public TranstitionProperties Transition;

            public bool IsExpired( float time )
            {
                return Transition.IsExpired( time );
            }
        }

        private Doll doll;
        private List<VisualPropertyTransition> transitions = new List<VisualPropertyTransition>();

        public Doll Doll { get { return doll; } }

        public bool IsAnimating { get { return transitions.Count >= 2; } } // 2 less than a transition means we're not animating. pairs of animations are a way of blending between states.

        public void Initialise( Doll _doll, VisualProperties state )
        {
            doll = _doll;
            // Zero duration means this base state has full weight from the start, so it replaces
            // the default-constructed value in Get.
            transitions.Add( new VisualPropertyTransition
            {
                State = state,
                Transition = new TranstitionProperties
                {
                    StartTime = Time.time,
                    Duration = 0
                }
            } );
        }

        public void Push( VisualProperties properties, float easeDuration = 0.5f )
        {
            transitions.Add( new VisualPropertyTransition
            {
                State = properties,
                Transition = new TranstitionProperties
                {
                    StartTime = Time.time,
                    Duration = easeDuration
                }
            } );
        }

        public void Cleanup()
        {
            float time = Time.time;
            int topmost = 0;
            for ( ; topmost < transitions.Count; ++topmost )
            {
                if ( !transitions[topmost].IsExpired( time ) )
                {
                    break;
                }
            }
            // Keeps the newest expired entry as the fully applied base and drops older ones. For
            // example, with three entries where the first two are expired, topmost is 2 and one
            // entry is removed.
            if ( topmost > 1 )
            {
                transitions.RemoveRange( 0, topmost - 1 );
            }
        }

        public VisualProperties Get()
        {
            float time = Time.time;
            // Starts from a zero tint, which the first entry overrides once its time has come. For
            // example, a white base with red pushed for 0.5s gives an even mix halfway through, at
            // 0.25s.
            VisualProperties properties = new VisualProperties();
            for ( int i = 0; i < transitions.Count; ++i )
            {
                var transition = transitions[i];
                var lerp = transition.Transition.GetInterpolation( time );
                properties = Interpolate( properties, transition.State, lerp );
            }
            return properties;
        }

        public VisualProperties GetFinal()
        {
            return transitions[transitions.Count - 1].State;
        }

        private VisualProperties Interpolate( VisualProperties state1, VisualProperties state2, float lerp )
        {
            var state = state1;
            state.Tint = Color.Lerp( state.Tint, state2.Tint, lerp );
            return state;
        }
    }

    [Serializable]
    public struct VisualProperties
    {
        public Color Tint;
    }

    [SerializeField]
    VisualProperties defaultState;
    List<Instance> instances = new List<Instance>();
    List<Instance> activeInstances = new List<Instance>();

    public VisualProperties DefaultState { get { return defaultState; } }

    Instance RequireInstance( Doll doll )
    {
        // find existing
        for ( int i = 0; i < instances.Count; ++i )
        {
            if ( instances[i].Doll == doll )
            {
                return instances[i];
            }
        }
        
        // create new
        var newInst = new Instance();
        newInst.Initialise( doll, defaultState );
        instances.Add( newInst );
        // An instance fresh from Initialise has one entry, so it is not added to activeInstances
        // here.
        if ( newInst.IsAnimating )
        {
            NotifyInstanceAnimating( newInst, true );
        }
        return newInst;
    }

    void NotifyInstanceAnimating( Instance instance, bool isAnimating )
    {
        if ( isAnimating )
        {
            activeInstances.Add( instance );
        }
        else
        {
            activeInstances.Remove( instance );
        }
    }

    void Apply( Doll doll, VisualProperties state )
    {
        doll.ChangeColor( state.Tint );
    }

    public void PushProperties( Doll doll, VisualProperties properties, float easeDuration = 0.5f )
    {
        var inst = RequireInstance( doll );
        bool prevAnimating = inst.IsAnimating;
        inst.Push( properties, easeDuration );
        // Adds the instance to activeInstances only when the push takes it from one entry to two,
        // so it is never added twice.
        if ( inst.IsAnimating != prevAnimating )
        {
            NotifyInstanceAnimating( inst, inst.IsAnimating );
        }
    }

    public void Update()
    {
        // Runs backwards because NotifyInstanceAnimating(false) removes the current entry from
        // activeInstances.
        for ( int i = activeInstances.Count - 1; i >= 0; --i )
        {
            var inst = activeInstances[i];
            inst.Cleanup();
            if ( inst.Doll != null )
            {
                var props = inst.Get();
                Apply( inst.Doll, props );
            }
            // The last Apply in this update used the final state, so removing the instance leaves
            // the doll at its target.
            if ( !inst.IsAnimating || inst.Doll == null )
            {
                NotifyInstanceAnimating( inst, false );
            }
        }
    }

    public void End( Doll doll )
    {
        // Only looks at animating instances; a doll whose instance is idle keeps its instance.
        for ( int i = 0; i < activeInstances.Count; ++i )
        {
            if ( activeInstances[i].Doll == doll )
            {
                Apply( activeInstances[i].Doll, activeInstances[i].GetFinal() );
                // Forgotten with its transitions, so the doll's next push starts again from the
                // default state and is animated.
                instances.Remove( activeInstances[i] );
                // Decrementing i keeps the next entry from being skipped after the removal.
                activeInstances.RemoveAt( i-- );
            }
        }
    }

    public void Discard()
    {
        for ( int i = 0; i < activeInstances.Count; ++i )
        {
            // Destroyed dolls are skipped. Both lists are then cleared, so every doll starts over
            // from defaultState.
            if ( activeInstances[i].Doll == null )
            {
                continue;
            }
            Apply( activeInstances[i].Doll, activeInstances[i].GetFinal() );
        }
        activeInstances.Clear();
        instances.Clear();
    }

    public void Push_Tint( Doll doll, Color tint, float easeDuration = 0.5f )
    {
        var inst = RequireInstance( doll );
        // Copies the last pushed state so that only the tint changes and any other properties
        // carry over.
        var properties = inst.GetFinal();
        properties.Tint = tint;
        PushProperties( doll, properties, easeDuration );
    }

    public void RestoreDefaults( Doll doll )
    {
        End( doll );
        Apply( doll, defaultState );
    }
}
