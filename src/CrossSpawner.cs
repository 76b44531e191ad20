/*
 * In non-demon games, places crossCount crosses at random free NavMesh points within areaRadius of
 * the world origin. Each cross gets a random yaw and is parented under a new Crosses object.
 * Points are rerolled while blocked and retried until they snap onto the mesh.
 */
using UnityEngine;
using UnityEngine.AI;
using Gardelix;

public class CrossSpawner : MonoBehaviour
{
    public GameObject crossPrefab;
    public LayerMask overlapMask;
    public int crossCount = 30;
    public float areaRadius = 160f;
    // Start is called before the first frame update
    void Start()
    {
        if (!GameSettings.isDemon)
        {
            Spawn();
        }
    }

    public void Spawn()
    {
        GameObject holder = new GameObject("Crosses");
        for (int i = 0; i < crossCount; i++)
        {
            Vector3 pos = RandomNavmeshLocation(areaRadius, 2f);
            Debug.DrawLine(pos, pos + Vector3.up * 10, Color.yellow, 10f);
            // Random.value × 360 gives a yaw between 0 and 360 degrees.
            Instantiate(crossPrefab, pos, Quaternion.Euler(new Vector3(0, Random.value * 360f, 0)), holder.transform);
        }
    }

    public Vector3 RandomNavmeshLocation(float areaRadius, float radius)
    {
        Vector3 randomDirection = Random.insideUnitSphere * areaRadius;
        randomDirection.y = 0;
        // Crosses need only 1 unit of clearance, against 3 for cars.
        while (IsSpaceOccupied(randomDirection, 1f))
        {
            randomDirection = Random.insideUnitSphere * areaRadius;
            randomDirection.y = 0;
        }
        Vector3 finalPosition = Vector3.zero;
        NavMeshHit hit;
        // Any NavMesh area is accepted here; if none lies within radius, the search repeats by
        // recursion.
        if (NavMesh.SamplePosition(randomDirection, out hit, radius, NavMesh.AllAreas))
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
