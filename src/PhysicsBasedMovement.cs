/*
 * Drives a Rigidbody player from keyboard input through a MovementState machine, with crouching,
 * buffered jumps, tree pushing and a death that reloads a scene. Update reads input, picks
 * currentState and sets animator parameters; FixedUpdate refreshes isGrounded and sets velocity
 * for that state, so both share currentState, moveDirection, isGrounded and the jump timers.
 * SetMovementEnabled and Die stop it from outside.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(Rigidbody))]
public class PhysicsBasedMovement : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private LayerMask groundLayer;
    [SerializeField] private Transform groundCheck;
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private Animator animator;
    [SerializeField] private PhysicsMaterial groundMaterial;
    [SerializeField] private PhysicsMaterial noFrictionMaterial;

    [Header("Speed")]
    [SerializeField] private float walkSpeed = 6f;
    [SerializeField] private float runSpeed = 12f;
    [SerializeField] private float crouchSpeed = 3f;
    [SerializeField] private float rotationSpeed = 10f;

    [Header("Physics")]
    [SerializeField] private float groundCheckDistance = 0.2f;

    [Header("Jump")]
    [SerializeField] private float jumpForce = 6.5f;
    /// <summary>
    /// Refilled on every grounded fixed step and counted down while airborne; ShouldJump needs it
    /// above zero as well as isGrounded.
    /// </summary>
    [SerializeField] private float coyoteTime = 0.2f;
    /// <summary>
    /// Space sets jumpBufferTimer to this and every frame without a press lowers it, so a press up
    /// to 0.2 s before the other jump conditions hold still jumps.
    /// </summary>
    [SerializeField] private float jumpBufferTime = 0.2f;
    [Header("Air Control")]
    [SerializeField] private float airControlMultiplier = 0.5f;

    [Header("Juice")]
    [SerializeField] private ParticleSystem jumpParticles;

    [Header("Crouch Settings")]
    [SerializeField] private float crouchHeight = 1f;
    [SerializeField] private float standingHeight = 2f;
    [SerializeField] private KeyCode crouchKey = KeyCode.C;

    /// <summary>
    /// TryPushTree sets this to 3 before every cast, so this value is replaced on the first E
    /// press.
    /// </summary>
    public float pushDistance = 5f;

    /// <summary>
    /// Cleared by SetMovementEnabled(false); stops both Update and FixedUpdate.
    /// </summary>
    private bool canMove = true;

    private Rigidbody rb;
    public MovementState currentState;
    public bool isGrounded;
    private float coyoteTimer;
    private float jumpBufferTimer;
    private Vector3 moveDirection;
    /// <summary>
    /// Set when a jump starts and cleared by UpdateGroundCheck on a grounded step; it blocks a
    /// second jump and delays the Jumping-to-Falling switch.
    /// </summary>
    private bool hasJumped;
    private bool isDead = false;
    /// <summary>
    /// Set by TryPushTree and cleared by UpdatePushAnimation once the tree has fallen; drives the
    /// isPushing parameter.
    /// </summary>
    private FallingTree currentTreeBeingPushed;

    private bool isCrouching = false;
    public bool IsCrouching => isCrouching;
    public bool isCrouchingValue
    {
        get => isCrouching;
        set => isCrouching = value;
    }


    public enum MovementState
    {
        Idle,
        Walking,
        Running,
        Jumping,
        Falling,
        Crouching
    }


    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Physics never turns the body; facing changes only through MoveRotation in Move.
        rb.freezeRotation = true;
        groundLayer = LayerMask.GetMask("Ground");
        currentState = MovementState.Idle;
    }

    void Update()
    {
        // While disabled or dead, no input, state or animator parameter is updated.
        if (!canMove || isDead)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            jumpBufferTimer = jumpBufferTime;
        }
        else
        {
            jumpBufferTimer -= Time.deltaTime;
        }

        HandleCrouchInput();
        switch (currentState)
        {
            case MovementState.Jumping:
                // Leaves Jumping at the apex, when vertical speed reaches zero; Falling only ends
                // on ground. hasJumped stays set until the ground check of the next fixed step, the
                // step that applies the impulse, so a frame before it does not read the old speed.
                if (rb.velocity.y <= 0 && !hasJumped)
                {
                    currentState = MovementState.Falling;
                }
                break;

            case MovementState.Idle:
            case MovementState.Walking:
            case MovementState.Running:
            case MovementState.Crouching:
                // Rewrites currentState from input every frame in these four states, choosing
                // Idle, Walking, Running or Crouching.
                HandleMovementInput();

                if (ShouldJump())
                {
                    Jump();
                    hasJumped = true;
                    currentState = MovementState.Jumping;
                }
                else if (!isGrounded && currentState != MovementState.Falling && currentState != MovementState.Jumping)
                {
                    currentState = MovementState.Falling;
                }
                break;

            case MovementState.Falling:
                if (isGrounded)
                {
                    currentState = MovementState.Idle;
                }
                break;
        }
        HandleAnimations();

        if (Input.GetKeyDown(KeyCode.E))
        {
            TryPushTree();
        }

        UpdatePushAnimation(); // draggningsanimation
    }

    void FixedUpdate()
    {
        if (!canMove)
        {
            return;
        }
        // Ground check comes first so the next Update's jump and fall logic sees this step's
        // isGrounded.
        UpdateGroundCheck();
        // There is no case for Jumping or Falling, so in the air the velocity set before takeoff
        // carries on under physics alone.
        switch (currentState)
        {
            // Handle crouch in movement switch
            case MovementState.Walking:
                Move(walkSpeed);
                break;
            case MovementState.Running:
                Move(runSpeed);
                break;
            case MovementState.Crouching:
                Move(crouchSpeed);
                break;
            case MovementState.Idle:
                rb.velocity = new Vector3(0, rb.velocity.y, 0);
                break;
        }
    }


    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("StepMultiply"))
        {
            // Inside a StepMultiply trigger, ground within 20 units counts as grounded, so the
            // player keeps ground states and jumping over large drops.
            groundCheckDistance = 20f;
        }
        if (other.CompareTag("StepLimiter"))
        {
            groundCheckDistance = 0.3f;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("StepMultiply"))
        {
            // Leaving either trigger sets 0.5, not the 0.2 default, so after the first exit the
            // sphere cast reaches 0.6 units.
            groundCheckDistance = 0.5f;
        }
        if (other.CompareTag("StepLimiter"))
        {
            groundCheckDistance = 0.5f;
        }
    }


    #region Movement Logic

    /// <summary>
    /// Disabling zeroes motion, freezes all axes and clears the animator flags that Update stops
    /// writing while canMove is false; enabling swaps FreezeAll back to FreezeRotation only.
    /// </summary>
    public void SetMovementEnabled(bool enabled)
    {
        canMove = enabled;

        if (!enabled)
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.constraints = RigidbodyConstraints.FreezeAll;
            }

            animator.SetBool("walking", false);
            animator.SetBool("running", false);
            animator.SetBool("isPushing", false);
        }
        else
        {
            // Ta inte bort FreezeRotation – behåll färgact rotation
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.constraints = RigidbodyConstraints.FreezeRotation;
            }
        }
    }


    void HandleCrouchInput()
    {
        if (Input.GetKeyDown(crouchKey))
        {
            // Toggles on key press; standing up is refused when CanStandUp fails, and the flag is
            // then set back to true.
            isCrouching = !isCrouching;

            if (isCrouching)
            {
                currentState = MovementState.Crouching;
                SetCrouchState(true);
            }
            else
            {
                if (CanStandUp())
                {
                    currentState = MovementState.Idle;
                    SetCrouchState(false);
                }
                else
                {
                    isCrouching = true; // Stay crouched if blocked
                }
            }
        }

        UpdateCrouchAnimations();
    }

    void SetCrouchState(bool crouch)
    {
        animator.SetBool("isCrouching", crouch);

        // Reset crawl parameter immediately when standing up
        if (!crouch)
        {
            animator.SetBool("isCrouchWalking", false);
        }
    }

    void UpdateCrouchAnimations()
    {
        if (isCrouching)
        {
            // Determine if crawling based on actual movement speed
            float vel = new Vector3(rb.velocity.x, 0, rb.velocity.z).magnitude;
            animator.SetBool("isCrouchWalking", vel > 0.1f);
        }
    }

    /// <summary>
    /// Casts up from crouchHeight for the gap to standingHeight, which with the defaults is from 1
    /// to 2 units above the pivot; only groundLayer colliders block.
    /// </summary>
    bool CanStandUp()
    {
        // Simple overhead check
        float checkDistance = standingHeight - crouchHeight;
        return !Physics.Raycast(
            transform.position + Vector3.up * crouchHeight,
            Vector3.up,
            checkDistance,
            groundLayer
        );
    }

    void HandleMovementInput()
    {
        Vector2 input = new Vector2(
            Input.GetAxis("Horizontal"),
            Input.GetAxis("Vertical")
        );

        Vector3 rawMoveInput = new Vector3(input.x, 0, input.y).normalized;

        // rawMoveInput is normalized, so its magnitude is 1 for any non-tiny input and 0
        // otherwise; this test only separates some input from none.
        if (rawMoveInput.magnitude >= 0.1f)
        {
            // Camera-relative movement
            Vector3 cameraForward = cameraTransform.forward;
            Vector3 cameraRight = cameraTransform.right;
            cameraForward.y = 0;
            cameraRight.y = 0;
            cameraForward.Normalize();
            cameraRight.Normalize();

            // Calculate final move direction
            moveDirection = (cameraForward * input.y + cameraRight * input.x).normalized;

            if (isCrouching)
            {
                currentState = MovementState.Crouching;
            }
            else
            {
                bool isRunning = Input.GetButton("Run");
                currentState = isRunning ? MovementState.Running : MovementState.Walking;
            }
        }
        else
        {
            moveDirection = Vector3.zero;
            if (isCrouching)
            {
                currentState = MovementState.Crouching;
            }
            else
            {
                currentState = MovementState.Idle;

            }
        }
    }

    void Move(float speed)
    {
        // Get ground normal
        Vector3 surfaceNormal = GetSurfaceNormal();
        // Projected onto the slope, then flattened without renormalizing, so speed drops on
        // slopes: straight up a 30° slope gives 0.866 × 6 ≈ 5.2 at walk speed.
        Vector3 targetDirection = Vector3.ProjectOnPlane(moveDirection, surfaceNormal).normalized;

        // no vertical movement
        targetDirection = new Vector3(targetDirection.x, 0, targetDirection.z);
        Vector3 finalMovement = targetDirection * speed;

        // Keeps y, as Idle does, so gravity still pulls the player down slopes and off edges.
        rb.velocity = new Vector3(finalMovement.x, rb.velocity.y, finalMovement.z);


        // rotation
        if (targetDirection != Vector3.zero)
        {
            Quaternion toRotation = Quaternion.LookRotation(targetDirection);
            // The Slerp step is rotationSpeed × fixed step, e.g. 10 × 0.02 = 0.2, so each fixed
            // step turns a fifth of the remaining angle.
            rb.MoveRotation(Quaternion.Slerp(
                rb.rotation,
                toRotation,
                rotationSpeed * Time.fixedDeltaTime
            ));
        }
    }

    #endregion

    #region Jump Logic

    bool ShouldJump()
    {
        // All five must hold: a buffered press, coyote time left, no jump since the last landing,
        // ground underfoot and not crouched.
        return jumpBufferTimer > 0f &&
               coyoteTimer > 0f &&
               !hasJumped &&
               isGrounded &&
               !isCrouching; // cant jump while crouched
    }

    void Jump()
{
    jumpBufferTimer = 0;
    coyoteTimer = 0;
    // Zeroing vertical speed first gives every jump the same height, whether the body was rising
    // or falling.
    rb.velocity = new Vector3(rb.velocity.x, 0f, rb.velocity.z);
    rb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);

    if (jumpParticles) jumpParticles.Play();

        // Ändra status
    currentState = MovementState.Jumping;
}

    #endregion

    #region Ground Checks

    /// <summary>
    /// Casts a 0.2-radius sphere 0.1 past groundCheckDistance; a hit in that extra band counts as
    /// airborne, so with 0.2 a hit at 0.25 is not grounded.
    /// </summary>
    void UpdateGroundCheck()
    {
        // Check for ground using a sphere cast
        if (Physics.SphereCast(
            groundCheck.position,
            0.2f,
            Vector3.down,
            out RaycastHit hit,
            groundCheckDistance + 0.1f))
        {
            if (hit.distance <= groundCheckDistance)
            {
                isGrounded = true;
                coyoteTimer = coyoteTime;
                hasJumped = false;
            }
            else
            {
                isGrounded = false;
                coyoteTimer -= Time.deltaTime;
            }
        }
        else
        {
            isGrounded = false;
            coyoteTimer -= Time.deltaTime;
        }
    }

    #endregion

    #region Animations

    void HandleAnimations()
    {
        bool isCrouched = currentState == MovementState.Crouching;
        bool actuallyMoving = isCrouched && moveDirection.magnitude > 0.1f;

        animator.SetBool("isGrounded", isGrounded);
        animator.SetBool("isJumping", currentState == MovementState.Jumping);
        animator.SetBool("isFalling", currentState == MovementState.Falling && !isGrounded);
        animator.SetBool("walking", currentState == MovementState.Walking);
        animator.SetBool("running", currentState == MovementState.Running);
        // Set from currentState after SetCrouchState, so it wins; e.g. falling with the crouch
        // flag still on shows false.
        animator.SetBool("isCrouching", isCrouched);
        animator.SetBool("isCrawling", actuallyMoving);

    }

    #endregion

#region DeathLogick
    /// <summary>
    /// Runs once; later calls return. The body turns kinematic, Update stops via isDead, and a
    /// reload is scheduled.
    /// </summary>
    public void Die()
    {
        if (isDead) return;

        isDead = true;
        rb.velocity = Vector3.zero;
        rb.isKinematic = true;

        if (animator != null)
            animator.SetTrigger("die");

        // Disable input
        PlayerInput input = GetComponent<PlayerInput>();
        if (input != null)
            input.enabled = false;

        // Restart scene after delay
        StartCoroutine(RestartSceneAfterDelay(7f));
    }

    /// <summary>
    /// Waits in scaled time, then loads this fixed scene name, whichever scene is current.
    /// </summary>
    IEnumerator RestartSceneAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Ladda om scenen 
        SceneManager.LoadScene("3KattUggla");
    }
    #endregion

    #region pushTree

    void TryPushTree()
    {
        // Raycast mot objekt framför spelaren
        pushDistance = 3f; // Ställ in avstånd mot vilket ett föremål kan påverkas av spelaren
        // Cast from 1 unit above the pivot along the facing, up to 3 units; only colliders tagged
        // Pushable with an unfallen FallingTree are pushed.
        if (Physics.Raycast(new Ray(transform.position + Vector3.up * 1f, transform.forward), out RaycastHit hit, pushDistance)
            && hit.collider.CompareTag("Pushable"))
        {
            FallingTree tree = hit.collider.GetComponent<FallingTree>();
            if (tree != null && !tree.hasFallen)
            {
                // Beräkna riktning
                Vector3 directionToPush = (hit.transform.position - transform.position).normalized;
                directionToPush.y = 0f;

                // Registrera knackning
                tree.RegisterPress(directionToPush);
                currentTreeBeingPushed = tree;
            }
        }
        else
        {
            // A Pushable hit without a usable tree leaves the current tree unchanged; only a miss
            // clears it.
            currentTreeBeingPushed = null; // Inget träd framför
        }

        
    }

    void UpdatePushAnimation()
    {
        // isPushing stays on after one press until the tree falls or E is pressed with nothing
        // Pushable in front.
        if (currentTreeBeingPushed != null && !currentTreeBeingPushed.hasFallen)
        {
            animator.SetBool("isPushing", true); // Starta dragningsanim
        }
        else
        {
            animator.SetBool("isPushing", false); // Stoppa animationen
            currentTreeBeingPushed = null; // Släpp träd
        }
    }
    #endregion

    #region Slope Calculations

    /// <summary>
    /// Reaches 0.5 past groundCheckDistance and only hits groundLayer; with no hit the ground is
    /// treated as flat.
    /// </summary>
    Vector3 GetSurfaceNormal()
    {
        // Check ground surface normal
        if (Physics.Raycast(
            groundCheck.position,
            Vector3.down,
            out RaycastHit hit,
            groundCheckDistance + 0.5f,
            groundLayer))
        {
            return hit.normal;
        }
        return Vector3.up;
    }

    bool IsOnSlope()
    {
        // Check if player is on slope
        if (Physics.Raycast(
            groundCheck.position,
            Vector3.down,
            out RaycastHit hit,
            groundCheckDistance + 0.5f,
            groundLayer))
        {
            float angle = Vector3.Angle(hit.normal, Vector3.up);
            return angle > 5f && angle < 90f; 
        }
        return false;
    }

    #endregion

}
