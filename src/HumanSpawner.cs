/*
 * Fills an area with randomly chosen human prefabs, parented to this object, from editor buttons
 * or at run time. Spawn clears the last batch, then places each human at a NavMesh point within
 * areaRadius of the world origin, not of the spawner. A point is kept only when its unsnapped
 * position has no overlapMask collider within 1 unit.
 */
using UnityEngine;
using UnityEngine.AI;
using MyBox;

public class HumanSpawner : MonoBehaviour
{
    public GameObject[] humanPrefabs;

    public GameObject[] spawnedHumans;
    public float areaRadius = 100;
    public int spawnAmount = 100;
    public LayerMask overlapMask;

    [ButtonMethod]
    public void Clear()
    {
        if (spawnedHumans == null)
            return;

        for (int i = 0; i < spawnedHumans.Length; i++)
        {
            // Destroy is for play mode; in the editor, DestroyImmediate is needed for the objects
            // to go at once.
            if (Application.isPlaying)
                Destroy(spawnedHumans[i]);
            else
                DestroyImmediate(spawnedHumans[i]);
        }
        spawnedHumans = null;
    }

    [ButtonMethod]
    public void Spawn()
    {
        Clear();
        spawnedHumans = new GameObject[spawnAmount];
        for (int i = 0; i < spawnAmount; i++)
        {
            Vector3 pos = RandomNavmeshLocation(areaRadius, 2f);

            Debug.DrawLine(pos, pos + Vector3.up * 10, Color.cyan, 10f);
            spawnedHumans[i] = Instantiate(humanPrefabs[Random.Range(0, humanPrefabs.Length)], pos, Quaternion.Euler(new Vector3(0, Random.value * 360f, 0)), transform);
        }
    }

    public Vector3 RandomNavmeshLocation(float areaRadius, float radius)
    {
        Vector3 randomPos = Random.insideUnitSphere * areaRadius;
        randomPos.y = 0;
        // Rerolls until the point at height 0 has no non-trigger overlapMask collider within 1
        // unit; the check uses the point before NavMesh snapping.
        while (IsSpaceOccupied(randomPos, 1))
        {
            randomPos = Random.insideUnitSphere * areaRadius;
            randomPos.y = 0;
        }
        Vector3 finalPos = Vector3.zero;
        NavMeshHit hit;
        if (NavMesh.SamplePosition(randomPos, out hit, radius, NavMesh.AllAreas))
        {
            finalPos = hit.position;
        }
        else
        {
            // No NavMesh within radius: start over with a new point.
            finalPos = RandomNavmeshLocation(areaRadius, radius);
        }
        return finalPos;
    }

    private bool IsSpaceOccupied(Vector3 pos, float radius)
    {
        return Physics.CheckSphere(pos, radius, overlapMask, QueryTriggerInteraction.Ignore);
    }
}
