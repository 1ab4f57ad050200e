/*
 * Records whether an enemy has touched this trigger and whether the player is standing in it.
 * Pressing E while inside plays the player's timeline. A later call to endOfFall plays the first
 * cutscene only if an enemy was hit.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.PlayerLoop;
using UnityEngine.Rendering;
using UnityEngine.UIElements;

public class DeadlyStone : MonoBehaviour
{
    public Animator playerAnimator;
    public bool enemyGotHit;

    public PhysicsBasedMovement player;
    public CutsceneTrigger cutsceneTrigger;
    public GlitchEffect glitchEffect;

    public PlayableDirector playerDirector;
    private bool playerInTrigger;

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            // Nothing in this class clears the flag, so after one enemy contact every later
            // endOfFall call plays the cutscene.
            enemyGotHit = true;
        }
    }
    void OnTriggerStay(Collider other)
    {
        // A frame with no physics step sends no trigger message, so the key is read in Update.
        if (other.CompareTag("Player"))
        {
            playerInTrigger = true;
        }
    }
    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            playerInTrigger = false;
        }
    }
    void Update()
    {
        if (playerInTrigger && Input.GetKeyDown(KeyCode.E))
        {
            playerDirector.Play();
        }
    }
    public void endOfFall()
    {
        if (enemyGotHit)
        {
            cutsceneTrigger.PlayFirstCutscene();
        }
    }
}
