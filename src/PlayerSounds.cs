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
        oneShotSource.PlayOneShot(stepClips[index]);
    }

    public void LandSound()
    {
        // These settings stay on the shared source, so later steps also play at 0.3 volume, half
        // spatial.
        oneShotSource.volume = 0.3f;
        oneShotSource.spatialBlend = 0.5f;
        oneShotSource.PlayOneShot(landJumpSound);
    }
}
