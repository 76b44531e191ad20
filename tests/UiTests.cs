/*
 * Tests UI layout components, the follow camera, a demon bot's teleport regrowth and
 * TransparentPhoto captures, each by building objects and advancing frames through Host. Small
 * builders set up the shared fixtures: a sized RectTransform tree, a playable scene with ground,
 * camera and GameManager, mesh boxes, and a TransparentPhoto whose data and persistent paths point
 * into a fresh temp folder. Picture reads a written PNG back and checks its size and two alpha
 * values. Game sets the static GameSettings.isDemon before building, so that flag carries over
 * from one test to the next.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using Xunit;
using static System.Buffers.Binary.BinaryPrimitives;
using static TransparentPhoto;

public class UiTests : GameTest
{
    /// <summary>
    /// Vector2 arguments convert to Vector3 with z = 0, so this also compares 2D sizes and points.
    /// </summary>
    static void Near(Vector3 e, Vector3 a) => Assert.True((e - a).magnitude <= 0.01f, $"expected {e}, got {a}");

    static RectTransform Ui(string name, float w, float h, Transform parent = null)
    {
        var rt = new GameObject(name).AddComponent<RectTransform>();
        rt.sizeDelta = new Vector2(w, h);
        // worldPositionStays is false, so the child keeps its local size rather than being
        // adjusted to the parent.
        if (parent) rt.SetParent(parent, false);
        return rt;
    }

    static CustomVerticalLayout Vertical(float w, float h)
    {
        // Padding is 10 left and right and 5 top and bottom, with spacing 4; the expected
        // preferred height 64 = 5 + 20 + 4 + 30 + 5.
        var group = Ui("Group", w, h).gameObject.AddComponent<CustomVerticalLayout>();
        (group.padding, group.spacing) = (new RectOffset(10, 10, 5, 5), 4);
        foreach (var (w2, h2) in new[] { (50, 20), (80, 30), (60, 99) }) Ui("Child", w2, h2, group.transform);
        // The third child is inactive, so its height of 99 is left out of the 64, although the
        // layout still widens it.
        group.transform.GetChild(2).gameObject.SetActive(false);
        return group;
    }

    [Fact]
    public void UIPercentageTakesShareOfRootBeforeEachRender()
    {
        RectTransform root = Ui("Canvas", 400, 200), rt = Ui("Image", 10, 30, root);
        var ui = rt.gameObject.AddComponent<UIPercentage>();
        (ui.width, ui.heightControl) = (80, false);
        Host.Step();
        Assert.Equal(new Vector2(320, 30), rt.sizeDelta);
        (root.sizeDelta, ui.heightControl) = (new Vector2(500, 100), true);
        Host.Step();
        // After the step, width is 80% of 500 and height is half of 100, since the height share
        // keeps its initial value.
        Assert.Equal(new Vector2(400, 50), rt.sizeDelta);
    }

    [Fact]
    public void GridCellsFitViewportWidth()
    {
        var fit = Ui("Grid", 0, 0).gameObject.AddComponent<GridFitToViewport>();
        fit.viewportRect = Ui("Viewport", 600, 400);
        var grid = fit.GetComponent<GridLayoutGroup>();
        (grid.padding, grid.constraintCount, grid.spacing) = (new RectOffset(10, 10, 0, 0), 3, new Vector2(12, 0));
        Host.Step();
        // (600 - 10 - 10 - 2 * 12) / 3 = 556 / 3 ≈ 185.33 per cell for the three columns.
        Near(new Vector2(185.33f, 185.33f), grid.cellSize);
        (fit.scaleYbyX, fit.AspectYToX) = (true, 0.5f);
        Host.Step();
        // With scaleYbyX on, height follows width: 185.33 * 0.5 ≈ 92.67.
        Near(new Vector2(185.33f, 92.67f), grid.cellSize);
        (fit.fixedSizeY, fit.SizeY) = (true, 50);
        Host.Step();
        // fixedSizeY takes priority over the aspect scaling, so the height is exactly 50.
        Near(new Vector2(185.33f, 50), grid.cellSize);
    }

    [Fact]
    public void ProperSizeFallsBackToLayoutPreferredSize()
    {
        // An axis that already has a size keeps it, and the 0 width stays 0 because no layout
        // group is present.
        Assert.Equal(new Vector2(0, 100), Ui("A", 0, 100).GetProperSize());
        var group = Vertical(0, 0);
        Host.Step();
        // With no size of its own, the group reports its preferred size: widest active child 80
        // plus 10 + 10 padding, and height 64.
        Assert.Equal(new Vector2(100, 64), group.rectTransform.GetProperSize());
        Assert.Equal(Vector2.zero, Ui("B", 0, 0).GetProperSize());
    }

    [Fact]
    public void VerticalLayoutWidensAndStacksChildren()
    {
        var group = Vertical(300, 100);
        Host.Step(2);
        var kids = group.GetComponentsInChildren<RectTransform>(true).Skip(1).ToArray();
        Assert.Equal(new[] { 280f, 280f, 280f }, kids.Select(k => k.sizeDelta.x));
        Assert.Equal(new[] { 20f, 30f, 99f }, kids.Select(k => k.sizeDelta.y));
        // Centres from the top edge at 50: 50 - 5 - 10 = 35, then 50 - 5 - 20 - 4 - 15 = 6.
        Assert.Equal(new[] { 35f, 6f }, kids.Take(2).Select(k => k.localPosition.y));
        // Children widened to 280 plus 20 padding give a preferred width equal to the 300 rect.
        Assert.Equal((300f, 64f), (group.preferredWidth, group.preferredHeight));
    }

    [Fact]
    public void ContentSizeFitterTakesPreferredSizeOnFlaggedAxes()
    {
        var group = Vertical(300, 100);
        var fitter = group.gameObject.AddComponent<CustomContentSizeFitter>();
        fitter.fitY = true;
        Host.Step();
        Assert.Equal(new Vector2(300, 64), group.rectTransform.sizeDelta);
        (fitter.fitX, fitter.fitY, group.rectTransform.sizeDelta) = (true, false, new Vector2(500, 7));
        Host.Step();
        // Only the flagged axis is fitted: width snaps back to the preferred 300, and the manually
        // set height of 7 stays.
        Assert.Equal(new Vector2(300, 7), group.rectTransform.sizeDelta);
    }

    [Fact]
    public void ToggleSwapsSpriteAndTextSkippingMissingOnes()
    {
        var swap = new GameObject("Toggle").AddComponent<ToggleSpriteSwapper>();
        (swap.image, swap.text) = (swap.gameObject.AddComponent<Image>(), swap.gameObject.AddComponent<Text>());
        (swap.onSprite, swap.offSpite, swap.onText, swap.offText) = (new Sprite(), new Sprite(), "On", "Off");
        var toggle = swap.GetComponent<Toggle>();
        // Setting isOn raises the toggle's change event at once, so the swap can be checked
        // without a frame step.
        toggle.isOn = true;
        Assert.Equal((swap.onSprite, "On"), (swap.image.sprite, swap.text.text));
        toggle.isOn = false;
        Assert.Equal((swap.offSpite, "Off"), (swap.image.sprite, swap.text.text));
        // The check here is that toggling back on without an image or text does not throw, so no
        // assertion follows.
        Object.DestroyImmediate(swap.image);
        (swap.text, toggle.isOn) = (null, true);
    }

    static PlayerController Game(bool demon = false, int enemies = 0)
    {
        GameSettings.isDemon = demon;
        GameManager manager = null;
        Host.Build(() =>
        {
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            (ground.center, ground.size) = (Vector3.down * 0.5f, new Vector3(100, 1, 100));
            MainCamera(new Vector3(0, 5, -10)).gameObject.AddComponent<CameraFollow>();
            manager = new GameObject("GameManager").AddComponent<GameManager>();
            manager.spawnPoints = new[] { new GameObject("Spawn").transform };
            (manager.playerPrefabs, manager.demonPrefab, manager.demonBotPrefab) = (new[] { Prefabs.Human() }, Prefabs.Demon(), Prefabs.DemonBot());
            (manager.enemyDemonCount, manager.companionCount) = (enemies, 0);
            new GameObject("Volume").AddComponent<Volume>().profile = new VolumeProfile { components = { new ColorAdjustments() } };
        });
        return manager.PlayerObject.GetComponent<PlayerController>();
    }

    /// <summary>
    /// Humans keep the camera 3 units back and up from the player, demons 4.
    /// </summary>
    [Theory, InlineData(false, 3f), InlineData(true, 4f)]
    public void CameraFollowsBehindAndAbovePlayer(bool demon, float offset)
    {
        PlayerController player = Game(demon);
        player.aimX = 18;
        Transform cam = Camera.main.transform, p = player.transform;
        Vector3 Behind() => p.position - p.forward * offset + p.up * offset;
        Host.Step();
        // After one frame the camera is still over a unit away from its target, so it moves
        // smoothly rather than snapping.
        Assert.True((Behind() - cam.position).magnitude > 1f);
        Host.Run(3);
        Near(Behind(), cam.position);
        foreach (var (mouse, pitch) in new[] { (1f, -60f), (-1f, 40f) })
        {
            Host.SetAxis("Mouse Y", mouse);
            Host.Run(2);
            // Holding Mouse Y for two seconds ends at -60 degrees of pitch for positive input and
            // 40 for negative, with yaw staying at 90.
            Near(Quaternion.Euler(pitch, 90, 0) * Vector3.forward, cam.forward);
        }
    }

    [Fact]
    public void CameraBacksAwayWhenPlayerIsDrainedThenPans()
    {
        PlayerController player = Game();
        Host.Run(1);
        Transform cam = Camera.main.transform;
        Vector3 start = cam.position, back = -cam.forward;
        player.OnGettingDrained(1000);
        // Being drained moves the camera back 0.3 at once and turns it to face the player.
        Near(start + back * 0.3f, cam.position);
        Near((player.transform.position - cam.position).normalized, cam.forward);
        Host.Run(0.5f);
        // The offset follows 0.3 + 1 - cos(π t / 2): at t = 0.5 that is 1.3 - cos(π/4) ≈ 0.59.
        Near(start + back * (1.3f - Mathf.Cos(Mathf.PI / 4)), cam.position);
        Host.Run(1.5f);
        // At t = 2 the cosine reaches -1, so the offset totals 0.3 + 2 = 2.3.
        Near(start + back * 2.3f, cam.position);
        Host.SetTouchAxis("Horizontal", 1);
        Host.SetTouchAxis("Vertical", 0.5f);
        // Touch axes pan at 5 units per second per unit of input: 1 on Horizontal gives 5 right,
        // and 0.5 on Vertical gives 2.5 forward.
        Vector3 pan = cam.position + cam.right * 5 + cam.forward * 2.5f;
        Host.Run(1);
        Near(pan, cam.position);
    }

    [Fact]
    public void DemonBotTeleportRegrowsAlongEaseOutBack()
    {
        Game(enemies: 1);
        Transform bot = Object.FindObjectOfType<DemonBot>().transform;
        // Stepping until the bot's scale drops to 0.5 or below finds the start of a teleport,
        // capped at 2000 frames.
        for (int i = 0; i < 2000 && bot.localScale.x > 0.5f; i++) Host.Step();
        Host.Step(9);
        // Scale is 0.1 + 0.9 * ease, and the ease overshoots past 1 partway through regrowth
        // before settling.
        Assert.Equal(0.1f + 0.9f * 1.0994f, bot.localScale.x, 3);
        Host.Step(6);
        Assert.Equal(Vector3.one, bot.localScale);
    }

    static GameObject Box(string name, Vector3 size, bool asset)
    {
        GameObject go = asset ? Host.Prefab(name) : new GameObject(name);
        go.AddComponent<MeshFilter>().sharedMesh = Prefabs.Cube(size);
        go.AddComponent<MeshRenderer>();
        return go;
    }

    static TransparentPhoto Photo()
    {
        // Separate data and persistent folders let tests tell which root a capture was written
        // under.
        string dir = Directory.CreateTempSubdirectory().FullName;
        (Host.dataPath, Host.persistentDataPath) = (dir + "/data", dir + "/persistent");
        return new GameObject("Photo").AddComponent<TransparentPhoto>();
    }

    // One IDAT, rows unfiltered
    static void Picture(string path, int w, int h, byte corner)
    {
        // Each row holds one filter byte followed by 4 RGBA bytes per pixel, hence the stride of 4
        // * w + 1.
        byte[] f = File.ReadAllBytes(path), px = new byte[(4 * w + 1) * h];
        // Width and height are read from IHDR, right after the 8-byte signature and the chunk's
        // length and type.
        Assert.Equal((w, h), (ReadInt32BigEndian(f[16..]), ReadInt32BigEndian(f[20..])));
        // IHDR ends at byte 33, so the next chunk's length sits there and its zlib data starts at
        // 41.
        new ZLibStream(new MemoryStream(f, 41, ReadInt32BigEndian(f[33..])), CompressionMode.Decompress).ReadExactly(px);
        // px[4] is the alpha of the first pixel; the second index is the alpha of the centre
        // pixel, e.g. 30 * 321 + 160 + 4 for 80x60.
        Assert.Equal((corner, (byte)255), (px[4], px[h / 2 * (4 * w + 1) + 4 * (w / 2) + 4]));
    }

    [Theory, InlineData(true), InlineData(false)]
    public void PreviewImagesFrameEachPrefabInTurn(bool ortho)
    {
        TransparentPhoto photo = Photo();
        Camera cam = MainCamera(Vector3.zero);
        Host.SetScreenSize(80, 60);
        cam.orthographic = photo.instantiate = photo.addIndexAsPrefix = ortho;
        (photo.useScreenSize, photo.FrameWidth, photo.FrameHeight) = (!ortho, 64, 32);
        photo.Prefabs = new[] { Box("A", new Vector3(1, 2, 1), ortho), Box("B", new Vector3(2, 1, 1), ortho) };
        // Scene-object prefabs start inactive, and scene objects are captured at the screen size
        // of 80x60.
        if (!ortho) foreach (GameObject go in photo.Prefabs) go.SetActive(false);
        Mesh[] Meshes() => photo.Prefabs.Select(go => go.GetComponent<MeshFilter>().sharedMesh).ToArray();
        Mesh[] meshes = Meshes();
        photo.CreatePreviewImage();
        Host.Run(1);
        foreach (string name in ortho ? new[] { "0_A", "1_B" } : new[] { "A", "B" })
            Picture(Host.dataPath + "/Sprites/Thumbnails/" + name + "_thumb.png", ortho ? 64 : 80, ortho ? 32 : 60, 0);
        Near(new Vector3(0, 0.5f, ortho ? -3 : -2), cam.transform.position);
        if (ortho) Assert.Equal(2f, cam.orthographicSize);
        Assert.Equal(meshes, Meshes());
        // FindObjectOfType skips inactive objects, so this checks that nothing shown for a shot is
        // left active.
        Assert.Null(Object.FindObjectOfType<MeshRenderer>());
    }

    [Fact]
    public void ScreenShotsGoUnderDataOrPersistentPath()
    {
        TransparentPhoto photo = Photo();
        photo.renderCam = MainCamera(new Vector3(0, 0.5f, -3));
        Box("A", Vector3.one, false);
        Host.SetScreenSize(80, 60);
        photo.SimpleScreenShot();
        photo.TransparentScreenShot(false);
        // The captures are checked only after a frame step.
        Host.Step();
        string[] Shots(string root) => Directory.GetFiles(root + "/Sprites/Thumbnails/", "ScreenShot_*.png");
        Picture(Shots(Host.dataPath).Single(), 80, 60, 255);
        // TransparentScreenShot(false) writes a 256x256 transparent image under the persistent
        // path, and the simple shot writes an opaque one under the data path.
        Picture(Shots(Host.persistentDataPath).Single(), 256, 256, 0);
        photo.TransparentScreenShot();
        Host.Step();
        Assert.Equal(2, Shots(Host.dataPath).Length);
    }

    [Fact]
    public void GuiRectPointAndBoundingBox()
    {
        Host.SetScreenSize(200, 100);
        MainCamera(new Vector3(0, 0, -10)).orthographic = true;
        Rect r = GUIRectWithObject(new Bounds(new Vector3(1, 2, 0), new Vector3(2, 4, 2)));
        // The expected values give 10 pixels per unit, centred at (100, 50), with y flipped: the
        // box top y = 4 maps to 100 - 90 = 10.
        Near(new Vector2(100, 10), r.position);
        Near(new Vector2(20, 40), r.size);
        // GUI y flips screen y: world y 2 becomes screen 70, so 100 - 70 = 30.
        Near(new Vector2(110, 30), WorldToGUIPoint(new Vector3(1, 2, 5)));
        GameObject box = Box("A", new Vector3(2, 4, 1), false), bare = new GameObject("N");
        (box.transform.position, box.transform.eulerAngles, box.transform.localScale) = (Vector3.right, new Vector3(0, 90, 0), Vector3.one * 2);
        bare.transform.position = Vector3.left;
        TextWriter stderr = System.Console.Error, errors = new StringWriter();
        System.Console.SetError(errors);
        foreach (var (go, center, size) in new[] { (box, new Vector3(1, 4, 0), new Vector3(2, 8, 4)), (null, Vector3.zero, Vector3.one),
            (bare, Vector3.left, Vector3.one) })
        {
            // Bounds come from the rotated, scaled renderer; a null or renderer-less object yields
            // a unit box at the origin or at its position.
            Bounds b = CalculateBoundingBox(go);
            Near(center, b.center);
            Near(size, b.size);
        }
        System.Console.SetError(stderr);
        // Three pieces mean the name appears twice in standard error, matching the two fallback
        // cases.
        Assert.Equal(3, errors.ToString().Split("CalculateBoundingBox").Length);
    }
}
