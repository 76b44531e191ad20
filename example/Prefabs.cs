/*
 * Builds the game's prefab assets in code: each public method starts from an empty Host.Prefab
 * root and adds colliders, rigidbodies, a bone hierarchy, scripts and placeholder box meshes
 * through the private helpers. Child copies the parent's layer when it creates an object, so Human
 * and Demon set the root's layer before any child exists, and their bones, body, fist and trigger
 * children all inherit it. Human and Demon share Skeleton and Body, and Demon and DemonBot share
 * Effect and Fist. Scenes passes PeopleMask to the spawners for their overlap checks.
 */
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// The game's prefabs, made in code as the editor would have saved them. Each call makes a new
/// prefab asset. Art is a blank placeholder: a cube mesh.
/// </summary>
public static class Prefabs
{
    /// <summary>
    /// The layer indices are looked up once, when the class is first used; PeopleMask sets one bit
    /// for each layer, so layers 8 and 9 would give 0x300.
    /// </summary>
    public static readonly int PlayerLayer = LayerMask.NameToLayer("Player");
    public static readonly int BotLayer = LayerMask.NameToLayer("Bot");
    public static readonly int PeopleMask = (1 << PlayerLayer) | (1 << BotLayer);

    /// <summary>A person: a bot until a PlayerSwitcher makes it the player.</summary>
    public static GameObject Human()
    {
        // The tag and layer are set before Skeleton and Child run, so every bone and the body copy
        // BotLayer.
        GameObject root = Host.Prefab("Human");
        root.tag = "Bot";
        root.layer = BotLayer;
        Skeleton(root, true);
        // The body mesh is a box 0.6 wide, 2 tall and 0.4 deep whose base sits on the root's
        // origin.
        Child(root, "Body", Vector3.zero).AddComponent<SkinnedMeshRenderer>().sharedMesh = Cube(new Vector3(0.6f, 2f, 0.4f));
        var controller = root.AddComponent<CharacterController>();
        // With Unity's default height of 2, a centre at y 1 makes the capsule span from the feet
        // at 0 to the top at 2, the same as the mesh.
        controller.center = Vector3.up;
        controller.radius = 0.3f;
        var body = root.AddComponent<SphereCollider>();
        body.center = Vector3.up * 0.6f;
        body.radius = 0.6f;
        Body(root);
        root.AddComponent<NavMeshAgent>().speed = 5f;
        root.AddComponent<AudioSource>();
        // Bot and PlayerController both start disabled, so the prefab drives nothing until another
        // script enables one of them.
        root.AddComponent<Bot>().enabled = false;
        var player = root.AddComponent<PlayerController>();
        player.enabled = false;
        // Bit 0 is the Default layer, so only Default counts as ground, and only the Bot layer
        // counts as a target.
        player.groundLayerMask = 1;
        player.targetMask = 1 << BotLayer;
        root.AddComponent<PlayerSwitcher>();
        return root;
    }

    /// <summary>The demon that the player plays in demon mode.</summary>
    public static GameObject Demon()
    {
        GameObject root = Host.Prefab("Demon");
        root.tag = "Player";
        root.layer = PlayerLayer;
        // With no ragdoll, the bones carry no rigidbodies or colliders; the returned left hand
        // receives the hand effect below.
        Transform leftHand = Skeleton(root, false);
        Art(Child(root, "Body", Vector3.zero), new Vector3(0.8f, 2.4f, 0.5f));
        // The radius stays at Unity's default of 0.5, so the sphere spans from 0 to 1 above the
        // origin.
        var body = root.AddComponent<SphereCollider>();
        body.center = Vector3.up * 0.5f;
        Body(root);
        root.AddComponent<AudioSource>();
        var player = root.AddComponent<PlayerController>();
        player.isDemon = true;
        player.groundLayerMask = 1;
        player.targetMask = 1 << BotLayer;
        player.HandParticleLeft = Effect(leftHand);
        // This fist reports hits only on objects tagged Bot.
        player.fist = Fist(root, "Bot");
        var scare = Child(root, "Scare", Vector3.zero);
        var trigger = scare.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        // The trigger child copies PlayerLayer from the root, and it reaches 8 units around the
        // demon's origin.
        trigger.radius = 8f;
        scare.AddComponent<ScareTriggerer>();
        return root;
    }

    /// <summary>A demon on the navmesh: the player's enemy, or in demon mode its companion.</summary>
    public static GameObject DemonBot()
    {
        // No tag or layer is set here, so the root and every child made from it stay on the layer
        // a new GameObject gets.
        GameObject root = Host.Prefab("DemonBot");
        Transform leftHand = Skeleton(root, false);
        Art(Child(root, "Body", Vector3.zero), new Vector3(0.8f, 2.4f, 0.5f));
        root.AddComponent<NavMeshAgent>().speed = 6f;
        var demon = root.AddComponent<DemonBot>();
        demon.targetMask = PeopleMask;
        demon.HandParticleLeft = Effect(leftHand);
        // Unlike the player's demon, this fist reports both tags, and targetMask covers both
        // layers, so this demon can go after the player as well as bots.
        demon.fist = Fist(root, "Bot", "Player");
        demon.TeleportEffect = Child(root, "TeleportEffect", Vector3.zero);
        // The teleport effect is an empty child that starts inactive.
        demon.TeleportEffect.SetActive(false);
        return root;
    }

    public static GameObject Cross()
    {
        GameObject root = Host.Prefab("Cross");
        root.tag = "Cross";
        root.AddComponent<Cross>();
        var trigger = root.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.center = Vector3.up;
        // The trigger spans from the ground to 2 units up and is 1 wide, so it is larger than the
        // 0.3 by 1.5 art post.
        trigger.size = new Vector3(1f, 2f, 1f);
        Art(root, new Vector3(0.3f, 1.5f, 0.3f));
        return root;
    }

    /// <summary>The mark over a target in demon mode.</summary>
    public static GameObject Mark()
    {
        GameObject root = Host.Prefab("Mark");
        Art(root, new Vector3(0.5f, 0.5f, 0.05f));
        return root;
    }

    public static GameObject Car()
    {
        GameObject root = Host.Prefab("Car");
        root.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4.5f);
        Art(root, new Vector3(2f, 1.5f, 4.5f));
        return root;
    }

    /// <summary>
    /// SetParent is called with worldPositionStays false, so localPosition is measured from the
    /// parent; the layer is copied when the object is made, and later changes to the parent's layer
    /// do not reach it.
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var go = new GameObject(name) { layer = parent.layer };
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>
    /// Bones named after HumanBodyBones. With ragdoll, each bone but the spine carries a body and a
    /// sphere collider. Returns the left hand.
    /// </summary>
    static Transform Skeleton(GameObject root, bool ragdoll)
    {
        // Offsets add up along each chain; for example, the left hand sits at x -0.25-0.3-0.25 =
        // -0.8 and y 1+0.2+0.2+0.15 = 1.55. The Spine bone never gets a body, even when ragdoll is
        // on.
        GameObject hips = Bone(root, "Hips", new Vector3(0, 1f, 0), ragdoll);
        GameObject chest = Bone(Bone(hips, "Spine", new Vector3(0, 0.2f, 0), false), "Chest", new Vector3(0, 0.2f, 0), ragdoll);
        Bone(Bone(chest, "Neck", new Vector3(0, 0.25f, 0), ragdoll), "Head", new Vector3(0, 0.15f, 0), ragdoll);
        GameObject leftHand = null;
        foreach (string side in new[] { "Left", "Right" })
        {
            // x mirrors every sideways offset, so the Left bones go to negative x.
            float x = side == "Left" ? -1f : 1f;
            GameObject hand = Bone(Bone(Bone(chest, side + "UpperArm", new Vector3(0.25f * x, 0.15f, 0), ragdoll),
                side + "LowerArm", new Vector3(0.3f * x, 0, 0), ragdoll), side + "Hand", new Vector3(0.25f * x, 0, 0), ragdoll);
            // leftHand is always set by the return, because "Left" is the first side in the loop.
            if (side == "Left") leftHand = hand;
            Bone(Bone(Bone(hips, side + "UpperLeg", new Vector3(0.15f * x, -0.1f, 0), ragdoll),
                side + "LowerLeg", new Vector3(0, -0.45f, 0), ragdoll), side + "Foot", new Vector3(0, -0.4f, 0.1f), ragdoll);
        }
        root.AddComponent<Animator>();
        return leftHand.transform;
    }

    static GameObject Bone(GameObject parent, string name, Vector3 localPosition, bool body)
    {
        GameObject bone = Child(parent, name, localPosition);
        if (body)
        {
            // Each bone that gets a body has mass 2 and a 0.1-radius sphere.
            bone.AddComponent<Rigidbody>().mass = 2f;
            bone.AddComponent<SphereCollider>().radius = 0.1f;
        }
        return bone;
    }

    /// <summary>A character's body: its drag stops a knocked-down person sliding on.</summary>
    static void Body(GameObject root)
    {
        var body = root.AddComponent<Rigidbody>();
        body.mass = 10f;
        // The body is given mass 10 and a drag of 1.
        body.drag = 1f;
    }

    static RFX4_EffectSettings Effect(Transform hand)
    {
        var effect = new GameObject("HandEffect") { layer = hand.gameObject.layer };
        // Parenting with worldPositionStays false places the effect at the hand's origin, on the
        // hand's layer.
        effect.transform.SetParent(hand, false);
        return effect.AddComponent<RFX4_EffectSettings>();
    }

    /// <summary>A punching fist in front of the body, reporting hits on the given tags.</summary>
    static Fist Fist(GameObject root, params string[] tags)
    {
        // The fist sits 0.3 to the right, 1 up and 0.6 in front of the root.
        GameObject go = Child(root, "Fist", new Vector3(0.3f, 1f, 0.6f));
        var sphere = go.AddComponent<SphereCollider>();
        sphere.radius = 0.3f;
        var body = go.AddComponent<Rigidbody>();
        body.isKinematic = true;
        // A kinematic body with gravity off is not moved by physics, so the fist stays where its
        // parent carries it.
        body.useGravity = false;
        body.mass = 5f;
        go.AddComponent<FistHitReport>().reportHitTags = tags;
        var fist = go.AddComponent<Fist>();
        fist.fistCollider = sphere;
        return fist;
    }

    static void Art(GameObject go, Vector3 size)
    {
        // Each call builds a new mesh; meshes are not shared between prefabs.
        go.AddComponent<MeshFilter>().sharedMesh = Cube(size);
        go.AddComponent<MeshRenderer>();
    }

    /// <summary>The blank placeholder art: a box of the given size standing on its origin.</summary>
    public static Mesh Cube(Vector3 size)
    {
        var vertices = new Vector3[8];
        for (int i = 0; i < 8; i++)
            vertices[i] = new Vector3(((i & 1) - 0.5f) * size.x, ((i >> 1) & 1) * size.y, (((i >> 2) & 1) - 0.5f) * size.z);
        return new Mesh { name = "Cube", vertices = vertices };
    }
}
