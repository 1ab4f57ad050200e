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

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            // Nothing in this class clears the flag, so one hit counts for every later endOfFall.
            enemyGotHit = true;
        }
    }
    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player") && Input.GetKeyDown(KeyCode.E))
        {
            playerDirector.Play();
        }
    }
    public void endOfFall()
    {
        // The first cutscene plays only if the enemy entered this trigger beforehand.
        if (enemyGotHit)
        {
            cutsceneTrigger.PlayFirstCutscene();
        }
    }
}
