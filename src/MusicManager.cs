/*
 * Keeps one persistent music player that fades between looping clips. Callers add and remove
 * MusicState values, the highest-priority active state picks the clip, and Patrol plays when none
 * is active. Update overrides that choice with SafeZone while SafeZone.playerIsSafe is set. Every
 * change goes through SetMusic, which stops any running fade and starts FadeToClip on the single
 * AudioSource added in Awake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MusicManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; later copies destroy their own object in Awake.
    /// </summary>
    public static MusicManager Instance;

    [Header("Music Clips")]
    public AudioClip patrolClip;
    public AudioClip chaseClip;
    public AudioClip safeZoneClip;
    public AudioClip SpejarMusicClip;

    [Header("Audio Settings")]
    private AudioSource audioSource;
    public float fadeDuration = 1f;
    public MusicState currentState = MusicState.Patrol;

    private Coroutine fadeCoroutine;

    private HashSet<MusicState> activeStates = new HashSet<MusicState>();
    /// <summary>
    /// Higher number wins in EvaluateMusicState, e.g. active {Spejar, Chase} plays Chase (2 over
    /// 1), and removing Chase then plays Spejar.
    /// </summary>
    private Dictionary<MusicState, int> priorities = new Dictionary<MusicState, int>
    {
        { MusicState.Patrol, 0 },
        { MusicState.Spejar, 1 },
        { MusicState.Chase, 2 },
        { MusicState.SafeZone, 3 }
    };



    void Awake()
    {
        // audioSource is private and not serialized, so it is null here and a looping source is
        // always added.
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.loop = true;
        }

        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        // Runs every frame while safe; SetMusic returns early once already in SafeZone, so the
        // fade does not restart. Once safety ends, the active states choose the music again.
        if(SafeZone.playerIsSafe)
        {
        SetMusic(MusicState.SafeZone);
        }
        else if (currentState == MusicState.SafeZone) EvaluateMusicState();
    }

    public void AddState(MusicState state)
    {
        activeStates.Add(state);
        EvaluateMusicState();
    }

    public void RemoveState(MusicState state)
    {
        // Removing a state that is not active does nothing and does not re-evaluate.
        if (activeStates.Contains(state))
        {
            activeStates.Remove(state);
            EvaluateMusicState();
        }
    }

    private void EvaluateMusicState()
    {
        if (activeStates.Count == 0)
        {
            SetMusic(MusicState.Patrol);
            return;
        }
        MusicState highestPriorityState = activeStates.OrderByDescending(s => priorities[s]).First();
        SetMusic(highestPriorityState);
    }

    private void SetMusic(MusicState newState)
    {
        // The first call always starts a clip, even for the Patrol that currentState starts as.
        if (currentState == newState && fadeCoroutine != null) return;

        currentState = newState;

        AudioClip newClip = patrolClip;

        switch (newState)
        {
            case MusicState.Patrol:
                newClip = patrolClip;
                break;
            case MusicState.Chase:
                newClip = chaseClip;
                break;
            case MusicState.SafeZone:
                newClip = safeZoneClip;
                break;
            case MusicState.Spejar:
                newClip = SpejarMusicClip;
                break;
        }
        // A fade stopped midway leaves the source at its partial volume, and the next FadeToClip
        // fades out from that value.
        if (fadeCoroutine != null) StopCoroutine(fadeCoroutine);
        fadeCoroutine = StartCoroutine(FadeToClip(newClip));
    }

    IEnumerator FadeToClip(AudioClip newClip)
    {

        // A source that is not playing, as on the first call, skips the fade-out and starts the
        // new clip at once.
        if (audioSource.isPlaying)
        {
            float startVolume = audioSource.volume;

            for (float t = 0; t < fadeDuration; t += Time.deltaTime)
            {
                audioSource.volume = Mathf.Lerp(startVolume, 0f, t / fadeDuration);
                yield return null;
            }

            audioSource.volume = 0f;
            audioSource.Stop();
        }
        audioSource.clip = newClip;
        audioSource.Play();

        float targetVolume = 1f;
        // Volume always ends at 1, whatever it was before; with fadeDuration 0 neither loop runs
        // and each volume jumps straight to its end value.
        for (float t = 0; t < fadeDuration; t += Time.deltaTime)
        {
            audioSource.volume = Mathf.Lerp(0f, targetVolume, t / fadeDuration);
            yield return null;
        }

        audioSource.volume = targetVolume;
    }

    public enum MusicState
    {
        Patrol,
        Chase,
        SafeZone,
        Spejar
    }
}
