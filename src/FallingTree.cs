/*
 * Turns repeated player presses into a tree fall. RegisterPress counts presses, Update drops a
 * partial count after a pause, and reaching the threshold starts FallRoutine. That routine chains
 * a creaking sway, a 70-degree tilt about the base, dust, a notice to the nearest enemy, and then
 * RespawnRoutine, which restores the tree after respawnTime. hasFallen and isFalling block new
 * presses throughout. ResetTreeState cancels any running coroutine and restores the start pose at
 * once.
 */
using UnityEngine;
using System.Collections;

public class FallingTree : MonoBehaviour
{
    public bool hasFallen = false;
    private bool isFalling = false;
    /// <summary>
    /// Captured in Start; both respawn and reset return the tree to this pose.
    /// </summary>
    private Vector3 initialPosition;
    private Quaternion initialRotation;

    public float fallSpeed = 30f;
    public Vector3 fallDirection = Vector3.forward;
    public float respawnTime = 5f;

    [Header("Sway Settings")]
    public float maxSwayAngle = 7f;
    public float swaySpeed = 2f;
    public float swayDuration = 1.5f;
    public float dustYOffset = 0.5f; // height offset for dust effect

    [Header("Audio")]
    public AudioSource audioSource;
    public AudioClip creakSound;

    [Header("Mashing Settings")]
    public int pressThreshold = 5;
    public float mashResetTime = 0.5f;

    private bool isBeingPushed = false;
    public bool IsBeingPushed
    {
        get
        {
            return isBeingPushed;
        }
        set
        {
            this.isBeingPushed = value;
        }
    }

    [Header("Effects")]
    public GameObject dustEffect;
    private int pressCount = 0;
    private float lastPressTime;

    private void Start()
    {
        initialPosition = transform.position;
        initialRotation = transform.rotation;

        if (audioSource == null)
            audioSource = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Call this from the player when pressing near the tree.
    /// direction = vector pointing away from player.
    /// </summary>
    public void RegisterPress(Vector3 direction)
    {
        // Presses during the sway, the fall or the wait before respawn are ignored.
        if (hasFallen || isFalling)
            return;

        // The latest press sets the direction, so pushing from another side changes where the tree
        // falls.
        fallDirection = direction;
        isBeingPushed = true;
        lastPressTime = Time.time;

        pressCount++;

        if (pressCount >= pressThreshold)
        {
            // FallRoutine sets isFalling before its first yield, so a further press in the same
            // frame already returns early.
            StartCoroutine(FallRoutine());
        }
    }

    private void Update()
    {
        // Only runs while a mash is in progress; a gap longer than mashResetTime discards the
        // partial count.
        if (isBeingPushed && Time.time - lastPressTime > mashResetTime)
        {
            isBeingPushed = false;
            pressCount = 0;
        }
    }

    private IEnumerator FallRoutine()
    {
        // Stops a second run of the routine from starting a parallel sway and fall.
        if (isFalling) yield break;
        isFalling = true;
        isBeingPushed = false;
        pressCount = 0;

        // 1. SWAY PHASE
        yield return StartCoroutine(SwayBeforeFall(swayDuration));

        // 2. FALL PHASE
        hasFallen = true;
        // Total tilt in degrees; at the default fallSpeed of 30 degrees per second the fall takes
        // about 2.3 seconds.
        float fallAngle = 70f;
        float fallenAngle = 0f;

        Vector3 pivotPoint = transform.position;
        // Horizontal axis perpendicular to fallDirection; a positive rotation about it tips the
        // top toward fallDirection.
        Vector3 fallAxis = Vector3.Cross(Vector3.up, fallDirection).normalized;
        Rigidbody rb = GetComponent<Rigidbody>();
        // Kinematic while the script rotates the transform, so physics does not act on the body
        // mid-fall; it is released after landing.
        if (rb != null) rb.isKinematic = true;

        while (fallenAngle < fallAngle)
        {
            // Clamps the last step so the total stops at exactly 70; at 68 degrees only a 2-degree
            // step is taken, however large fallSpeed times deltaTime is.
            float delta = Mathf.Min(fallSpeed * Time.deltaTime, fallAngle - fallenAngle);
            transform.RotateAround(pivotPoint, fallAxis, delta);
            fallenAngle += delta;
            yield return null;
        }

        // 3. HIT GROUND PHASE
        SpawnDustAtLanding();
        if (rb != null)
            rb.isKinematic = false;

        // --- Notify nearest enemy ---
        EnemyAIWithSight closestEnemy = null;
        float closestDist = Mathf.Infinity;

        // Picks the closest enemy not already in the GoToTree state, so one already in that state
        // is not sent again.
        foreach (var enemy in FindObjectsOfType<EnemyAIWithSight>())
        {
            if (enemy.state == EnemyAIWithSight.State.GoToTree)
                continue;
            float dist = Vector3.Distance(enemy.transform.position, transform.position);
            if (dist < closestDist)
            {
                closestDist = dist;
                closestEnemy = enemy;
            }
        }

        if (closestEnemy != null)
        {
            closestEnemy.HandleTreeFall(transform.position);
        }

        // isFalling clears here, but hasFallen stays true until RespawnRoutine finishes, so
        // presses remain blocked until then.
        isFalling = false;
        StartCoroutine(RespawnRoutine());
    }

    // SWAY FUNCTION with creak sounds on each change of sway direction
    private IEnumerator SwayBeforeFall(float duration)
    {
        // The amplitude grows linearly from 1 to maxSwayAngle over the duration, while the sine
        // runs swaySpeed half-cycles per second. With the defaults the period is 1 second, so 1.5
        // seconds gives three creaks, at the first positive, negative and positive swings.
        float elapsed = 0f;
        float previousAngle = 0f;
        int lastSign = 0;

        Vector3 pivotPoint = transform.position;
        Vector3 swayAxis = Vector3.Cross(Vector3.up, fallDirection).normalized;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            float currentAngle = Mathf.Sin(elapsed * swaySpeed * Mathf.PI) * Mathf.Lerp(1f, maxSwayAngle, t);
            // Rotates by the change since the previous frame, so the tree's total offset always
            // equals currentAngle.
            transform.RotateAround(pivotPoint, swayAxis, currentAngle - previousAngle);
            previousAngle = currentAngle;

            int sign = (currentAngle > 0f) ? 1 : (currentAngle < 0f) ? -1 : 0;
            // A frame landing exactly on zero neither creaks nor changes lastSign.
            if (sign != 0 && sign != lastSign)
            {
                lastSign = sign;
                if (creakSound != null && audioSource != null)
                {
                    audioSource.PlayOneShot(creakSound, 0.8f);
                }
            }

            yield return null;
        }

        // Maximum sway: final creak before fall starts
        if (creakSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(creakSound, 1.2f);
        }

        yield return new WaitForSeconds(0.3f);

        // Undoes the leftover sway so the fall starts from the upright pose.
        if(Mathf.Abs(previousAngle) > 0.001f)
            transform.RotateAround(pivotPoint, swayAxis, -previousAngle);
    }

    private void SpawnDustAtLanding()
    {
        if (dustEffect == null)
            return;

        // dustYOffset is used as an absolute world Y value, not an offset from the tree.
        Vector3 dustPosition = new Vector3(transform.position.x, dustYOffset, transform.position.z);

        GameObject dust = Instantiate(dustEffect, dustPosition, Quaternion.identity);
        ParticleSystem ps = dust.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            ps.Play();
            // Covers the emission duration plus the longest particle lifetime, so the last
            // particles can finish before removal.
            Destroy(dust, ps.main.duration + ps.main.startLifetime.constantMax);
        }
        else
        {
            Destroy(dust, 5f);
        }
    }

    private IEnumerator RespawnRoutine()
    {
        yield return new WaitForSeconds(respawnTime);

        // Clears motion gained while the body was non-kinematic after landing, and keeps it
        // kinematic at the start pose.
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = true;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }

        transform.position = initialPosition;
        transform.rotation = initialRotation;

        hasFallen = false;
        isFalling = false;
        isBeingPushed = false;
        pressCount = 0;
    }

    public void ResetTreeState()
    {
        // Also cancels a pending RespawnRoutine or a sway or fall in progress.
        StopAllCoroutines();

        // Restore to initial position/rotation
        transform.position = initialPosition;
        transform.rotation = initialRotation;

        // Reset flags
        hasFallen = false;
        isFalling = false;
        isBeingPushed = false;
        pressCount = 0;

        // Reset Rigidbody
        Rigidbody rb = GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = true;
            // Unlike RespawnRoutine, this also turns gravity off.
            rb.useGravity = false;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
    }
}
