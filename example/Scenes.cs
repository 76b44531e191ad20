/*
 * Registers the Menu and CityDay builders with Host. Host.LoadScene runs the chosen builder inside
 * Host.Build, so Awake and OnEnable fire only after the builder has finished its wiring. Menu
 * makes a canvas that holds the Menu script. CityDay builds its prefabs first, then the ground,
 * navmesh, road triggers, camera, HUD, people, GameManager and spawners, in an order its own
 * comments explain, and it calls Spawn on the people and car spawners while the build is still
 * running.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

/// <summary>
/// The Menu and CityDay scenes, built in code as the editor would have saved them, with every
/// inspector field that the scripts read wired.
/// </summary>
public static class Scenes
{
    /// <summary>The road-direction colliders lie on Unity's built-in Ignore Raycast layer.</summary>
    public const int RoadDirectionLayer = 2;
    /// <summary>
    /// The navmesh road strips and the road-direction triggers both use these sizes, so the two
    /// stay aligned.
    /// </summary>
    public const float RoadLength = 200f, RoadWidth = 8f;

    public static void Register()
    {
        // These names are the ones passed to Host.LoadScene; registering a name again replaces its
        // builder.
        Host.RegisterScene("Menu", Menu);
        Host.RegisterScene("CityDay", CityDay);
    }

    static void Menu()
    {
        GameObject canvas = Ui(null, "Canvas");
        canvas.AddComponent<Canvas>();
        var menu = Ui(canvas, "Menu").AddComponent<Menu>();
        menu.adCountText = Ui(menu.gameObject, "AdCount").AddComponent<Text>();
        // The ad count text starts as "3X".
        menu.adCountText.text = "3X";
    }

    static void CityDay()
    {
        // The prefabs are built once per load and shared by the spawners and the GameManager.
        GameObject human = Prefabs.Human(), demon = Prefabs.Demon(), demonBot = Prefabs.DemonBot();

        var ground = new GameObject("Ground");
        // Centred 0.5 below the origin and 1 thick, the ground's top face lies at y 0.
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);
        // The base rectangle has area 0 and each road strip has area 3; for example, the first
        // strip spans x -100 to 100 and z -4 to 4. Road points also lie on the base rectangle, so
        // only a mask without area 0, such as 1 << 3 = 8, samples the road.
        Host.SetNavMesh(
            new NavMeshRect(new Rect(-180, -180, 360, 360)),
            new NavMeshRect(new Rect(-RoadLength / 2, -RoadWidth / 2, RoadLength, RoadWidth), 0, 3),
            new NavMeshRect(new Rect(-RoadWidth / 2, -RoadLength / 2, RoadWidth, RoadLength), 0, 3));
        var roads = new GameObject("Roads");
        foreach (float yaw in new[] { 0f, 90f })
        {
            var road = new GameObject("RoadDirection") { layer = RoadDirectionLayer };
            road.transform.SetParent(roads.transform, false);
            // Yaw 0 lays the box along z and yaw 90 along x, which matches the two road strips.
            road.transform.eulerAngles = new Vector3(0, yaw, 0);
            var box = road.AddComponent<BoxCollider>();
            box.isTrigger = true;
            // The box is 0.5 tall with its centre at -0.5, so it spans y -0.75 to -0.25, under the
            // ground's surface.
            box.center = new Vector3(0, -0.5f, 0);
            box.size = new Vector3(RoadWidth, 0.5f, RoadLength);
        }

        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 5, -10);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraFollow>();

        // The HUD comes before the GameManager, whose Awake spawns the player that it listens for.
        GameObject canvas = Ui(null, "Canvas");
        canvas.AddComponent<Canvas>();
        var ui = canvas.AddComponent<UIManager>();
        ui.HumanUIElements = Ui(canvas, "HumanUIElements");
        ui.SalvationSlider = Ui(ui.HumanUIElements, "SalvationSlider").AddComponent<Slider>();
        ui.HealthSlider = Ui(ui.HumanUIElements, "HealthSlider").AddComponent<Slider>();
        ui.DemonUIElements = Ui(canvas, "DemonUIElements");
        ui.DemonPowerSlider = Ui(ui.DemonUIElements, "DemonPowerSlider").AddComponent<Slider>();
        ui.DemonQuota = Ui(ui.DemonUIElements, "DemonQuota").AddComponent<TextMeshProUGUI>();
        ui.DemonQuota.text = "0/100";
        ui.GameWinMenu = Ui(canvas, "GameWinMenu");
        ui.GameLoseMenu = Ui(canvas, "GameLoseMenu");
        // Both end screens start hidden; Program's loop stops as soon as either of them becomes
        // active.
        ui.GameWinMenu.SetActive(false);
        ui.GameLoseMenu.SetActive(false);
        ui.FistButton = Ui(canvas, "FistButton");
        ui.AllCF2Input = Ui(canvas, "AllCF2Input");

        // The people come before the GameManager too: each carries a PlayerController that announces
        // itself in Awake, and the player spawned by the GameManager must be the last to do so.
        var bots = new GameObject("HumanBots");
        var spawner = bots.AddComponent<HumanSpawner>();
        spawner.humanPrefabs = new[] { human };
        spawner.overlapMask = Prefabs.PeopleMask;
        var selector = bots.AddComponent<TargetSelector>();
        selector.humanBotHolder = bots.transform;
        selector.markPrefab = Prefabs.Mark();
        bots.AddComponent<BotCulling>().humanBotHolder = bots.transform;
        spawner.Spawn();

        var manager = new GameObject("GameManager").AddComponent<GameManager>();
        manager.spawnPoints = new Transform[4];
        for (int i = 0; i < 4; i++)
        {
            manager.spawnPoints[i] = new GameObject("SpawnPoint").transform;
            // The four points lie 30 units from the origin at 45, 135, 225 and 315 degrees; for
            // example, i = 0 gives about (21.2, 0, 21.2), on a diagonal between the roads.
            manager.spawnPoints[i].position = Quaternion.Euler(0, 90 * i + 45, 0) * new Vector3(0, 0, 30);
        }
        manager.demonPrefab = demon;
        manager.demonBotPrefab = demonBot;
        manager.playerPrefabs = new[] { human };

        var crosses = new GameObject("CrossSpawner").AddComponent<CrossSpawner>();
        crosses.crossPrefab = Prefabs.Cross();
        crosses.overlapMask = Prefabs.PeopleMask;

        var cars = new GameObject("CarSpawner").AddComponent<CarSpawner>();
        cars.carPrefabs = new[] { Prefabs.Car() };
        // Layer 2 gives a mask of 4, which matches the two road triggers.
        cars.roadDirectionMask = 1 << RoadDirectionLayer;
        cars.overlapMask = Prefabs.PeopleMask;
        // Twenty cars are spawned while the scene builds.
        cars.spawnAmount = 20;
        cars.Spawn();

        var profile = new VolumeProfile();
        profile.components.Add(new ColorAdjustments());
        new GameObject("Global Volume").AddComponent<Volume>().profile = profile;
    }

    static GameObject Ui(GameObject parent, string name)
    {
        // Every UI object goes on the UI layer and gets a RectTransform; a null parent leaves it
        // at the root of the scene.
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("UI") };
        go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }
}
