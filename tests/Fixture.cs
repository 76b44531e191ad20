using UnityEngine;
using Xunit;

// The stand-in engine is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty world in human mode.</summary>
public abstract class GameTest
{
    protected GameTest()
    {
        Host.Reset();
        GameSettings.isDemon = false;
    }

    protected static Camera MainCamera(Vector3 position)
    {
        var go = new GameObject("Main Camera") { tag = "MainCamera" };
        go.transform.position = position;
        return go.AddComponent<Camera>();
    }
}
