/*
 * Destroys its own GameObject DestroyDelay seconds after RootParticleSystem has no live particles.
 */
using UnityEngine;

public class ParticleDestroy : MonoBehaviour
{
    public ParticleSystem RootParticleSystem;
    public float DestroyDelay = 0.1f;

    void LateUpdate()
    {
        // With no RootParticleSystem assigned, the object is never destroyed here.
        if (RootParticleSystem != null && RootParticleSystem.IsAlive() == false)
        {
            Destroy(gameObject, DestroyDelay);
        }
    }
}
