/*
 * Drives the player controller with simulated input and short physics runs on the floor that the
 * Player helper builds. Each test reads currentState, Rigidbody velocity, animator flags or
 * isGrounded. Together the tests cover camera-relative walking and running, crouching under a low
 * ceiling, the jump arc and an early jump press, step-zone tags, pushing a tree, disabling
 * movement and dying. PlayerSounds is driven through SendMessage, with no floor or input.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.PlayerLoop;
using UnityEngine.SceneManagement;
using Xunit;
using State = PhysicsBasedMovement.MovementState;

public class PlayerTests : SceneTest
{
    /// <summary>
    /// Gives horizontal speed only, so gravity does not affect the run and stop checks; for
    /// example, (3, −1, 4) gives 5.
    /// </summary>
    static float Flat(Vector3 v) => new Vector3(v.x, 0f, v.z).magnitude;

    [Fact]
    public void P1_WalksAndRunsRelativeToTheCameraAndTurnsToTheMove()
    {
        PhysicsBasedMovement move = Player();
        var rb = move.GetComponent<Rigidbody>();
        // A yaw of 90 degrees turns camera-forward into world +x. The 30 degree pitch must not
        // tilt or shrink the move: the test expects a full 6 along x, not 6·cos30 ≈ 5.2, and the
        // player stays at y 0.
        playerCamera.rotation = Quaternion.Euler(30f, 90f, 0f);
        Host.SetAxis("Vertical", 1f);
        Host.Run(0.5f);
        Assert.Equal(State.Walking, move.currentState);
        Assert.Equal(6f, rb.velocity.x, 3);
        Assert.True(Vector3.Angle(move.transform.forward, Vector3.right) < 1f);
        Assert.Equal(0f, move.transform.position.y, 3);
        // Lifting the player 0.1 above the floor checks that it is back at y 0 within 0.2 s.
        move.transform.position += Vector3.up * 0.1f;
        Host.Run(0.2f);
        Assert.Equal(0f, move.transform.position.y, 3);

        Host.HoldButton("Run", true);
        Host.Run(0.1f);
        Assert.Equal(State.Running, move.currentState);
        // Running doubles the walking speed, from 6 to 12.
        Assert.Equal(12f, Flat(rb.velocity), 3);

        Host.SetAxis("Vertical", 0f);
        Host.Run(0.1f);
        Assert.Equal(State.Idle, move.currentState);
        Assert.Equal(0f, Flat(rb.velocity), 3);
    }

    [Fact]
    public void P2_CrouchTogglesButStandingUpIsRefusedUnderALowCeiling()
    {
        PhysicsBasedMovement move = Player();
        var animator = move.GetComponent<Animator>();
        // The box spans y 1.5 to 2.5 on the Ground layer. That is inside the 2-unit-tall player
        // collider, which spans 0 to 2, so standing up must be refused.
        GameObject ceiling = Box("Ceiling", new Vector3(0f, 2f, 0f), new Vector3(4f, 1f, 4f));
        ceiling.layer = LayerMask.NameToLayer("Ground");
        Host.PressKey(KeyCode.C);
        Host.Frame();
        Assert.True(move.IsCrouching && animator.GetBool("isCrouching"));
        // Space is pressed while crouched, yet the state stays Crouching and the move is 3 along
        // z, half the walking speed; z is forward because the camera is unrotated.
        Host.PressKey(KeyCode.Space);
        Host.SetAxis("Vertical", 1f);
        Host.Run(0.2f);
        Assert.Equal(State.Crouching, move.currentState);
        Assert.Equal(3f, move.GetComponent<Rigidbody>().velocity.z, 3);

        Host.SetAxis("Vertical", 0f);
        // This first C press under the ceiling is refused. After the ceiling is disabled, the next
        // press stands the player up and clears the animator flag.
        Host.PressKey(KeyCode.C);
        Host.Frame();
        Assert.True(move.IsCrouching);
        ceiling.SetActive(false);
        Host.PressKey(KeyCode.C);
        Host.Frame();
        Assert.False(move.IsCrouching || animator.GetBool("isCrouching"));
        Assert.Equal(State.Idle, move.currentState);
    }

    [Fact]
    public void P3_JumpRisesFallsLandsAndAnEarlyPressJumpsAgain()
    {
        PhysicsBasedMovement move = Player();
        var rb = move.GetComponent<Rigidbody>();
        var seen = new List<State>();
        float top = 0f;
        // Runs one 0.01 s frame, keeps the highest y reached and records each change of
        // currentState, so seen holds the distinct states in order.
        void Step()
        {
            Host.Frame(0.01f);
            top = Mathf.Max(top, move.transform.position.y);
            if (seen.Count == 0 || seen[^1] != move.currentState) seen.Add(move.currentState);
        }
        Host.Frame(0.01f);
        Host.PressKey(KeyCode.Space);
        Step();
        Step();
        Step();
        // After three frames the vertical speed is the 6.5 launch less two frames of gravity: 6.5
        // − 9.81·0.02 ≈ 6.304.
        Assert.Equal(6.5f - 9.81f * 0.02f, rb.velocity.y, 3);
        // Steps until the player is falling and below 0.4, up to 200 frames, so the second Space
        // press comes just before touchdown.
        for (int i = 0; i < 200 && (rb.velocity.y >= 0f || move.transform.position.y > 0.4f); i++) Step();
        Host.PressKey(KeyCode.Space);
        for (int i = 0; i < 20; i++) Step();
        // The early press still produces a jump after landing: Idle shows up once, then Jumping
        // again.
        Assert.Equal(new[] { State.Jumping, State.Falling, State.Idle, State.Jumping }, seen);
        // A 6.5 launch under 9.81 gravity peaks at 6.5²/(2·9.81) ≈ 2.15, inside this range.
        Assert.InRange(top, 2f, 2.3f);
    }

    [Fact]
    public void P4_StepZonesSetTheGroundCheckDistance()
    {
        PhysicsBasedMovement move = Player();
        // Kinematic, so the player stays wherever it is placed and only the ground check is
        // measured.
        move.GetComponent<Rigidbody>().isKinematic = true;
        // The player is placed inside this StepMultiply trigger 5 units above the floor and is
        // still expected to be grounded, so that tag must lengthen the check.
        Box("Stairs", new Vector3(0f, 5f, 0f), new Vector3(4f, 4f, 4f), true, "StepMultiply");
        Box("Edge", new Vector3(20f, 0.3f, 0f), new Vector3(4f, 4f, 4f), true, "StepLimiter");
        move.transform.position = new Vector3(0f, 5f, 0f);
        Host.Run(0.04f);
        Assert.True(move.isGrounded);
        // At x 10 the player is 0.3 above the floor with no zone, and the normal check distance
        // still reaches the floor.
        move.transform.position = new Vector3(10f, 0.3f, 0f);
        Host.Run(0.04f);
        Assert.True(move.isGrounded);
        // At the same height inside the StepLimiter trigger the player is not grounded, so that
        // tag shortens the check.
        move.transform.position = new Vector3(20f, 0.3f, 0f);
        Host.Run(0.04f);
        Assert.False(move.isGrounded);
    }

    [Fact]
    public void P5_EPressesPushTheTreeAheadAwayFromThePlayerUntilItFalls()
    {
        PhysicsBasedMovement move = Player(x: 2f);
        // A yaw of −90 degrees turns the player at x 2 to face −x, toward the tree at the origin.
        move.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
        FallingTree tree = Tree(x: 0f, z: 0f);
        for (int i = 0; i < 5; i++)
        {
            Host.PressKey(KeyCode.E);
            Host.Run(0.2f);
        }
        // The fall direction is −x, away from the player, along the way it faces.
        Assert.Equal(0f, Vector3.Angle(-Vector3.right, tree.fallDirection), 3);
        Assert.True(move.GetComponent<Animator>().GetBool("isPushing"));
        // The extra 1.8 s lets the fall finish; the pushing flag is off once the tree is down.
        Host.Run(1.8f);
        Assert.True(tree.hasFallen);
        Assert.False(move.GetComponent<Animator>().GetBool("isPushing"));
    }

    [Fact]
    public void P6_DieAndMovementSwitch()
    {
        PhysicsBasedMovement move = Player();
        var rb = move.GetComponent<Rigidbody>();
        var animator = move.GetComponent<Animator>();
        animator.SetBool("isPushing", true);
        // Disabling movement freezes all motion and clears the walking, running and pushing flags;
        // enabling it returns to rotation-only freezing.
        move.SetMovementEnabled(false);
        Assert.Equal(RigidbodyConstraints.FreezeAll, rb.constraints);
        Assert.False(animator.GetBool("walking") || animator.GetBool("running") || animator.GetBool("isPushing"));
        move.SetMovementEnabled(true);
        Assert.Equal(RigidbodyConstraints.FreezeRotation, rb.constraints);

        move.Die();
        Assert.True(rb.isKinematic && animator.GetBool("die"));
        Assert.False(move.GetComponent<PlayerInput>().enabled);
        Host.PressKey(KeyCode.C);
        // The C press after Die has no effect. The reload comes between 6.9 and 7.1 s after death,
        // and an empty active-scene name means nothing has loaded yet.
        Host.Run(6.9f);
        Assert.False(move.IsCrouching);
        Assert.Equal("", SceneManager.GetActiveScene().name);
        Host.Run(0.2f);
        Assert.Equal("3KattUggla", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void P7_StepAndLandSounds()
    {
        var sounds = Make<PlayerSounds>("Player");
        var source = sounds.GetComponent<AudioSource>();
        // An empty clip array makes a step play nothing, with no index error.
        sounds.stepClips = new AudioClip[0];
        sounds.SendMessage("PlayStep");
        Assert.Empty(source.oneShots);

        sounds.stepClips = new[] { new AudioClip("left"), new AudioClip("right") };
        sounds.landJumpSound = new AudioClip("land");
        sounds.SendMessage("PlayStep");
        Assert.Contains(source.oneShots[0], sounds.stepClips);
        // Step pitch is randomised within ±10 percent of 1.
        Assert.InRange(source.pitch, 0.9f, 1.1f);
        sounds.SendMessage("LandSound");
        Assert.Equal(sounds.landJumpSound, source.oneShots[1]);
        Assert.Equal((0.3f, 0.5f), (source.volume, source.spatialBlend));
    }
}
