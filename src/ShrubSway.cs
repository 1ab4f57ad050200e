/*
 * Swings the object back and forth about its local Y axis, up to swayAmount degrees either side of
 * its starting rotation.
 */
using UnityEngine;

public class ShrubSway : MonoBehaviour
{
    [Header("Sway Settings")]
    public float swayAmount = 5f;
    public float swaySpeed = 1f;
    public float randomOffset;
    private Quaternion startRotation;

    void Start()
    {
        startRotation = transform.rotation;
        // Gives each shrub a random phase so neighbours sway out of step; this overwrites any
        // Inspector value.
        randomOffset = Random.Range(0f, 100f);
    }

    void Update()
    {
        // Gentle back-and-forth on local Y axis
        float sway = Mathf.Sin((Time.time * swaySpeed) + randomOffset) * swayAmount;
        transform.rotation = startRotation * Quaternion.Euler(0f, sway, 0f);
    }
}
