/*
 * Locks the mouse cursor once, when this component starts.
 */
using UnityEngine;

public class LockedCursor : MonoBehaviour
{
    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
    }
}
