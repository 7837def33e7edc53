/*
 * Spawns a copy of a particle effect that flies from a source transform toward a destination, and
 * settles its cancelable promise when done. Each frame the copy tracks both transforms, stops
 * emitting after emitDuration and destroys itself after outDuration. It raises the promise with
 * false on normal completion, or with true on its next update once the promise is being cancelled.
 */
using System;
using UnityEngine;


public class ParticleStorm : MonoBehaviour
{
    #region Constants

    public const float StandardDuration = 0.5f;

    #endregion

    #region Fields

    [SerializeField]
    private ParticleSystem particles;
    [SerializeField]
    private ParticleSystem childParticles;
    [SerializeField]
    private Transform collisionPlane;
    private Transform source;
    private Transform destination;
    private float emitDuration;
    private float outDuration;
    private CancelablePromise.Invokable endPromise;
    private float timer;
    private States state;

    #endregion

    #region Functions

    /// <summary>
    /// Called on the prefab: the emission rate is read from it, and the copy is parented under the
    /// shared menu controller. Example: a rate of 100 per second and a maxTotal of 20 give about
    /// 0.22 s of emitting, shorter than a 0.5 s duration. outDuration adds the particle lifetime so
    /// the last particles can arrive before destruction, and the particle count is capped at 200.
    /// </summary>
    public CancelablePromise CreateAndPlay(Transform source, Transform destination, float duration, int maxTotal)
    {
        var storm = Instantiate(this);
        storm.transform.SetParent(MenuController.Shared.transform, false);

        storm.source = source;
        storm.destination = destination;

        var emission = particles.emission;
        storm.emitDuration = Mathf.Min(duration, maxTotal / emission.rate.constantMax * 1.1f);
        storm.outDuration = duration + this.particles.startLifetime;
        storm.particles.maxParticles = Mathf.Min(maxTotal, 200);

        if (childParticles != null)
            storm.outDuration += this.childParticles.startLifetime;

        storm.endPromise = new CancelablePromise.Invokable();
        this.state = States.Emitting;
        // Running one zero-time step places the storm at the source before its first rendered
        // frame.
        storm.Update(0);
        return storm.endPromise;
    }
    protected void Update()
    {
        Update(Time.unscaledDeltaTime);
    }
    private void Update(float deltaTime)
    {
        transform.position = source.position;
        // Aligns the up axis with the source-to-destination direction, while the collision plane
        // at the destination faces back toward the source.
        transform.rotation = Quaternion.LookRotation(Vector3.forward, (destination.position - source.position).normalized);

        collisionPlane.position = destination.position;
        collisionPlane.rotation = Quaternion.LookRotation(Vector3.forward, (source.position - destination.position).normalized);

        // The timer is never reset, so both durations count from creation; unscaled time keeps the
        // storm running when the time scale is zero.
        timer += deltaTime;
        if (endPromise != null && endPromise.IsCancelling)
        {
            state = States.Finished;
            endPromise.RaiseDidEnd(true);
            endPromise = null;
            Destroy(gameObject);
            return;
        }
        switch (state)
        {
            case States.Emitting:
                if (timer >= emitDuration)
                {
                    state = States.Finishing;
                    var emission = particles.emission;
                    emission.enabled = false;
                }
                break;
            case States.Finishing:
                if (timer >= outDuration)
                {
                    state = States.Finished;
                    if (endPromise != null)
                    {
                        endPromise.RaiseDidEnd(false);
                        endPromise = null;
                    }
                    Destroy(gameObject);
                }
                break;
        }
    }

    #endregion

    #region Type: States

    private enum States
    {
        Emitting,
        Finishing,
        Finished
    }

    #endregion
}
