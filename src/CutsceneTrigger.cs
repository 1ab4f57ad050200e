using UnityEngine;
using UnityEngine.Playables;

public class CutsceneTrigger : MonoBehaviour
{
    [Header("Cutscenes")]
    public PlayableDirector firstCutscene;

    public void PlayFirstCutscene()
    {
        // Called from DeadlyStone.endOfFall once the enemy has been hit.
        firstCutscene.Play();
    }
}
