/*
 * Sets a tagged bot as scared of this transform when it enters this trigger, and clears that when
 * it leaves.
 */
using UnityEngine;

public class ScareTriggerer : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Bot"))
        {
            other.GetComponent<Bot>().SetScared(true, transform);
        }
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Bot"))
        {
            other.GetComponent<Bot>().SetScared(false, transform);
        }
    }
}
