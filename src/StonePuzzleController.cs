/*
 * Tracks three rotating stones, each with a turn count from 0 to 8, and opens the barrier when all
 * three counts match the configured solution. A Rotate call starts RotateStone only if that stone
 * is not already busy. RotateStone fires the stone's trigger and the player's hand trigger,
 * advances the count, waits animationCooldown, clears the busy flag and only then checks the
 * solution. ResetStoneRotations slerps the stones back to the local rotations saved in Start and
 * zeroes the counts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StonePuzzleController : MonoBehaviour
{
    private enum StoneType { Large, Middle, Small }
    [Header("Stone Animators")]
    public Animator largeStoneAnimator;
    public Animator middleStoneAnimator;
    public Animator smallStoneAnimator;

    [Header("Character Animator")]
    public Animator playerAnimator;

    [Header("Rotation State Tracking")]
    [SerializeField] private int largeStoneRotationState = 0;
    [SerializeField] private int middleStoneRotationState = 0;
    [SerializeField] private int smallStoneRotationState = 0;

    [Header("Animation Timing")]
    [SerializeField] private float animationCooldown;
    private bool largeStoneAnimating = false;
    private bool middleStoneAnimating = false;
    private bool smallStoneAnimating = false;

    [Header("Puzzle Solution")]
    [SerializeField] public int correctLargeStoneState = 0;
    [SerializeField] public int correctMiddleStoneState = 0;
    [SerializeField] public int correctSmallStoneState = 0;

    [Header("Barrier Settings")]
    public BarrierController barrierController;

    public Transform largeStoneTransform;
    public Transform middleStoneTransform;
    public Transform smallStoneTransform;

    private Quaternion initialLargeStoneRotation;
    private Quaternion initialMiddleStoneRotation;
    private Quaternion initialSmallStoneRotation;

    /// <summary>
    /// Set when the solution matches; nothing in this class sets it back to false,
    /// ResetStoneRotations included.
    /// </summary>
    public bool puzzleSolved = false;

    private void Start()
    {
        // Saved as local rotations, which are the targets ResetStoneRotations returns to.
        initialLargeStoneRotation = largeStoneTransform.localRotation;
        initialMiddleStoneRotation = middleStoneTransform.localRotation;
        initialSmallStoneRotation = smallStoneTransform.localRotation;
    }
    public void ResetStoneRotations()
    {
        // Starta coroutines som glider tillbaka till de ursprungliga rotationerna
        StartCoroutine(SmoothResetRotation(largeStoneTransform, initialLargeStoneRotation));
        StartCoroutine(SmoothResetRotation(middleStoneTransform, initialMiddleStoneRotation));
        StartCoroutine(SmoothResetRotation(smallStoneTransform, initialSmallStoneRotation));

        // Återställ tillståndet
        largeStoneRotationState = 0;
        middleStoneRotationState = 0;
        smallStoneRotationState = 0;
    }

    private IEnumerator SmoothResetRotation(Transform target, Quaternion targetRotation)
    {
        Quaternion startRotation = target.localRotation;
        float t = 0;

        while (t < 1)
        {
            // t grows by half of deltaTime, so the reset takes about 2 s. Slerp clamps a t past 1,
            // so the last frame lands exactly on the target.
            t += Time.deltaTime * .5f; // Justera hastigheten efter behov
            target.localRotation = Quaternion.Slerp(startRotation, targetRotation, t);
            yield return null; // Vänta till nästa ram
        }
    }

    public void RotateLargeStone()
    {
        if (!largeStoneAnimating)
        {
            StartCoroutine(RotateStone(StoneType.Large));
        }
    }

    public void RotateMiddleStone()
    {
        if (!middleStoneAnimating)
        {
            StartCoroutine(RotateStone(StoneType.Middle));
        }
    }

    public void RotateSmallStone()
    {
        if (!smallStoneAnimating)
        {
            StartCoroutine(RotateStone(StoneType.Small));
        }
    }

    private IEnumerator RotateStone(StoneType stoneType)
    {
        Animator animator;
        string triggerName;

        switch (stoneType)
        {
            case StoneType.Large:
                animator = largeStoneAnimator;
                triggerName = "RotateLargeStone";
                largeStoneAnimating = true;
                break;
            case StoneType.Middle:
                animator = middleStoneAnimator;
                triggerName = "RotateMiddleStone";
                middleStoneAnimating = true;
                break;
            case StoneType.Small:
                animator = smallStoneAnimator;
                triggerName = "RotateSmallStone";
                smallStoneAnimating = true;
                break;
            default:
                yield break;
        }

        // Clearing first drops any trigger still pending, so only one turn is queued.
        animator.ResetTrigger(triggerName);
        animator.SetTrigger(triggerName);

        if (playerAnimator != null)
        {
            playerAnimator.SetTrigger("moveHands");
        }

        switch (stoneType)
        {
            case StoneType.Large:
                largeStoneRotationState = (largeStoneRotationState + 1) % 9;
                break;
            case StoneType.Middle:
                middleStoneRotationState = (middleStoneRotationState + 1) % 9;
                break;
            case StoneType.Small:
                smallStoneRotationState = (smallStoneRotationState + 1) % 9;
                break;
        }

        // The busy flag clears after the cooldown, independent of the animation's actual length.
        yield return new WaitForSeconds(animationCooldown);

        switch (stoneType)
        {
            case StoneType.Large:
                largeStoneAnimating = false;
                break;
            case StoneType.Middle:
                middleStoneAnimating = false;
                break;
            case StoneType.Small:
                smallStoneAnimating = false;
                break;
        }

        CheckPuzzleSolution();
    }
    private void CheckPuzzleSolution()
    {
        // All three counts must match at once. Each is checked only after one of the stones
        // finishes a turn.
        if (largeStoneRotationState == correctLargeStoneState && middleStoneRotationState == correctMiddleStoneState && smallStoneRotationState == correctSmallStoneState)
        {
            puzzleSolved = true;
            if (barrierController != null)
            {
                barrierController.OpenBarrier();
            }
        }
    }
}
