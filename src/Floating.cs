using UnityEngine;

/// <summary>
/// Spins around Y and bobs vertically around the position captured in Start, in world or local
/// space.
/// </summary>
public class Floating : MonoBehaviour
{
    public float degreesPerSecond = 15.0f;
    public float amplitude = 0.5f;
    public float frequency = 1f;

    Vector3 posOffset;
    Vector3 tempPos;

    public bool local = false;

    // Use this for initialization
    void Start()
    {
        if (!local)
        {
            posOffset = transform.position;
        }
        else
        {
            posOffset = transform.localPosition;
        }
    }

    // Update is called once per frame
    void Update()
    {
        Float();
    }

    void Float()
    {
        if (!local)
        {
            // Spin object around Y-Axis
            transform.Rotate(new Vector3(0f, Time.deltaTime * degreesPerSecond, 0f), Space.World);

            // Float up/down with a Sin()
            tempPos = posOffset;
            // Time.fixedTime with PI gives a period of 2/frequency seconds, so frequency 1 means
            // one full bob every 2 seconds.
            tempPos.y += Mathf.Sin(Time.fixedTime * Mathf.PI * frequency) * amplitude;

            // Overwrites the whole position each frame, so any other movement of this object is
            // undone.
            transform.position = tempPos;
        }
        else
        {
            // Spin object around Y-Axis
            transform.Rotate(new Vector3(0f, Time.deltaTime * degreesPerSecond, 0f), Space.Self);

            // Float up/down with a Sin()
            tempPos = posOffset;
            tempPos.y += Mathf.Sin(Time.fixedTime * Mathf.PI * frequency) * amplitude;

            transform.localPosition = tempPos;
        }

    }
}
