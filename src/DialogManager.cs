/*
 * Shows the dialog panel 1.5 seconds after StartCutscene, then moves one line ahead on each
 * OnClickNext call. Past the end, the last line stays shown.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DialogManager : MonoBehaviour
{
    public GameObject dialogUI;
    public TMP_Text dialogText;
    public string[] dialogLines;

    private int currentLine = 0;

    public void StartCutscene()
    {
        Invoke(nameof(ShowDialog), 1.5f);
    }

    void ShowDialog()
    {
        dialogUI.SetActive(true);
        // dialogLines needs at least one entry here.
        dialogText.text = dialogLines[currentLine];
    }

    public void OnClickNext()
    {
        currentLine++;
        if (currentLine < dialogLines.Length)
        {
            dialogText.text = dialogLines[currentLine];
        }
    }
}
