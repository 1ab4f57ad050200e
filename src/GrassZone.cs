/*
 * Marks the player safe and crawling only while they crouch inside this trigger, writing
 * SafeZone's static flag as well as its own.
 */
using UnityEngine;

public class GrassZone : MonoBehaviour
{
    public static bool isInGrassCrawling;

    private void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        PhysicsBasedMovement player = other.GetComponent<PhysicsBasedMovement>();
        // Checked on every stay callback, so standing up inside the grass clears both flags at
        // once.
        if (player != null && player.IsCrouching)
        {
            SafeZone.playerIsSafe = true;
            isInGrassCrawling = true;
        }
        else
        {
            SafeZone.playerIsSafe = false;
            isInGrassCrawling = false;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            SafeZone.playerIsSafe = false;
            isInGrassCrawling = false;
        }
    }

}
