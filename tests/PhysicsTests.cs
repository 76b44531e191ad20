/*
 * Checks movement, physics and spawning in small hand-built worlds instead of scenes. World lays a
 * wide ground box whose top is at y 0, a matching navmesh at height y, and a following main
 * camera. Make places prefabs at ground level, Player switches a human copy into the player, Move
 * sets the touch axes, and Blocker fills space with a sphere on the bot layer. Each fact then sets
 * input, steps or runs time, and checks positions, speeds, impulses, knockdown timers and where
 * spawners put things.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

public class PhysicsTests : GameTest
{
    /// <summary>
    /// This Near defaults to a looser 0.05 tolerance. Flat measures only horizontal length,
    /// ignoring y.
    /// </summary>
    static void Near(Vector3 e, Vector3 a, float t = .05f) => Assert.True((e - a).magnitude <= t, $"{e} != {a}");
    static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

    static void World(float y = 0)
    {
        var g = new GameObject().AddComponent<BoxCollider>();
        (g.center, g.size) = (new Vector3(0, -.5f, 0), new Vector3(1000, 1, 1000));
        Host.SetNavMesh(new NavMeshRect(new Rect(-500, -500, 1000, 1000), y));
        MainCamera(Vector3.zero).gameObject.AddComponent<CameraFollow>();
    }

    static GameObject Make(GameObject prefab, float x = 0, float z = 0, Transform parent = null) =>
        Object.Instantiate(prefab, new Vector3(x, 0, z), Quaternion.identity, parent);

    static PlayerController Player()
    {
        var s = Make(Prefabs.Human()).GetComponent<PlayerSwitcher>();
        s.IsPlayer(true);
        return s.GetComponent<PlayerController>();
    }

    static void Move(float h, float v) { Host.SetTouchAxis("Horizontal", h); Host.SetTouchAxis("Vertical", v); }

    static void Blocker(float radius) => new GameObject { layer = Prefabs.BotLayer }.AddComponent<SphereCollider>().radius = radius;

    [Fact]
    public void PlayerTurnsMovesAndJumpsWhenGroundedAndUp()
    {
        World();
        var p = Player();
        var rb = p.GetComponent<Rigidbody>();
        // Mouse X is fed 10 and then 0 over two frames, with the touch axis at 0.8 of it. Within a
        // second the player must face yaw 90, that is +x.
        for (int x = 10; x >= 0; x -= 10, Host.Step())
        {
            Host.SetAxis("Mouse X", x);
            Host.SetTouchAxis("Mouse X", x * .8f);
        }
        Host.Run(1);
        Assert.InRange(p.transform.eulerAngles.y, 89.9f, 90.1f);
        // Facing +x, the right-and-forward input moves diagonally. After a 0.2 s run-up, one
        // second covers 7.84 on x and -7.84 on z, about 11.1 units per second along the diagonal.
        Move(1, 1);
        Host.Run(.2f);
        Vector3 at = p.transform.position;
        Host.Run(1);
        Near(at + new Vector3(7.84f, 0, -7.84f), p.transform.position, .2f);
        Move(0, 0);
        // A jump must give an upward speed between 0.9 times the square root of 60 and the square
        // root of 60, about 6.97 to 7.75. A second press in mid-air must not add speed, and within
        // two seconds the player lands and is no longer jumping.
        Host.PressTouchButton("Jump");
        Host.Step(2);
        Assert.InRange(rb.velocity.y, .9f * Mathf.Sqrt(60), Mathf.Sqrt(60));
        Host.Step(10);
        float v = rb.velocity.y;
        Host.PressTouchButton("Jump");
        Host.Step(2);
        Assert.True(rb.velocity.y < v);
        Host.Run(2);
        Assert.True(Mathf.Abs(p.transform.position.y) < .01f && p.m_IsGrounded && !p.m_Jumping);
        at = p.transform.position;
        // Forward input must not move a knocked-out player, nor one drained by 1000.
        p.knockedOut = true;
        Move(0, 1);
        Host.Run(.5f);
        Near(at, p.transform.position, .01f);
        p.knockedOut = false;
        p.OnGettingDrained(1000);
        Host.Run(.5f);
        Near(at, p.transform.position, .01f);
    }

    [Fact]
    public void PeopleWanderEvery1To5SecondsAtHalfSpeed()
    {
        World();
        var bot = Make(Prefabs.Human());
        var agent = bot.GetComponent<NavMeshAgent>();
        Host.Step();
        // Each new destination must come 1 to 5.01 s after the last and lie 5 to 20 horizontally
        // from the bot's position on the frame before. Between changes, a moving agent must go at
        // about 2.5.
        Vector3 dest = agent.destination, from = default;
        float last = 0;
        int changes = 0;
        for (int i = 0; i < 1500; i++, from = bot.transform.position, Host.Step())
        {
            if (i == 0 || agent.destination != dest)
            {
                Assert.InRange(Time.time - last, i == 0 ? 0 : 1, 5.01f);
                Assert.InRange(Flat(agent.destination - from), 4.99f, 20.01f);
                (last, dest) = (Time.time, agent.destination);
                changes++;
            }
            else if (agent.velocity != default) Assert.InRange(agent.velocity.magnitude, 2.45f, 2.55f);
        }
        // 1500 frames must bring more than six destination changes.
        Assert.True(changes > 6);
    }

    [Fact]
    public void ScaredPeopleFleeFastAndCalmDownOutside()
    {
        World();
        // The human at (13,14) is offset (3,4) from the demon, 5 units away. It must flee at speed
        // 5 toward (28,34), which is the human plus five times that offset. Once the demon is
        // moved far off, one frame restores speed 2.5.
        var demon = Make(Prefabs.Demon(), 10, 10);
        var agent = Make(Prefabs.Human(), 13, 14).GetComponent<NavMeshAgent>();
        Host.Step();
        Assert.Equal(5f, agent.speed);
        Near(new Vector3(28, 0, 34), agent.destination, .1f);
        demon.transform.position = new Vector3(-40, 0, -40);
        Host.Step();
        Assert.Equal(2.5f, agent.speed);
    }

    [Fact]
    public void DemonFistDownsPeopleForTenSecondsOnTheRun()
    {
        World();
        var demon = Make(Prefabs.Demon());
        var bot = Make(Prefabs.Human()).GetComponent<Bot>();
        var agent = bot.GetComponent<NavMeshAgent>();
        Host.Step();
        // The bot is stopped just in front of the demon, so a standing punch touches it.
        agent.speed = 0;
        agent.Warp(new Vector3(.3f, 0, 1.1f));
        var hits = new System.Collections.Generic.List<(string tag, Collision c)>();
        var report = demon.GetComponentInChildren<FistHitReport>();
        // The tag list names Bot twice and Player once. Each collision must be reported once per
        // matching Bot entry, giving Bot, Bot, and never Player.
        report.reportHitTags = new[] { "Bot", "Player", "Bot" };
        report.OnHit += (t, c) => hits.Add((t, c));
        Host.PressButton("Fire1");
        Host.Step(2);
        Assert.All(hits.GroupBy(h => h.c), g => Assert.Equal(new[] { "Bot", "Bot" }, g.Select(h => h.tag)));
        // A standing punch carries almost no impulse and leaves the bot up.
        Assert.True(hits[0].c.impulse.magnitude < .1f);
        Assert.False(bot.knockedOut);
        hits.Clear();
        // With the bot at z 6, the demon runs forward for up to 60 frames until the fist hits. The
        // impulse must lie between 0.8m and m, where m is 8 times the fist body's mass.
        agent.Warp(new Vector3(.3f, 0, 6));
        Host.Step();
        Move(0, 1);
        for (int i = 0; i < 60 && hits.Count == 0; i++) Host.Step();
        Move(0, 0);
        float m = 8 * report.GetComponent<Rigidbody>().mass;
        Assert.InRange(hits[0].c.impulse.magnitude, .8f * m, m);
        Assert.True(bot.knockedOut && !agent.enabled);
        // The downed bot's velocity equals a tenth of the impulse. Its agent is off, and it gets
        // up between 9.8 and 10.1 s later with the agent back on.
        Near(hits[0].c.impulse / 10, bot.GetComponent<Rigidbody>().velocity);
        Host.Run(9.8f);
        Assert.True(bot.knockedOut);
        Host.Run(.3f);
        Assert.True(!bot.knockedOut && agent.enabled);
    }

    [Fact]
    public void KnockdownPushIsCappedAndSparesSoftHitsAndDead()
    {
        World();
        Bot a = Make(Prefabs.Human()).GetComponent<Bot>(), dead = Make(Prefabs.Human(), 5).GetComponent<Bot>();
        var selector = new GameObject().AddComponent<TargetSelector>();
        selector.humanBotHolder = selector.transform;
        Host.Step();
        // A hit of 10 leaves the bot up. A hit of 100 knocks it down, with the push capped at a
        // velocity of about 5 on z.
        a.OnGetHit(Vector3.forward * 10);
        Assert.False(a.knockedOut);
        a.OnGetHit(Vector3.forward * 100);
        // A dead bot ignores the hit and its agent is already off. A bot that dies while down
        // keeps its agent off after the knockdown ends.
        dead.DrainLife(100);
        dead.OnGetHit(Vector3.forward * 100);
        Host.Step();
        Assert.InRange(a.GetComponent<Rigidbody>().velocity.z, 4.9f, 5.1f);
        Assert.True(!dead.knockedOut && !dead.GetComponent<NavMeshAgent>().enabled);
        Host.Run(5);
        a.DrainLife(100);
        Host.Run(6);
        Assert.False(a.GetComponent<NavMeshAgent>().enabled);
    }

    [Fact]
    public void DemonBotFistDownsRunningPlayerForThreeSeconds()
    {
        World();
        // Host.Build sets up a GameManager with one spawn point, one human prefab and one enemy
        // demon as a running game, then the player is read from it.
        Host.Build(() =>
        {
            var gm = new GameObject().AddComponent<GameManager>();
            (gm.spawnPoints, gm.playerPrefabs, gm.demonBotPrefab, gm.enemyDemonCount) = (new[] { gm.transform }, new[] { Prefabs.Human() }, Prefabs.DemonBot(), 1);
        });
        var p = GameManager.Instance.playerController;
        // The enemy demon is placed 2.5 ahead. A soft hit of 10 leaves the player up, but running
        // into the demon knocks the player down for between 2.9 and 3.1 s.
        Host.FindAll<DemonBot>()[0].GetComponent<NavMeshAgent>().Warp(new Vector3(0, 0, 2.5f));
        Host.Run(2);
        p.OnGetHit(Vector3.forward * 10);
        Assert.False(p.knockedOut);
        Move(0, 1);
        for (int i = 0; i < 60 && !p.knockedOut; i++) Host.Step();
        Move(0, 0);
        Host.Run(2.9f);
        Assert.True(p.knockedOut);
        Host.Run(.2f);
        Assert.False(p.knockedOut);
        DemonBot demon = Host.FindAll<DemonBot>()[0];
        // Sent 100 units away, the demon must have its fist off within 1.6 s.
        demon.GetComponent<NavMeshAgent>().Warp(new Vector3(0, 0, 100));
        Host.Run(1.6f);
        Assert.False(demon.fist.fistCollider.enabled);
        Vector3 at = p.transform.position;
        // A bot beside the player is knocked down by a downward hit of 11. With the demon placed
        // next to them and the player then moved 30 away, the bot loses more than 25 health in 3
        // s.
        var bot = Make(Prefabs.Human(), at.x + 1, at.z).GetComponent<Bot>();
        Host.Step();
        bot.OnGetHit(Vector3.down * 11);
        demon.GetComponent<NavMeshAgent>().Warp(at - Vector3.forward);
        Host.Run(1.5f);
        p.transform.position = at + Vector3.left * 30;
        float health = bot.health;
        Host.Run(3);
        Assert.True(bot.health < health - 25, $"{health} -> {bot.health}");
    }

    [Fact]
    public void HumanSpawnerRefillsFreeNavmeshSpots()
    {
        World(.5f);
        // isPlaying false spawns outside play mode, and the navmesh at y 0.5 sets the height.
        Host.isPlaying = false;
        var s = new GameObject().AddComponent<HumanSpawner>();
        s.transform.position = new Vector3(100, 0, 100);
        (s.humanPrefabs, s.overlapMask, s.spawnAmount, s.areaRadius) = (new[] { Prefabs.Human() }, Prefabs.PeopleMask, 15, 6);
        s.Spawn();
        var first = s.spawnedHumans;
        // A second Spawn destroys the first batch and leaves exactly 15 children. Each stands at y
        // 0.5, and no two are within 1.1 of each other.
        s.Spawn();
        Assert.All(first, h => Assert.False(h));
        Assert.Equal(15, s.transform.childCount);
        var at = s.spawnedHumans.Select(h => h.transform.position).ToArray();
        Assert.All(at, p => Assert.True(p.y == .5f && Flat(p) <= 6 && at.Count(q => Flat(q - p) < 1.1f) == 1));
    }

    [Fact]
    public void CarSpawnerPutsCarsOnFreeRoadsFacingThem()
    {
        // Open ground plus two 8-wide strips in area 3 cross at the origin. Trigger boxes on layer
        // 2, which mask 4 selects, mark a road along z and one turned to run along x.
        Host.SetNavMesh(new NavMeshRect(new Rect(-50, -50, 100, 100)), new NavMeshRect(new Rect(-50, -4, 100, 8), 0, 3), new NavMeshRect(new Rect(-4, -50, 8, 100), 0, 3));
        foreach (float yaw in new[] { 0f, 90f })
        {
            var road = new GameObject { layer = 2 }.AddComponent<BoxCollider>();
            road.transform.eulerAngles = new Vector3(0, yaw, 0);
            (road.isTrigger, road.center, road.size) = (true, new Vector3(0, -.5f, 0), new Vector3(8, .5f, 100));
        }
        // A radius-2 blocker at the origin occupies the crossing.
        Blocker(2);
        var s = new GameObject().AddComponent<CarSpawner>();
        (s.carPrefabs, s.roadDirectionMask, s.overlapMask, s.spawnAmount, s.areaRadius) = (new[] { Prefabs.Car() }, 4, Prefabs.PeopleMask, 12, 10);
        // Spawn places one car at once and another on the next frame. After ten more frames, every
        // car must lie on a strip, at least 5 from the origin, facing along its road; a car within
        // both strips faces diagonally.
        s.Spawn();
        Assert.Equal(1, s.transform.childCount);
        Host.Step();
        Assert.Equal(2, s.transform.childCount);
        Host.Step(10);
        var cars = s.spawnedCars;
        foreach (Transform car in cars.Select(c => c.transform))
        {
            float x = Mathf.Abs(car.position.x), z = Mathf.Abs(car.position.z);
            Assert.True(Mathf.Min(x, z) <= 4 && Flat(car.position) >= 5);
            Near(((z <= 4.5f ? Vector3.right : default) + (x <= 4.5f ? Vector3.forward : default)).normalized, car.forward, .01f);
        }
        // Spawning again destroys the previous cars.
        s.Spawn();
        Host.Step();
        Assert.All(cars, c => Assert.False(c));
    }

    [Theory, InlineData(false), InlineData(true)]
    public void CrossSpawnerScattersCrossesForTheHuman(bool demon)
    {
        // Demon mode gets no crosses. Human mode gets 25 at the navmesh height of 0.5, outside the
        // radius-4 blocker, all under one parent named Crosses, each with a different yaw.
        GameSettings.isDemon = demon;
        Host.SetNavMesh(new NavMeshRect(new Rect(-10, -10, 20, 20), .5f));
        Blocker(4);
        var s = new GameObject().AddComponent<CrossSpawner>();
        (s.crossPrefab, s.crossCount, s.overlapMask, s.areaRadius) = (Prefabs.Cross(), 25, Prefabs.PeopleMask, 12);
        Host.Step();
        var all = Host.FindAll<Cross>().Select(c => c.transform).ToArray();
        Assert.Equal(demon ? 0 : 25, all.Length);
        Assert.All(all, c => Assert.True(c.position.y == .5f && Flat(c.position) > 4.9f && c.parent.name == "Crosses" && c.parent == all[0].parent));
        Assert.Equal(all.Length, all.Select(c => c.eulerAngles.y).Distinct().Count());
    }

    [Fact]
    public void BotCullingHidesFarPeopleAndShowsThemBack()
    {
        World();
        // With a culling distance of 50 and the camera at the origin, the bot at exactly 50 is
        // hidden while the one at 49.9 stays visible.
        var c = new GameObject().AddComponent<BotCulling>();
        (c.humanBotHolder, c.cullingDistance) = (c.transform, 50);
        GameObject far = Make(Prefabs.Human(), 0, 50, c.transform), near = Make(Prefabs.Human(), 0, 49.9f, c.transform);
        Host.Step();
        Assert.True(!far.activeSelf && near.activeSelf);
        // Moving the camera shows the far bot again, and it must pick a new destination within 5.1
        // s. After it is destroyed, culling still hides the other bot when the camera moves 200
        // away.
        Camera.main.transform.position = new Vector3(0, 0, 60);
        Host.Step();
        Assert.True(far.activeSelf);
        var agent = far.GetComponent<NavMeshAgent>();
        Vector3 dest = agent.destination;
        Host.Run(5.1f);
        Assert.NotEqual(dest, agent.destination);
        Object.DestroyImmediate(far);
        Camera.main.transform.position = new Vector3(0, 0, 200);
        Host.Step();
        Assert.False(near.activeSelf);
    }

    [Fact]
    public void HumanPicksUpCrossesDemonIgnoresThem()
    {
        World();
        // With an enemy demon standing at x 20, the cross on the player is picked up for 10
        // salvation and 10 health. The cross at the demon's spot is left in place.
        var p = Player();
        Make(Prefabs.Demon(), 20);
        Host.Step();
        (p.salvation, p.health) = (100, 50);
        GameObject[] crosses = { Make(Prefabs.Cross()), Make(Prefabs.Cross(), 20) };
        Host.Step();
        Assert.True(!crosses[0] && crosses[1]);
        Assert.Equal(110f, p.salvation, 1);
        Assert.Equal(60f, p.health);
    }
}
