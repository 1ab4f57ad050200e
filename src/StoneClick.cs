/*
 * Turns a mouse click on this stone's collider into one puzzle move. It asks the
 * StonePuzzleController to rotate the matching stone, fires the lever and player push animations,
 * starts the dust particles found by child name, and plays the AudioSource after 0.5 s before
 * fading it out over 1 s. The fade coroutine and its start volume are kept in fields shared across
 * clicks, so StopFade can restore the volume before a new sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StoneClick : MonoBehaviour
{
    public enum StoneType { Large, Middle, Small }
    public StoneType type;
    public Animator Spak;
    public Animator player;

    private AudioSource audioSource;
    public StonePuzzleController controller;

    private ParticleSystem dustBurstFast;
    private ParticleSystem dustCloudSlow;
    public float dustDelay = 0.3f;

    private Coroutine fadeRoutine;
    private float fadeStartVolume;

    public void Start()
    {
        audioSource = GetComponent<AudioSource>();
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
        {
            // Children are matched by exact GameObject name. Others are ignored, and an unmatched
            // field stays null, which the dust methods check for.
            if (ps.name == "DustBurstFast")
            {
                dustBurstFast = ps;
            }
            else if (ps.name == "DustCloudSlow")
            {
                dustCloudSlow = ps;
            }
        }
    }

    private void OnMouseDown()
    {
        // The controller ignores the rotation while that stone is still animating, but the
        // animations, sound and dust still play on every click.
        switch (type)
        {
            case StoneType.Large:
                controller.RotateLargeStone();
                Spak.SetTrigger("push");
                player.SetTrigger("pushLargeHandle");
                StartCoroutine(PlaySoundWithDelay(0.5f));
                PlayDust();
                break;
            case StoneType.Middle:
                controller.RotateMiddleStone();
                Spak.SetTrigger("push");
                player.SetTrigger("pushMiddleHandle");
                StartCoroutine(PlaySoundWithDelay(0.5f));
                PlayDust();
                break;
            case StoneType.Small:
                controller.RotateSmallStone();
                Spak.SetTrigger("push");
                player.SetTrigger("pushSmallHandle");
                StartCoroutine(PlaySoundWithDelay(0.5f));
                PlayDust();
                break;
        }
    }
    public void PlayDust()
    {
        if (dustBurstFast != null)
        {
            dustBurstFast.Play();
        }

        if (dustCloudSlow != null)
        {
            dustCloudSlow.Play();
        }
    }

    public void PlayDustWithDelay()
    {
        StartCoroutine(DelayedDustBurst());
    }

    private IEnumerator DelayedDustBurst()
    {
        yield return new WaitForSeconds(dustDelay);

        if (dustBurstFast != null)
        {
            dustBurstFast.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);  // Reset before playing
            dustBurstFast.Play();
        }

        if (dustCloudSlow != null)
        {
            dustCloudSlow.Play();  // Cloud starts normally
        }
    }

    private IEnumerator FadeOutAudio(AudioSource audioSource, float duration)
    {
        // Also stored in a field so StopFade can restore it if this fade is cut short.
        float startVolume = fadeStartVolume = audioSource.volume;
        while (audioSource.volume > 0)
        {
            // Volume drops by startVolume every duration seconds. E.g. from 1 over 1 s at 60 fps
            // it falls about 0.0167 per frame, ending after about 60 frames.
            audioSource.volume -= startVolume * Time.deltaTime / duration;
            yield return null;
        }
        audioSource.Stop();
        audioSource.volume = startVolume; // Återställ volymen för framtida ljud
    }

    private IEnumerator PlaySoundWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        StopFade();
        audioSource.Play();
        // The sound plays at full volume for 0.5 s before the fade begins.
        yield return new WaitForSeconds(0.5f);
        StopFade();
        fadeRoutine = StartCoroutine(FadeOutAudio(audioSource, 1f)); // Fadear ut ljudet under 1 sekund
    }

    // A fade still running from an earlier click is stopped and its start volume restored, so
    // a new sound is neither cut off by it nor faded from a lower level.
    private void StopFade()
    {
        if (fadeRoutine == null) return;
        StopCoroutine(fadeRoutine);
        audioSource.volume = fadeStartVolume;
    }
}
