using UnityEngine;
using System.Collections;
using UnityEngine.AI;

public class DeathCam : MonoBehaviour
{
    [Header("Camera Settings")]
    public GameObject cutsceneCamera3;

    [Header("Angle 1 Settings")]
    public float heightOffset1 = 2f;   // Height above characters for Angle 1
    public float distanceOffset1 = 3f; // Distance behind the enemy for Angle 1
    public float tiltAngle; // Angle to tilt the camera downward
    public float yawAngle; // Optional rotation around the Y-axis

    [Header("Angle 2 Settings")]
    public float heightOffset2 = 2f;   // Height for the second angle
    public float distanceOffset2 = 3f; // Distance for the second angle

    [Header("Fade Settings")]
    public GameObject fadePanel;
    public float fadeDuration = 2f;

    private bool cutsceneActive = false;
    private Transform targetPlayer;
    private Transform targetEnemy;

    public bool CutsceneActive => cutsceneActive;

    // Start the death cutscene with first and second angles
    public void PlayDeathCutscene(Transform player, Transform enemy, NavMeshAgent navMeshAgent, float switchTime = 1.5f, float totalDuration = 6f)
    {
        // Calls during a running cutscene are ignored, and cutsceneActive clears only when the
        // routine ends.
        if (cutsceneActive)
            return;

        cutsceneActive = true;
        targetPlayer = player;
        targetEnemy = enemy;

        StartCoroutine(DeathCutsceneRoutine(switchTime, totalDuration));
    }

    private IEnumerator DeathCutsceneRoutine(float switchTime, float totalDuration)
    {
        if (cutsceneCamera3 != null)
            cutsceneCamera3.SetActive(true);

        // First angle for the first part of the cutscene
        Vector3 characterMidpoint = (targetPlayer.position + targetEnemy.position) * 0.5f;
        // Angle 1 sits heightOffset1 up and distanceOffset1 behind the enemy's facing, aimed 1
        // unit above the midpoint between the two characters.
        Vector3 offset1 = Vector3.up * heightOffset1 - targetEnemy.forward * distanceOffset1;
        cutsceneCamera3.transform.position = characterMidpoint + offset1;
        cutsceneCamera3.transform.LookAt(characterMidpoint + Vector3.up);
        // Wait for the switch time before moving to the second angle
        yield return new WaitForSeconds(switchTime);

        // Second angle for the second part of the cutscene
        characterMidpoint = (targetPlayer.position + targetEnemy.position) * 0.5f;
        // The midpoint was recomputed because the characters may have moved during switchTime, and
        // angle 2 sits behind the player's facing.
        Vector3 offset2 = Vector3.up * heightOffset2 - targetPlayer.forward * distanceOffset2;
        cutsceneCamera3.transform.position = characterMidpoint + offset2;
        cutsceneCamera3.transform.LookAt(characterMidpoint + Vector3.up);
        // Apply angle adjustments
        cutsceneCamera3.transform.Rotate(Vector3.right, tiltAngle);
        cutsceneCamera3.transform.Rotate(Vector3.up, yawAngle, Space.World);

        // Start the fade to black after the angle change
        float fadeStartDelay = totalDuration - switchTime - fadeDuration;

        // With KillPlayer's values (switchTime 3, totalDuration 6, fadeDuration 2) the delay is 1
        // s, so the fade runs from 4 s to 6 s. A delay of zero or less skips the fade entirely.
        if (fadeStartDelay > 0)
        {
            StartCoroutine(FadeToBlack(fadeStartDelay));
        }

        // Wait for the remaining duration of the cutscene
        yield return new WaitForSeconds(totalDuration - switchTime);

        // Only the camera is switched off here, and the fade panel stays active and black.
        if (cutsceneCamera3 != null)
            cutsceneCamera3.SetActive(false);

        cutsceneActive = false;
    }

    private IEnumerator FadeToBlack(float delayBeforeFade = 0f)
    {
        if (delayBeforeFade > 0f)
        {
            yield return new WaitForSeconds(delayBeforeFade);
        }

        // Alpha is forced to 0 first so a panel left black by an earlier fade fades in again
        // instead of staying opaque.
        fadePanel.SetActive(true);
        float elapsedTime = 0f;
        UnityEngine.UI.Image fadeImage = fadePanel.GetComponent<UnityEngine.UI.Image>();
        Color color = fadeImage.color;
        color.a = 0f; // Start med genomskinlig panel
        fadeImage.color = color;

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            Color newColor = fadeImage.color;
            newColor.a = Mathf.Lerp(0f, 1f, elapsedTime / fadeDuration);
            fadeImage.color = newColor;
            yield return null;
        }

        fadeImage.color = new Color(0f, 0f, 0f, 1f); // Ensure panelen helt svart i slutet
    }
}
