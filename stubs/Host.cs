// Stand-in for what Unity's player and editor do around the scripts: the host steps frames at a
// fixed frame time, loads the scenes it registered, marks prefab assets, sets the platform, screen
// and data paths, feeds Input and the touch rig, lays out the navmesh and seeds Random.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ControlFreak2;
using UnityEngine;
using UnityEngine.AI;

public static class Host
{
    /// <summary>The game time of one frame, fixed so that runs repeat exactly.</summary>
    public static float frameTime = 0.02f;

    static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

    /// <summary>The name of the scene loaded last.</summary>
    public static string activeScene { get; private set; }

    public static RuntimePlatform platform { get => Application.currentPlatform; set => Application.currentPlatform = value; }
    public static bool isPlaying { get => Application.playing; set => Application.playing = value; }
    public static string dataPath { get => Application.data; set => Application.data = value; }
    public static string persistentDataPath { get => Application.persistentData; set => Application.persistentData = value; }

    public static void SetScreenSize(int width, int height)
    {
        Screen.screenWidth = width;
        Screen.screenHeight = height;
    }

    static Host() => Reset();

    /// <summary>Empties the world and puts time, input, settings and Random back to their start.</summary>
    public static void Reset()
    {
        foreach (GameObject go in World.sceneObjects.ToArray())
            if (go.transform.parent == null) World.DestroyNow(go);
        World.sceneObjects.Clear();
        World.behaviours.Clear();
        World.coroutines.Clear();
        World.pendingDestroys.Clear();
        World.deferred.Clear();
        World.deferMessages = 0;
        World.requestedScene = null;
        activeScene = null;
        Time.now = Time.fixedNow = Time.realNow = 0d;
        Time.frames = 0;
        Time.frameDelta = 0f;
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
        frameTime = 0.02f;
        Seed(0);
        Input.axes.Clear();
        Input.EndFrame();
        CF2Input.Clear();
        Cursor.lockState = CursorLockMode.None;
        platform = RuntimePlatform.LinuxPlayer;
        isPlaying = true;
        SetScreenSize(1280, 720);
        string root = Path.Combine(Path.GetTempPath(), "stand-in-player");
        dataPath = Path.Combine(root, "Assets");
        persistentDataPath = Path.Combine(root, "persistent");
        Physics.Clear();
        NavMesh.Clear();
        Canvas.Clear();
        LeanTween.Clear();
        RenderTexture.active = null;
        AdManager.instance = new AdManager();
    }

    public static void Seed(int seed) => UnityEngine.Random.generator = new System.Random(seed);

    // ---- scenes and prefabs ----

    public static void RegisterScene(string name, Action build) => scenes[name] = build;

    /// <summary>
    /// Unloads the scene's objects and runs the named builder. As when Unity loads a scene, Awake and
    /// OnEnable run only once every object of it has been built and wired.
    /// </summary>
    public static void LoadScene(string name)
    {
        if (!scenes.TryGetValue(name, out Action build))
        {
            Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
            return;
        }
        foreach (GameObject go in World.sceneObjects.ToArray())
            if (!go.destroyed && go.transform.parent == null) World.DestroyNow(go);
        World.pendingDestroys.RemoveAll(p => !p.obj);
        activeScene = name;
        Build(build);
    }

    /// <summary>Runs build, then Awake and OnEnable for every object it made, as a scene load does.</summary>
    public static void Build(Action build)
    {
        World.deferMessages++;
        try
        {
            build();
        }
        finally
        {
            World.deferMessages--;
        }
        if (World.deferMessages == 0) World.ActivateDeferred();
    }

    /// <summary>Makes go and its hierarchy a prefab asset: no messages, not found, only copied.</summary>
    public static void MarkPrefab(GameObject go)
    {
        foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
        {
            t.gameObject.isAsset = true;
            World.sceneObjects.Remove(t.gameObject);
        }
    }

    /// <summary>A new, empty prefab asset.</summary>
    public static GameObject Prefab(string name)
    {
        var go = new GameObject(name);
        MarkPrefab(go);
        return go;
    }

    /// <summary>What a player sees: every T on an active scene object.</summary>
    public static T[] FindAll<T>() where T : Component =>
        World.sceneObjects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToArray();

    // ---- frames ----

    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++) StepFrame();
    }

    /// <summary>Steps frames until at least the given game time has passed.</summary>
    public static void Run(float seconds)
    {
        double end = Time.now + seconds - 1e-6;
        while (Time.now < end) StepFrame();
    }

    static void StepFrame()
    {
        World.inFrame = true;
        Time.frames++;
        Time.frameDelta = frameTime * Time.timeScale;
        Time.now += Time.frameDelta;
        Time.realNow += frameTime;

        World.phase = FramePhase.Fixed;
        while (Time.fixedNow + Time.fixedDeltaTime <= Time.now + 1e-6)
        {
            Time.fixedNow += Time.fixedDeltaTime;
            Time.inFixedStep = true;
            World.RunStarts();
            World.RunMessage("FixedUpdate");
            Physics.Step(Time.fixedDeltaTime);
            Time.inFixedStep = false;
        }

        World.phase = FramePhase.Start;
        World.RunStarts();
        World.phase = FramePhase.Update;
        World.RunMessage("Update");
        AdManager.instance.CloseRewarded();
        LeanTween.Tick();
        World.RunCoroutines(false);
        NavMeshAgent.StepAll(Time.deltaTime);
        World.phase = FramePhase.Late;
        World.RunMessage("LateUpdate");
        Canvas.RenderAll();
        World.phase = FramePhase.EndOfFrame;
        World.RunCoroutines(true);
        World.RunDestroys();
        Input.EndFrame();
        CF2Input.EndFrame();
        World.inFrame = false;

        if (World.requestedScene != null)
        {
            string scene = World.requestedScene;
            World.requestedScene = null;
            LoadScene(scene);
        }
    }

    // ---- input ----

    public static void SetAxis(string axisName, float value) => Input.axes[axisName] = value;
    /// <summary>The button reads as pressed down during the next frame.</summary>
    public static void PressButton(string buttonName) => Input.buttonsDown.Add(buttonName);
    /// <summary>The button reads as released during the next frame.</summary>
    public static void ReleaseButton(string buttonName) => Input.buttonsUp.Add(buttonName);
    public static void PressKey(KeyCode key) => Input.keysDown.Add(key);

    public static void SetTouchAxis(string axisName, float value) => CF2Input.axes[axisName] = value;
    public static void PressTouchButton(string buttonName) => CF2Input.buttonsDown.Add(buttonName);
    public static void ReleaseTouchButton(string buttonName) => CF2Input.buttonsUp.Add(buttonName);

    // ---- navigation ----

    /// <summary>Lays out the navmesh as flat rectangles, each with an area index.</summary>
    public static void SetNavMesh(params NavMeshRect[] rects) => NavMesh.rects = rects.ToList();
}

/// <summary>A flat navmesh rectangle (x and z of rect, at height y) with its area index.</summary>
public readonly struct NavMeshRect
{
    public readonly Rect rect;
    public readonly float y;
    public readonly int area;

    public NavMeshRect(Rect rect, float y = 0f, int area = 0)
    {
        this.rect = rect;
        this.y = y;
        this.area = area;
    }
}
