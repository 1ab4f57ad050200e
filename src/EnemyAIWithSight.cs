/*
 * Runs an enemy through patrol, chase, lost-sight and tree-investigation states on a NavMeshAgent
 * whose own rotation is off, so the body is turned by hand toward its velocity. Each Update checks
 * sight with CanSeePlayer, advances the state machine, then reports the state to MusicManager,
 * adding and removing music states only when they change. SwitchState is the path for state
 * changes: it cancels the lost-sight coroutines, restarts a stopped agent and sends the agent to
 * the tree on entering GoToTree. Coming within 9 units while chasing runs KillPlayer, which halts
 * the agent and Update until ReturnToPatrolAfterCutscene is called. HandleTreeFall starts a tree
 * investigation from outside.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.AI;
using UnityEngine.Playables;

public class EnemyAIWithSight : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Public, so it can be set from the Inspector; setting it directly skips the coroutine cleanup
    /// and tree destination that SwitchState performs.
    /// </summary>
    public State state;

    [Header("References")]
    [SerializeField] private GameObject player;
    [SerializeField] private Transform eyes;
    [SerializeField] private LayerMask obstacleMask;
    [SerializeField] private PlayableDirector timeline;
    [SerializeField] private Transform[] patrolPoints;
    [SerializeField] private Animator animator;
    [SerializeField] private MusicManager musicManager;
    [SerializeField] private DeathCam deathCam;

    [Header("Movement")]
    [SerializeField] private float rotationSpeed = 10f;
    [SerializeField] private float patrolSpeed = 2f;
    [SerializeField] private float chaseSpeed = 4f;
    [SerializeField] private float waitAtTree = 10f;

    [Header("Field of View Settings")]
    [SerializeField] private float viewRadius = 20f;
    [Range(0, 360)]
    [SerializeField] private float viewAngle = 90f;

    [Header("Die Scene")]
    [SerializeField] private float enemyBackOffset = 4.5f;

    /// <summary>
    /// Index of the next patrol point, advanced after each SetDestination and wrapped back to 0.
    /// </summary>
    private int currentPatrolIndex = 0;
    private Vector3 lastSeenPosition;
    private NavMeshAgent agent;
    private bool investigatingTree = false;
    private bool walking = false;
    /// <summary>
    /// Set by KillPlayer and cleared by ReturnToPatrolAfterCutscene; while it is true, Update
    /// returns at once.
    /// </summary>
    private bool playerKilled = false;
    private Vector3 treePosition;
    /// <summary>
    /// Holds whichever of Memory or Ponder is running, so SwitchState can stop it when leaving
    /// LostSight.
    /// </summary>
    private Coroutine lookAroundRoutine;

    /// <summary>
    /// Keeps a second WaitAtTree from starting while the agent stays close to the tree; cleared on
    /// entering GoToTree and when the wait ends.
    /// </summary>
    private bool waitingAtTree = false;
    private Coroutine waitAtTreeRoutine;

    // --- Music state tracking ---
    private MusicManager.MusicState? lastReportedState = null;

    #endregion

    public enum State
    {
        Patrolling,
        Chasing,
        LostSight,
        GoToTree,
        StandStillAndLook
    }

    #region Methods

    void Start()
    {
        // Scaled once by the X scale; e.g. a radius of 20 at scale 1.5 becomes 30.
        viewRadius *= transform.localScale.x;
        agent = GetComponent<NavMeshAgent>();
        // Turning is done in RotateTowardsMovementDirection, which takes the facing from the eyes
        // or transform.right.
        agent.updateRotation = false;
        agent.speed = patrolSpeed;
        agent.acceleration = 4f;
        agent.angularSpeed = 120f;
        if (patrolPoints != null)
            currentPatrolIndex = 0;

        // Replaces any Inspector assignment; if no MusicManager exists the field is null and
        // UpdateMusic does nothing.
        musicManager = FindFirstObjectByType<MusicManager>();
    }

    void Update()
    {
        if (player == null || playerKilled)
            return;

        // Speeds under 0.1 count as standing, so small drift does not start the walk animation.
        walking = agent.velocity.magnitude > 0.1f;
        HandleAnimations();

        if (investigatingTree && state != State.GoToTree)
        {
            RotateTowardsMovementDirection();
            return;
        }

        switch (state)
        {
            case State.Patrolling:
                if (CanSeePlayer())
                {
                    lastSeenPosition = player.transform.position;
                    SwitchState(State.Chasing);
                    agent.SetDestination(lastSeenPosition);
                }
                else
                {
                    Patrol();
                }
                break;

            case State.Chasing:
                if (CanSeePlayer())
                {
                    agent.speed = chaseSpeed;
                    SyncMovementAnimationWithSpeed();
                    lastSeenPosition = player.transform.position;
                    agent.SetDestination(player.transform.position);

                    // The kill range is a fixed 9 units between the enemy and player origins, and
                    // it is checked only while the player is visible.
                    if (Vector3.Distance(transform.position, player.transform.position) < 9f)
                    {
                        KillPlayer();
                        // Returning here skips the rotation and music update for this frame.
                        return;
                    }
                }
                else
                {
                    // The agent keeps its last destination while Memory waits 5 s. Ponder then
                    // stands still looking around for 5 s before switching back to Patrolling.
                    SwitchState(State.LostSight);
                    agent.speed = patrolSpeed;
                    SyncMovementAnimationWithSpeed();

                    lookAroundRoutine = StartCoroutine(Memory());
                }
                break;

            // Only renewed sight ends LostSight early; otherwise Ponder's SwitchState returns the
            // enemy to Patrolling.
            case State.LostSight:
                if (CanSeePlayer())
                {
                    SwitchState(State.Chasing);
                    agent.SetDestination(player.transform.position);
                }
                break;

            case State.GoToTree:
                GoToTree();
                break;
        }

        // In LostSight the body keeps its facing, even while it still walks toward the last seen
        // spot.
        if (state != State.LostSight)
            RotateTowardsMovementDirection();

        UpdateMusic();
    }

    public void ReturnToPatrolAfterCutscene()
    {
        // After a kill the agent is off and Update idle; both come back, at patrol speed.
        playerKilled = false;
        agent.enabled = true;
        agent.speed = patrolSpeed;
        animator.SetBool("lookAround", false);
        SwitchState(State.Patrolling);
    }

    IEnumerator Memory()
    {
        yield return new WaitForSeconds(5f);
        // Clearing the path stops the agent where it is instead of at the last seen position.
        agent.ResetPath();
        // Replaces the handle so that SwitchState stops Ponder and not the finished Memory.
        lookAroundRoutine = StartCoroutine(Ponder());
    }

    IEnumerator Ponder()
    {
        agent.isStopped = true;
        animator.SetBool("lookAround", true);
        yield return new WaitForSeconds(5f);
        SwitchState(State.Patrolling);
        agent.isStopped = false;
        animator.SetBool("lookAround", false);
    }

    void GoToTree()
    {
        // The tree is abandoned only when the player is in a safe zone and not crawling in grass.
        if (SafeZone.playerIsSafe & !GrassZone.isInGrassCrawling)
        {
            StopGoingToTree();
            return;
        }

        if (agent.isStopped)
        {
            agent.isStopped = false;
        }

        // The destination is re-issued each frame while there is no path or more than 1.5 units
        // remain. At 1.5 or less the agent stops and one timed poke begins.
        if (!agent.hasPath || agent.remainingDistance > 1.5f)
        {
            agent.SetDestination(treePosition);
        }
        else
        {
            if (!waitingAtTree)
            {
                waitingAtTree = true;
                agent.ResetPath();
                agent.isStopped = true;

                if (waitAtTreeRoutine != null)
                    StopCoroutine(waitAtTreeRoutine);

                waitAtTreeRoutine = StartCoroutine(WaitAtTree());
            }
        }
    }

    void StopGoingToTree()
    {
        agent.ResetPath();
        agent.isStopped = false;
        agent.speed = patrolSpeed;
        SwitchState(State.Patrolling);
    }

    /// <summary>
    /// Holds the poke pose for waitAtTree seconds, 10 by default, then restores patrol speed and
    /// returns to Patrolling.
    /// </summary>
    IEnumerator WaitAtTree()
    {
        animator.SetBool("poke", true);
        yield return new WaitForSeconds(waitAtTree);

        animator.SetBool("poke", false);
        waitingAtTree = false;
        agent.isStopped = false;
        agent.speed = patrolSpeed;
        SwitchState(State.Patrolling);
    }

    // --- Map AI state to MusicManager state ---
    private MusicManager.MusicState? GetMusicStateForAIState(State enemyState)
    {
        // GoToTree falls to the default and maps to null, so heading to a tree removes the
        // previous music state and adds none.
        switch (enemyState)
        {
            case State.Chasing:
                return MusicManager.MusicState.Chase;
            case State.Patrolling:
            case State.LostSight:
                return MusicManager.MusicState.Patrol;
            case State.StandStillAndLook:
                return MusicManager.MusicState.Spejar;
            default:
                return null;
        }
    }

    // --- Call this every frame in Update ---
    private void UpdateMusic()
    {
        if (musicManager == null)
            return;

        var newMusicState = GetMusicStateForAIState(state);

        // Only update if the state actually changed
        if (newMusicState != lastReportedState)
        {
            // Remove old state if it was present
            if (lastReportedState.HasValue)
                musicManager.RemoveState(lastReportedState.Value);

            // Add new state if not null
            if (newMusicState.HasValue)
                musicManager.AddState(newMusicState.Value);

            lastReportedState = newMusicState;
        }
    }

    void KillPlayer()
    {
        if (playerKilled)
            return;

        playerKilled = true;

        // The agent is stopped and then disabled; ReturnToPatrolAfterCutscene enables it again.
        agent.isStopped = true;
        agent.enabled = false;

        animator.SetTrigger("attack");

        PhysicsBasedMovement movementScript = player.GetComponent<PhysicsBasedMovement>();
        if (movementScript != null)
        {
            movementScript.SetMovementEnabled(false);
            movementScript.Die();
        }

        // Places the enemy enemyBackOffset units short of the player on their current line. E.g.
        // with the player at (10,0,0), the enemy at (2,0,0) and an offset of 4.5, the direction is
        // (1,0,0) and the enemy moves to (5.5,0,0).
        Vector3 dirToPlayer = (player.transform.position - transform.position).normalized;
        Vector3 targetEnemyPos = player.transform.position - dirToPlayer * enemyBackOffset;
        AlignEnemyAndPlayerInstantly(targetEnemyPos, player.transform);

        if (deathCam != null)
        {
            // The camera switches angle at 3 s and ends at 6 s; with a fadeDuration of 2 the fade
            // starts at 4 s.
            deathCam.PlayDeathCutscene(player.transform, transform, agent, 3f, 6f);
        }
        StartCoroutine(PlayCutscene());
    }

    void AlignEnemyAndPlayerInstantly(Vector3 targetEnemyPos, Transform player)
    {
        Vector3 dirToPlayer = (player.position - targetEnemyPos).normalized;
        // The extra -90° yaw turns the body so that transform.right, the axis used for sight,
        // points at the player.
        Quaternion enemyRotation = Quaternion.LookRotation(dirToPlayer, Vector3.up) * Quaternion.Euler(0, -90, 0);
        transform.position = targetEnemyPos;
        transform.rotation = enemyRotation;

        // The player is turned to look along the enemy-to-player direction, that is, away from the
        // enemy.
        Quaternion playerRotation = Quaternion.LookRotation(dirToPlayer, Vector3.up);
        player.rotation = playerRotation;
    }

    IEnumerator PlayCutscene()
    {
        timeline.Play();
        // A realtime wait is not scaled by Time.timeScale. Trees are reset and movement is
        // re-enabled only after the timeline's full length.
        yield return new WaitForSecondsRealtime((float)timeline.duration);

        FallingTree[] trees = FindObjectsByType<FallingTree>(FindObjectsSortMode.None);
        foreach (FallingTree tree in trees)
        {
            tree.ResetTreeState();
        }

        PhysicsBasedMovement movementScript = player.GetComponent<PhysicsBasedMovement>();
        if (movementScript != null)
        {
            movementScript.SetMovementEnabled(true);
        }
    }

    public void SwitchState(State newState)
    {
        // A repeated HandleTreeFall while already in GoToTree stops here. GoToTree's per-frame
        // SetDestination still picks up the new treePosition while more than 1.5 units remain.
        if (state == newState)
        {
            return;
        }

        // Leaving LostSight cancels the wait or the look-around, whichever runs, and its pose.
        if (state == State.LostSight && lookAroundRoutine != null)
        {
            StopCoroutine(lookAroundRoutine);
            lookAroundRoutine = null;
            animator.SetBool("lookAround", false);
        }

        // isStopped is only touched while the agent is on a NavMesh; after a kill the agent is
        // disabled and is not.
        if (agent != null && agent.isOnNavMesh)
        {
            agent.isStopped = false;
        }

        state = newState;

        if (newState == State.GoToTree)
        {
            // Clearing this lets GoToTree start a fresh wait at the new tree. Entering this state
            // sets chase speed, and StopGoingToTree or WaitAtTree restore patrol speed.
            waitingAtTree = false;

            if (agent != null)
            {
                agent.speed = chaseSpeed;
                agent.SetDestination(treePosition);
            }
        }
    }

    public void SyncMovementAnimationWithSpeed()
    {
        float currentSpeed = agent.velocity.magnitude;
        // Example: moving at 2 with a chase speed of 4 plays animations at 0.5. The 0.1 floor
        // keeps a standing enemy from freezing all clips; the 1 ceiling keeps the chase speed,
        // still held right after the cut to patrolSpeed, from doubling them for good.
        float animSpeedMultiplier = currentSpeed / agent.speed;
        animator.speed = Mathf.Clamp(animSpeedMultiplier, 0.1f, 1f);
    }

    bool CanSeePlayer()
    {
        // Sight is blocked only when both flags are set; either one alone leaves the normal checks
        // running.
        if(SafeZone.playerIsSafe & GrassZone.isInGrassCrawling)
        {
            return false;
        }

        Vector3 origin = eyes != null ? eyes.position : (transform.position + Vector3.up * 1.5f);
        Vector3 dirToPlayer = (player.transform.position - origin).normalized;
        float distToPlayer = Vector3.Distance(origin, player.transform.position);

        if (distToPlayer > viewRadius)
            return false;

        // Facing is transform.right, not forward; with viewAngle 90 the player must be within 45°
        // of it.
        float angle = Vector3.Angle(transform.right, dirToPlayer);
        if (angle > viewAngle / 2f)
            return false;

        // Any obstacleMask collider between the eyes and the player blocks sight. The ray ends at
        // the player, so objects behind the player do not count.
        if (Physics.Raycast(origin, dirToPlayer, out RaycastHit hit, distToPlayer, obstacleMask))
            return false;

        return true;
    }

    /// <summary>
    /// Uses CanSeePlayer, so the line colour also reflects the safe-zone and grass flags.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        if (player == null)
            return;

        Vector3 origin = eyes != null ? eyes.position : (transform.position + Vector3.up * 1.5f);

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(origin, viewRadius);

        Vector3 leftBoundary = DirFromAngle(-viewAngle / 2);
        Vector3 rightBoundary = DirFromAngle(viewAngle / 2);

        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(origin, origin + leftBoundary * viewRadius);
        Gizmos.DrawLine(origin, origin + rightBoundary * viewRadius);

        DrawViewArc(origin);

        if (CanSeePlayer())
            Gizmos.color = Color.green;
        else
            Gizmos.color = Color.red;

        Gizmos.DrawLine(origin, player.transform.position);
    }

    Vector3 DirFromAngle(float angleInDegrees)
    {
        // Rotates transform.right about world Y, matching the facing axis that CanSeePlayer uses.
        return Quaternion.Euler(0, angleInDegrees, 0) * transform.right;
    }

    void DrawViewArc(Vector3 origin)
    {
        // The arc is split into 20 chords; at 90° each chord spans 4.5°.
        int segments = 20;
        float segmentAngle = viewAngle / segments;
        Vector3 lastPoint = origin + DirFromAngle(-viewAngle / 2) * viewRadius;

        for (int i = 1; i <= segments; i++)
        {
            float angle = -viewAngle / 2 + segmentAngle * i;
            Vector3 nextPoint = origin + DirFromAngle(angle) * viewRadius;
            Gizmos.DrawLine(lastPoint, nextPoint);
            lastPoint = nextPoint;
        }
    }

    void Patrol()
    {
        // An empty array leaves the agent idle while in Patrolling.
        if (patrolPoints.Length == 0)
            return;

        // A new point is sent only when no path is pending and the agent has arrived or has no
        // path. E.g. with three points the order is 0, 1, 2, 0.
        if (!agent.pathPending && (agent.remainingDistance <= agent.stoppingDistance || !agent.hasPath))
        {
            agent.SetDestination(patrolPoints[currentPatrolIndex].position);
            currentPatrolIndex++;
            if (currentPatrolIndex >= patrolPoints.Length)
                currentPatrolIndex = 0;
        }
    }

    void RotateTowardsMovementDirection()
    {
        Vector3 moveDirection = agent.velocity.normalized;

        if (moveDirection.sqrMagnitude > 0.01f)
        {
            // The body turns by the gap between the eyes' facing and the movement direction, so
            // this holds whatever the model's forward axis is. At rotationSpeed 10 and 60 fps
            // about a sixth of the gap closes per frame. Without eyes, transform.right, the axis
            // sight uses, stands for their facing.
            Quaternion currentEyeRotation = Quaternion.LookRotation(eyes != null ? eyes.forward : transform.right);
            Quaternion desiredLookDirection = Quaternion.LookRotation(moveDirection);
            Quaternion orientationCorrection = Quaternion.Inverse(currentEyeRotation) * desiredLookDirection;

            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                orientationCorrection * transform.rotation,
                Time.deltaTime * rotationSpeed
            );
        }
    }

    public void HandleTreeFall(Vector3 position)
    {
        treePosition = position;
        // Stored before SwitchState, which sends the agent to treePosition on entry.
        SwitchState(State.GoToTree);
    }

    void HandleAnimations()
    {
        // The parameter is written only when it changes, not every frame.
        if (animator.GetBool("walking") != walking)
            animator.SetBool("walking", walking);
    }

    #endregion

}
