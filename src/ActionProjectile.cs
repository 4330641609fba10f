/*
 * Moves a projectile along an arc from a start to an end point over a set travel time, facing its
 * direction of motion. setup must run first to store the path, orient the object and reset the
 * timer, and Update then advances along the arc each frame. impact destroys the listed objects,
 * stops the listed particle systems and removes the projectile after ttlAfterImpact seconds.
 */
using System.Collections;
using UnityEngine;

public partial class ActionProjectile : MonoBehaviour
{
    private void Update()
    {
        if (timer < 0 && timer >= travelTime)
        {
            return;
        }

        timer += Time.deltaTime;

        // Progress is clamped to 0..1, so once timer passes travelTime the projectile stays at
        // endPosition; with travelTime 2 and timer 0.5 it is a quarter along.
        Vector3 newPosition = Core.Util.LerpArc2(startPosition, endPosition, projectileArc, Mathf.Clamp01(timer / travelTime));
        Vector3 forward = newPosition - transform.position;
        // Tiny steps update neither position nor rotation, and LookRotation is never given a zero
        // vector.
        if (forward.magnitude > Core.Util.EPSILON)
        {
            transform.rotation = Quaternion.LookRotation(forward.normalized);
            transform.position = newPosition;
        }
    }

    public void setup(Vector3 start, Vector3 end, float arc, float time)
    {
        startPosition = start;
        endPosition = end;
        projectileArc = arc;
        travelTime = time;
        transform.position = startPosition;

        // Samples frames up to one second ahead and faces the first point that differs from the
        // start, so the projectile points along its path before its first Update.
        for (int i = 1; Core.Util.FramesToSeconds(i) <= 1f; ++i)
        {
            Vector3 futurePosition = Core.Util.LerpArc2(startPosition, endPosition, projectileArc, Mathf.Clamp01(Core.Util.FramesToSeconds(i) / travelTime));
            Vector3 forward = futurePosition - startPosition;
            if (forward.magnitude > Core.Util.EPSILON)
            {
                transform.rotation = Quaternion.LookRotation(forward.normalized);
                break;
            }
        }

        timer = 0;
    }

    public void impact()
    {
        StartCoroutine(killAfterTTL());

        if (destroyOnImpact != null)
        {
            foreach (GameObject go in destroyOnImpact)
            {
                if (go != null)
                {
                    Destroy(go.gameObject);
                }
            }
        }

        foreach (ParticleSystem ps in stopParticlesOnImpact)
        {
            if (ps != null)
            {
                ps.Stop();
            }
        }
    }

    private IEnumerator killAfterTTL()
    {
        yield return new WaitForSeconds(ttlAfterImpact);
        Destroy(this.gameObject);
    }
}
