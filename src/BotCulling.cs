using UnityEngine;
using Gardelix;

/// <summary>
/// Deactivates each bot that is at least cullingDistance from the camera and reactivates it when it
/// comes back in range.
/// </summary>
public class BotCulling : MonoBehaviour
{
    public float cullingDistance = 100f;
    public Transform humanBotHolder;
    public Transform[] humanBots;
    private int botsCount;
    public Transform camTransform;

    // Start is called before the first frame update
    void Start()
    {
        // Only children present at Start are culled.
        botsCount = humanBotHolder.childCount;
        humanBots = new Transform[botsCount];
        camTransform = Camera.main.transform;
        for (int i = 0; i < botsCount; i++)
        {
            humanBots[i] = humanBotHolder.GetChild(i);
        }
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 camPos = camTransform.position;
        for (int i = 0; i < botsCount; i++)
        {
            // A dead bot destroys itself, and its slot is skipped from then on.
            if (!humanBots[i]) continue;
            humanBots[i].gameObject.SetActive(humanBots[i].position.FastDistance(camPos) < cullingDistance);
        }
    }
}
