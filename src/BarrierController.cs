/*
 * OpenBarrier hides the assigned barrier object; with none assigned it does nothing.
 */
using UnityEngine;

public class BarrierController : MonoBehaviour
{
    public GameObject barrier; 

    public void OpenBarrier()
    {
        if (barrier != null)
        {
            barrier.SetActive(false); 
        }
    }
}
