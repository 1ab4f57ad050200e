/*
 * Drives a short post-processing glitch. Start caches the chromatic aberration, lens distortion
 * and color grading settings from the volume profile. TriggerGlitch runs a coroutine that
 * oscillates them for glitchDuration seconds, then sets them to zero.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

public class GlitchEffect : MonoBehaviour
{
    public PostProcessVolume glitchVolume;
    public float glitchDuration = 0.5f;

    private ChromaticAberration chroma;
    private LensDistortion lens;
    private ColorGrading colorGrading;

    void Start()
    {
        // Each setting must exist in the profile, since Start and DoGlitch use them without a
        // check.
        glitchVolume.profile.TryGetSettings(out chroma);
        glitchVolume.profile.TryGetSettings(out lens);
        glitchVolume.profile.TryGetSettings(out colorGrading);

        // Set default values ONCE (optional: for fallback)
        chroma.intensity.value = 0f;
        lens.intensity.value = 0f;
    }

    public void TriggerGlitch()
    {
        StartCoroutine(DoGlitch());
        Debug.Log("glitchStart");
    }

    IEnumerator DoGlitch()
    {
        float timer = 0f;

        while (timer < glitchDuration)
        {
            timer += Time.deltaTime;
            // The phase comes from Time.time rather than timer, so each glitch starts at a
            // different point. With factor 2, a full up-and-down cycle takes one second.
            float t = Mathf.PingPong(Time.time * 2f, 1f);

            // set values using .value:
            chroma.intensity.value = Mathf.Lerp(0f, 1f, t);
            lens.intensity.value = Mathf.Lerp(-20f, 20f, t);
            colorGrading.tint.value = Mathf.Lerp(-20f, 20f, t);

            yield return null;
        }

        // Reset to default after glitch
        chroma.intensity.value = 0f;
        lens.intensity.value = 0f;
        colorGrading.tint.value = 0f;
    }
}
