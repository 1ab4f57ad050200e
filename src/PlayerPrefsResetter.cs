using UnityEngine;

public class PlayerPrefsResetter : MonoBehaviour
{
    [Header("Reset All PlayerPrefs")]
    public bool resetOnStart = false; // setting to true will reset all PlayerPrefs on scene start

    void Start()
    {
        if (resetOnStart)
        {
            // Deletes every stored key, not only this scene's, and Save writes the wipe at once.
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }
    }
}
