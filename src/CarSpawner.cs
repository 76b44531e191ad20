/*
 * Places spawnAmount random car prefabs, one per frame, at free points on the Car NavMesh area
 * within areaRadius of the world origin. Each car is turned to the average forward of the
 * road-direction colliders below it. Spawn clears any earlier batch first, and Clear uses Destroy
 * in play mode and DestroyImmediate in the editor.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using Gardelix;

public class CarSpawner : MonoBehaviour
{
    public GameObject[] carPrefabs;
    public GameObject[] spawnedCars;
    public LayerMask detectMask;
    public LayerMask roadDirectionMask;
    public LayerMask overlapMask;
    public float areaRadius = 100f;

    public int spawnAmount = 100;
    public void Clear()
    {
        // Null means nothing is spawned, and clearing resets the array so a second Clear does
        // nothing.
        if (spawnedCars == null) return;
        for (int i = 0; i < spawnedCars.Length; i++)
        {
            if (Application.isPlaying)
            {
                Destroy(spawnedCars[i]);
            }
            else
            {
                DestroyImmediate(spawnedCars[i]);
            }
        }
        spawnedCars = null;
    }

    public void Spawn()
    {
        Clear();
        spawnedCars = new GameObject[spawnAmount];
        StartCoroutine(SpawnIe());
    }

    IEnumerator SpawnIe()
    {
        for (int i = 0; i < spawnAmount; i++)
        {
            Vector3 pos = RandomNavmeshLocation(areaRadius, 2f);
            Debug.DrawLine(pos, pos + Vector3.up * 10, Color.cyan, 10f);
            // A 0.5-radius sphere swept 1 unit down from the spawn point collects the
            // road-direction colliders beneath it.
            RaycastHit[] hits = Physics.SphereCastAll(pos, .5f, Vector3.down, 1f, roadDirectionMask);
            Debug.Log(hits.Length);
            Vector3 forward = Vector3.zero;
            for (int j = 0; j < hits.Length; j++)
            {
                forward += hits[j].transform.forward;
            }
            // Forward is the mean of the hits' forward vectors and is not normalised. With no hit it
            // stays zero, and the car keeps its spawn rotation.
            if (hits.Length > 0)
                forward /= hits.Length;
            Debug.Log(forward);
            spawnedCars[i] = Instantiate(carPrefabs[Random.Range(0, carPrefabs.Length)], pos, Quaternion.identity, transform);
            spawnedCars[i].transform.forward = forward;
            yield return null;
        }
    }

    public Vector3 RandomNavmeshLocation(float areaRadius, float radius)
    {
        Vector3 randomDirection = Random.insideUnitSphere * areaRadius;
        randomDirection.y = 0;
        // Rerolls while any overlapMask collider, ignoring triggers, lies within 3 units of the
        // raw height-0 point, which is tested before it is snapped.
        while (IsSpaceOccupied(randomDirection, 3f))
        {
            randomDirection = Random.insideUnitSphere * areaRadius;
            randomDirection.y = 0;
        }
        Vector3 finalPosition = Vector3.zero;
        NavMeshHit hit;
        // Only the Car area is accepted; if no such point lies within radius, the whole search
        // starts over by recursion.
        if (NavMesh.SamplePosition(randomDirection, out hit, radius, 1 << NavMesh.GetAreaFromName("Car")))
        {
            finalPosition = hit.position;
        }
        else
        {
            finalPosition = RandomNavmeshLocation(areaRadius, radius);
        }
        return finalPosition;
    }

    private bool IsSpaceOccupied(Vector3 pos, float radius)
    {
        return Physics.CheckSphere(pos, radius, overlapMask, QueryTriggerInteraction.Ignore);
    }
}
