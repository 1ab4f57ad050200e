/*
 * Keeps a static flag that is true while the Player-tagged object is inside this trigger;
 * GrassZone writes the same flag.
 */
using UnityEngine;

public class SafeZone : MonoBehaviour
{
    public static bool playerIsSafe = false;
    Transform player;
    Collider zoneCollider;

    void Awake()
    {
        player = GameObject.FindGameObjectWithTag("Player")?.transform;
        zoneCollider = GetComponent<Collider>();
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
            playerIsSafe = true;
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
            playerIsSafe = false;
    }

    void Update()
    {
        if (player == null || zoneCollider == null) return;
    }

    void OnDisable()
    {
        // Clears the flag so it does not stay set after the zone is turned off while the player is
        // inside.
        playerIsSafe = false;
    }
}
