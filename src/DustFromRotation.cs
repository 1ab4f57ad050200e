/*
 * Replays the attached particle system whenever the object's rotation has changed by more than
 * rotationThreshold degrees since the last check, with a check every checkInterval seconds.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class DustFromRotation : MonoBehaviour
{
    public float rotationThreshold = 5f; // Minsta vinkeländring för att triggra dammet
    public float checkInterval = 0.1f;   // Hur ofta vi kollar rotationsändring

    private ParticleSystem dust;
    private Quaternion lastRotation;
    private float timer = 0f;

    void Start()
    {
        dust = GetComponent<ParticleSystem>();
        lastRotation = transform.rotation;
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (timer >= checkInterval)
        {
            timer = 0f;
            // With the defaults, turning 6 degrees within one 0.1 s window clears and restarts the
            // dust, while 4 degrees per window never does, however long the turn lasts.
            if (Quaternion.Angle(lastRotation, transform.rotation) > rotationThreshold)
            {
                dust.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                dust.Play();
            }
            lastRotation = transform.rotation;
        }
    }
}
