/*
 * Raises OnHit once for each listed tag the colliding object carries, passing that tag and the
 * collision; DemonBot subscribes to it through its fist.
 */
using UnityEngine;
using System;

public class FistHitReport : MonoBehaviour
{
    public string[] reportHitTags = new string[] { "Bot" };
    public Action<string, Collision> OnHit;

    private void OnCollisionEnter(Collision collision)
    {
        for (int i = 0; i < reportHitTags.Length; i++)
        {
            if (collision.transform.CompareTag(reportHitTags[i]))
            {
                OnHit?.Invoke(reportHitTags[i], collision);
            }
        }
    }
}
