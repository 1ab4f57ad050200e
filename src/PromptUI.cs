/*
 * Shows on-screen prompts while the player overlaps Pushable or Interactable triggers. The trigger
 * callbacks only set the inZone flags and show or hide the text at once; Update compares them with
 * the wasInZone flags so each image gets one fade-in on entering and one fade-out on leaving.
 * Fades drive a CanvasGroup that must sit on the same object as the image.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PromptUI : MonoBehaviour
{
    [Header("UI Settings")]
    public Image image; // to display pushable
    public Image image2; // to display interactable
    public TextMeshProUGUI text;

    private bool inZoneInteract;
    private bool inZonePushable;

    private bool wasInZonePushable;
    private bool wasInZoneInteractable;

    // The running fade of each image, stopped when the next one starts so two never overlap.
    private Coroutine pushableFade;
    private Coroutine interactableFade;

    private void Start()
    {
        if (text != null)
        {
            text.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (inZonePushable && !wasInZonePushable)
        {
            if (pushableFade != null) StopCoroutine(pushableFade);
            pushableFade = StartCoroutine(FadeInUI(image));
            wasInZonePushable = true;
        }
        else if (!inZonePushable && wasInZonePushable)
        {
            if (pushableFade != null) StopCoroutine(pushableFade);
            pushableFade = StartCoroutine(FadeOutUI(image));
            wasInZonePushable = false;
        }

        // With no image2, wasInZoneInteractable never changes and no interactable fade runs.
        if (inZoneInteract && !wasInZoneInteractable && image2 != null)
        {
            if (interactableFade != null) StopCoroutine(interactableFade);
            interactableFade = StartCoroutine(FadeInUI(image2));
            wasInZoneInteractable = true;
        }
        else if (!inZoneInteract && wasInZoneInteractable && image2 != null)
        {
            if (interactableFade != null) StopCoroutine(interactableFade);
            interactableFade = StartCoroutine(FadeOutUI(image2));
            wasInZoneInteractable = false;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Pushable"))
        {
            if (image != null)
            {
                // The Pushable flag is only raised when image is assigned, so without it no
                // pushable fade ever starts.
                inZonePushable = true; // visa UI så fort spelaren är i zonen
            }
        }

        if (other.CompareTag("Interactable"))
        {
            inZoneInteract = true;
            if (text != null)
            {
                text.gameObject.SetActive(true);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Pushable"))
        {
            if (image != null)
            {
                inZonePushable = false;
            }
        }

        if (other.CompareTag("Interactable"))
        {
            inZoneInteract = false;
            if (text != null)
            {
                text.gameObject.SetActive(false);
            }
        }
    }

    public IEnumerator FadeInUI(Image ui)
    {
        // Always starts from alpha 0, not the current alpha, so a fade-in that interrupts a
        // fade-out jumps to transparent first.
        float time = 0f;
        while (time < 0.5f)
        {
            ui.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(0, 1, time / 0.5f);
            yield return null;
            // Time is added after the yield, so the first frame shows alpha exactly 0; at 0.25 s
            // the alpha is 0.5.
            time += Time.deltaTime;
        }
        ui.GetComponent<CanvasGroup>().alpha = 1f;
    }

    public IEnumerator FadeOutUI(Image ui)
    {
        // Takes 1.5 s, three times the fade-in, and likewise starts from alpha 1 whatever the
        // current value.
        float time = 0f;
        while (time < 1.5f)
        {
            ui.GetComponent<CanvasGroup>().alpha = Mathf.Lerp(1, 0, time / 1.5f);
            yield return null;
            time += Time.deltaTime;
        }
        ui.GetComponent<CanvasGroup>().alpha = 0f;
    }
}
