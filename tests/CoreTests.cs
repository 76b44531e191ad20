/*
 * Exercises the game's small building blocks one at a time on freshly made objects: maths and UI
 * helpers, bobbing and spinning components, the player-or-bot switch, pose copying, and ragdoll
 * building and tuning. It also checks the fist's arm and disarm timing. Each fact builds its
 * objects directly and advances game time with Host.Step or Host.Run. It then checks positions,
 * angles, components, tags, layers and masses against worked numbers. The base class resets the
 * world before every fact, so nothing carries over between them.
 */
using System.Linq;
using Gardelix;
using RALNEVAN.LowPolyCharacterPack;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class CoreTests : GameTest
{
    /// <summary>
    /// Compares by the length of the difference vector rather than per component, so a 0.01
    /// tolerance accepts any error up to that length in any direction; the failure message shows
    /// both vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f) =>
        Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected}, got {actual}");

    [Fact]
    public void MathsHelpers()
    {
        // SortLike is expected to order the receiver by the matching keys ascending: keys 3, 1, 2
        // put b (key 1) first, then c (key 2), then a (key 3).
        Assert.Equal(new[] { "b", "c", "a" }, new[] { "a", "b", "c" }.SortLike(new[] { 3, 1, 2 }));
        // These three lines bound Near's default tolerance between 0.009 and 0.02, and show that
        // an explicit zero tolerance rejects even a 0.001 gap.
        Assert.True(new Vector3(1, 2, 3).Near(new Vector3(1, 2, 3.009f)));
        Assert.False(new Vector3(1, 2, 3).Near(new Vector3(1, 2, 3.02f)));
        Assert.False(new Vector3(1, 2, 3).Near(new Vector3(1, 2, 3.001f), 0f));
        // A 3-4-5 triangle: the distance from (3,4,0) to the origin must come out as 5 to four
        // decimal places.
        Assert.Equal(5f, new Vector3(3, 4, 0).FastDistance(Vector3.zero), 4);
        // Pivot (1,0,0) leaves an offset of (1,0,0); turning that 90 degrees about Y gives
        // (0,0,-1), and adding the pivot back gives (1,0,-1).
        Near(new Vector3(1, 0, -1), MathExtensions.RotatePointAroundPivot(new Vector3(2, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 90, 0)));
        // (3,4,0) has length 5. A maximum of 2 scales it by 0.4 to (1.2,1.6,0), and a minimum of
        // 10 doubles it to (6,8,0). A length already inside 1..20 is left unchanged.
        Near(new Vector3(1.2f, 1.6f, 0), new Vector3(3, 4, 0).ClampMagnitude(0, 2));
        Near(new Vector3(6, 8, 0), new Vector3(3, 4, 0).ClampMagnitude(10, 20));
        Near(new Vector3(3, 4, 0), new Vector3(3, 4, 0).ClampMagnitude(1, 20));

        // The expected screen rect is the 100 by 50 box centred on the position: 200 - 50 = 150
        // for x and 300 - 25 = 275 for y, with the size kept.
        var rt = new GameObject("ui").AddComponent<RectTransform>();
        rt.sizeDelta = new Vector2(100, 50);
        rt.position = new Vector3(200, 300, 0);
        Rect screen = Extensions.RectTransformToScreenSpace(rt);
        Assert.Equal((150f, 275f, 100f, 50f), (screen.x, screen.y, screen.width, screen.height));

        // Mask value 8 is binary 1000, so only layer 3 is included and layer 2 is not.
        LayerMask mask = 8;
        Assert.True(mask.Includes(3));
        Assert.False(mask.Includes(2));
    }

    [Fact]
    public void FloatingBobsAndSpinsInWorldOrLocalSpace()
    {
        // The parent sits at x 10 and is turned 90 degrees about Y. The local floater inherits
        // that turn, while the world floater starts with none.
        var parent = new GameObject("parent");
        parent.transform.position = new Vector3(10, 0, 0);
        parent.transform.eulerAngles = new Vector3(0, 90, 0);
        Floating world = new GameObject("world").AddComponent<Floating>();
        Floating local = new GameObject("local").AddComponent<Floating>();
        local.transform.SetParent(parent.transform, false);
        local.local = true;
        foreach (Floating f in new[] { world, local })
        {
            f.transform.localPosition = new Vector3(0, 2, 0);
            f.degreesPerSecond = 90;
        }
        // Half a second at 90 degrees per second adds 45 degrees of spin, and both floaters are
        // expected to have risen 0.5 from y 2. The local one's world yaw adds the parent's 90,
        // hence 135.
        Host.Run(0.5f);
        Near(new Vector3(0, 2.5f, 0), world.transform.position);
        Near(new Vector3(0, 2.5f, 0), local.transform.localPosition);
        Assert.Equal(45f, world.transform.eulerAngles.y, 1);
        Assert.Equal(135f, local.transform.eulerAngles.y, 1);

        // The rotation vector acts as degrees per second per axis: 90 on Z for 0.5 s gives 45.
        var rotator = new GameObject("rotator").AddComponent<Rotator>();
        rotator.rotationVector = new Vector3(0, 0, 90);
        Host.Run(0.5f);
        Assert.Equal(45f, rotator.transform.eulerAngles.z, 1);
    }

    [Fact]
    public void PlayerSwitcherMakesAPlayerOrABot()
    {
        MainCamera(Vector3.zero).gameObject.AddComponent<CameraFollow>();
        GameObject human = Prefabs.Human();
        GameObject player = Object.Instantiate(human);
        // Only the first copy is switched to the player. The second is left alone and must come
        // out as a bot once a frame has run.
        player.GetComponent<PlayerSwitcher>().IsPlayer(true);
        GameObject bot = Object.Instantiate(human);
        Host.Step();

        // The player copy must lose every bot-side navigation and movement component and keep an
        // enabled PlayerController. Only its Body child moves to the player layer.
        Assert.Null(player.GetComponent<Bot>());
        Assert.Null(player.GetComponent<NavMeshAgent>());
        Assert.Null(player.GetComponent<CharacterController>());
        Assert.True(player.GetComponent<PlayerController>().enabled);
        Assert.Equal("Player", player.tag);
        Assert.Equal(Prefabs.PlayerLayer, player.transform.Find("Body").gameObject.layer);
        // The ragdoll bones are inactive while the animator drives the body.
        Assert.Equal(Prefabs.BotLayer, player.transform.Find("Hips").gameObject.layer);

        // The untouched copy keeps Bot enabled, has no PlayerController, and takes the Bot tag and
        // the bot layer on its root.
        Assert.Null(bot.GetComponent<PlayerController>());
        Assert.True(bot.GetComponent<Bot>().enabled);
        Assert.Equal("Bot", bot.tag);
        Assert.Equal(Prefabs.BotLayer, bot.layer);
    }

    [Fact]
    public void PoseCopyRestoresEveryTransformBelow()
    {
        // Deactivating the rig keeps its components from running, and passing true still lists
        // inactive children so every transform is captured.
        GameObject rig = Object.Instantiate(Prefabs.DemonBot());
        rig.SetActive(false);
        Transform[] all = rig.GetComponentsInChildren<Transform>(true);
        Vector3[] before = all.Select(t => t.position).ToArray();
        var copy = rig.AddComponent<PoseCopy>();
        copy.Copy();
        // Each transform is moved up one unit and turned 30 degrees. Paste must undo both,
        // returning every position to its saved value and every rotation to identity.
        foreach (Transform t in all)
        {
            t.position += Vector3.up;
            t.Rotate(new Vector3(0, 30, 0));
        }
        copy.Paste();
        for (int i = 0; i < all.Length; i++)
        {
            Near(before[i], all[i].position);
            Assert.True(all[i].rotation == Quaternion.identity);
        }
    }

    [Fact]
    public void RagdollConfiguratorScalesMassesAndProjectsJoints()
    {
        MainCamera(Vector3.zero);
        GameObject rig = Prefabs.Human();
        // The ragdoll is built on the prefab before it is instantiated, so the copy carries the
        // bodies and joints.
        RagdollCreator.CreateRagdoll(rig.GetComponent<Animator>());
        rig = Object.Instantiate(rig);
        // With a multiplier of 3, one frame later the root body must weigh 30 and each body under
        // Hips 6. Every joint, active or not, must have projection turned on.
        rig.AddComponent<RagdollConfigurator>().massMultiplier = 3;
        Host.Step();
        Assert.Equal(30f, rig.GetComponent<Rigidbody>().mass);
        Assert.All(rig.GetComponentsInChildren<CharacterJoint>(true), j => Assert.True(j.enableProjection));
        Assert.All(rig.transform.Find("Hips").GetComponentsInChildren<Rigidbody>(true), b => Assert.Equal(6f, b.mass));
    }

    [Fact]
    public void RagdollCreatorLinksEachLimbTowardThePelvis()
    {
        Animator rig = Prefabs.Human().GetComponent<Animator>();
        // Both feet are destroyed first, so creation has to cope with legs that end at the lower
        // leg and still link the remaining bones.
        Object.DestroyImmediate(rig.GetBoneTransform(HumanBodyBones.LeftFoot).gameObject);
        Object.DestroyImmediate(rig.GetBoneTransform(HumanBodyBones.RightFoot).gameObject);
        RagdollCreator.CreateRagdoll(rig);

        // Body reads the Rigidbody on a humanoid bone. Linked checks that a limb's joint connects
        // to the body of the bone one step nearer the pelvis.
        Rigidbody Body(HumanBodyBones b) => rig.GetBoneTransform(b).GetComponent<Rigidbody>();
        void Linked(HumanBodyBones limb, HumanBodyBones toward) =>
            Assert.Same(Body(toward), rig.GetBoneTransform(limb).GetComponent<CharacterJoint>().connectedBody);
        Linked(HumanBodyBones.Head, HumanBodyBones.Neck);
        Linked(HumanBodyBones.Neck, HumanBodyBones.Chest);
        Linked(HumanBodyBones.Chest, HumanBodyBones.Hips);
        Linked(HumanBodyBones.LeftUpperArm, HumanBodyBones.Chest);
        Linked(HumanBodyBones.RightLowerArm, HumanBodyBones.RightUpperArm);
        Linked(HumanBodyBones.LeftHand, HumanBodyBones.LeftLowerArm);
        Linked(HumanBodyBones.RightUpperLeg, HumanBodyBones.Hips);
        Linked(HumanBodyBones.LeftLowerLeg, HumanBodyBones.LeftUpperLeg);
        // Every body except the root's own must have both drag and angular drag set to 0.05.
        Assert.All(rig.GetComponentsInChildren<Rigidbody>(true).Where(b => b.transform != rig.transform),
            b => Assert.Equal((0.05f, 0.05f), (b.drag, b.angularDrag)));
    }

    [Fact]
    public void FistArmsAndDisarmsLater()
    {
        // Starting kinematic lets the test see that arming the fist turns physics on for its body.
        var go = new GameObject("fist");
        var body = go.AddComponent<Rigidbody>();
        body.isKinematic = true;
        var fist = go.AddComponent<Fist>();
        fist.fistCollider = go.AddComponent<SphereCollider>();
        // After the first frame the fist starts disarmed.
        Host.Step();
        Assert.False(fist.fistCollider.enabled);

        fist.EnableFist();
        Assert.True(fist.fistCollider.enabled);
        Assert.False(body.isKinematic);
        // DisableFist is called twice, half a second apart. The collider is still on 0.9 s after
        // the second call and off 0.2 s later, so disarming waits rather than happening at once.
        fist.DisableFist();
        Host.Run(0.5f);
        fist.DisableFist();
        Host.Run(0.9f);
        Assert.True(fist.fistCollider.enabled);
        Host.Run(0.2f);
        Assert.False(fist.fistCollider.enabled);
    }
}
