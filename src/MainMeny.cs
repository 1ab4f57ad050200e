using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;

public class MainMeny : MonoBehaviour
{
    [Header("Fade Settings")]
    public CanvasGroup fadeCanvasGroup; // used to fade the UI Panel (can be the whole screen)
    public Image fade;                  // used to fade a specific UI Image element
    public float fadeDuration = 1f;     // duration in seconds for the fade transition

    public void GoToScene(string sceneName)
    {
        // Called from UI buttons; sceneName must be in the build's scene list.
        StartCoroutine(FadeOutAndLoadScene(sceneName));
    }

    public void QuitApp()
    {
        Application.Quit();
        // Application.Quit is ignored in the Editor, so the log is the only visible effect there.
        Debug.Log("Application has quit."); // This will show in the Unity Editor console
    }

    private IEnumerator FadeOutAndLoadScene(string sceneName)
    {
        // Fade out UI and element
        yield return StartCoroutine(Fade(1f, 0f));

        // Load the scene asynchronously
        AsyncOperation asyncOp = SceneManager.LoadSceneAsync(sceneName);
        // The wait ends with the scene switch, which destroys this menu object.
        while (!asyncOp.isDone)
        {
            yield return null;
        }
    }

    private IEnumerator Fade(float startAlpha, float targetAlpha)
    {
        float elapsedTime = 0f;

        // Initial fade color (used for the `fade` Image element)
        if (fade != null)
        {
            // Reset to transparent so the image always fades from 0 to 1, whatever the start and
            // target values.
            fade.color = new Color(fade.color.r, fade.color.g, fade.color.b, 0f);
        }

        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            // With fadeDuration 1 s, t reaches 1 after about one second of frames.
            float t = elapsedTime / fadeDuration;

            // Fade canvasGroup (usually entire canvas)
            fadeCanvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, t);

            // Fade fade Image (if assigned)
            if (fade != null)
            {
                Color c = fade.color;
                float alpha = Mathf.Lerp(0f, 1f, t); // Fade in to full black
                fade.color = new Color(c.r, c.g, c.b, alpha);
            }

            yield return null;
        }

        // Ensure final values are set
        fadeCanvasGroup.alpha = targetAlpha;

        if (fade != null)
        {
            Color c = fade.color;
            fade.color = new Color(c.r, c.g, c.b, 1f); // Set to full black at end
        }
    }
}
