using UnityEngine;

public class PlayerSounds : MonoBehaviour
{
    [Header("Clips")]
    public AudioClip landJumpSound;
    public AudioClip[] stepClips;

    private AudioSource oneShotSource;

    void Awake()
    {
        oneShotSource = gameObject.AddComponent<AudioSource>();
    }

    public void PlayStep()
    {
        // An empty clip array plays nothing.
        if (stepClips.Length == 0) return;

        int index = Random.Range(0, stepClips.Length);
        // Per-step pitch of 0.9 to 1.1 keeps repeated clips from sounding identical.
        oneShotSource.pitch = Random.Range(0.9f, 1.1f);
        // Undoes LandSound's settings, back to those of the source Awake added.
        oneShotSource.volume = 1f;
        oneShotSource.spatialBlend = 0f;
        oneShotSource.PlayOneShot(stepClips[index]);
    }

    public void LandSound()
    {
        // These settings stay on the shared source until the next step puts them back.
        oneShotSource.volume = 0.3f;
        oneShotSource.spatialBlend = 0.5f;
        oneShotSource.PlayOneShot(landJumpSound);
    }
}
