/*
 * Arms and disarms a punching collider for DemonBot. EnableFist turns the collider on and its
 * Rigidbody to simulated at once, while DisableFist turns it off only after disableTime seconds
 * and restarts that wait if called again.
 */
using System.Collections;
using UnityEngine;

public class Fist : MonoBehaviour
{
    public Collider fistCollider;
    public float disableTime = 1;

    private Coroutine fistCo;

    private void Start()
    {
        fistCollider.enabled = false;
    }

    public void EnableFist()
    {
        // A disarm still pending from the last punch would turn the collider off during this one.
        if (fistCo != null)
        {
            StopCoroutine(fistCo);
        }
        // Requires a Rigidbody on the collider's object.
        fistCollider.GetComponent<Rigidbody>().isKinematic = false;
        fistCollider.enabled = true;
    }

    public void DisableFist()
    {
        if (fistCo != null)
        {
            StopCoroutine(fistCo);
        }
        fistCo = StartCoroutine(DisableIE());
    }

    private IEnumerator DisableIE()
    {
        yield return new WaitForSeconds(disableTime);
        fistCollider.enabled = false;
    }
}
