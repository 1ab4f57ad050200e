/*
 * Shows the listed objects when the pointer enters this UI element, firing each one's HoverIn
 * trigger where it has an Animator, and on exit fires HoverOut or simply deactivates objects
 * without one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverSpriteController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject[] spritesToShow;

    public void OnPointerEnter(PointerEventData eventData)
    {
        foreach (GameObject sprite in spritesToShow)
        {
            sprite.SetActive(true);
            Animator anim = sprite.GetComponent<Animator>();
            if (anim != null)
            {
                anim.SetTrigger("HoverIn");
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        foreach (GameObject sprite in spritesToShow)
        {
            // Objects that have an Animator stay active here on exit; only their HoverOut trigger
            // is set.
            Animator anim = sprite.GetComponent<Animator>();
            if (anim != null)
            {
                anim.SetTrigger("HoverOut");
            }
            else
            {
                sprite.SetActive(false); // fallback om den inte har animator
            }
        }
    }
}
