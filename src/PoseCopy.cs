/*
 * Snapshots the world position and rotation of this object and all its descendants, inactive ones
 * included, and Paste writes them back by index. The arrays are static, so any instance pastes the
 * last Copy made by any instance, and Copy must come first.
 */
using UnityEngine;

public class PoseCopy : MonoBehaviour
{
    public static Transform[] objects;
    public static Vector3[] pose;
    public static Quaternion[] rot;

    public void Copy()
    {
        objects = GetComponentsInChildren<Transform>(true);
        pose = new Vector3[objects.Length];
        rot = new Quaternion[objects.Length];

        for (int j = 0; j < objects.Length; j++)
        {
            pose[j] = objects[j].position;
            rot[j] = objects[j].rotation;
        }
    }

    public void Paste()
    {
        for (int j = 0; j < objects.Length; j++)
        {
            objects[j].position = pose[j];
            objects[j].rotation = rot[j];
        }
    }
}
