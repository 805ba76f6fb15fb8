/*
 * Fires the selected trigger on the assigned animator when a collider tagged Player enters, doing
 * nothing while no trigger name is selected or no animator is set.
 */
using UnityEngine;

[SelectionBase]
[DisallowMultipleComponent]
public class AnimationTrigger : MonoBehaviourWrapper
{
    public Animator animator;
    [HideInInspector]
    public string selectedTrigger = string.Empty;

    private void OnTriggerEnter2D(Collider2D c)
    {
        var tag = c.gameObject.tag;
        if (tag == "Player")
        {
            if (selectedTrigger != string.Empty)
            {
                
                animator?.SetTrigger(selectedTrigger);
            }
        }
    }
}
