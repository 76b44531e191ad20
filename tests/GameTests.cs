/*
 * Plays the game through its registered scenes. Load registers the scenes, stores human or demon
 * mode, loads the city and steps one frame to build it. The facts then drive input, time and ad
 * answers, and read the UIManager, GameManager, TargetSelector and AdManager singletons. They
 * cover the menu and its ad gate, what each mode spawns, the HUD and cursor, end-screen buttons,
 * salvation and demon-power drains, enemy and companion demons, target marking and the quota, and
 * a full run of Program.Main. Mode lives in the static GameSettings.isDemon, so it must be set
 * before the load.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The game's own jobs, played in the scenes that the example builds.</summary>
public class GameTests : GameTest
{
    /// <summary>
    /// These properties look the singletons up on every use, so after a reload they point at the
    /// newest scene's objects.
    /// </summary>
    static UIManager Ui => UIManager.Instance;
    static PlayerController Player => GameManager.Instance.PlayerObject.GetComponent<PlayerController>();

    static void Load(bool demon)
    {
        // CityDay can only be loaded once the scenes are registered, and the mode must already be
        // stored when the following frame builds the scene.
        Scenes.Register();
        GameSettings.isDemon = demon;
        Host.LoadScene("CityDay");
        Host.Step();
    }

    /// <summary>
    /// Windows starts the demon and Android the human. Both must reach CityDay after a single frame
    /// with the chosen mode stored.
    /// </summary>
    [Theory]
    [InlineData(RuntimePlatform.WindowsPlayer, true)]
    [InlineData(RuntimePlatform.Android, false)]
    public void MenuStartsTheHumanAtOnce(RuntimePlatform platform, bool demon)
    {
        Scenes.Register();
        Host.platform = platform;
        Host.LoadScene("Menu");
        Object.FindObjectOfType<Menu>().StartGame(demon);
        Host.Step();
        Assert.Equal("CityDay", Host.activeScene);
        Assert.Equal(demon, GameSettings.isDemon);
    }

    [Fact]
    public void MenuAsksThreeRewardedAdsForTheDemonOnWebGL()
    {
        Scenes.Register();
        Host.platform = RuntimePlatform.WebGLPlayer;
        Host.LoadScene("Menu");
        var menu = Object.FindObjectOfType<Menu>();
        // Four demon requests before any ad answer leave the menu open and the counter at 3X, so
        // extra clicks do not count down without a reward.
        for (int i = 0; i < 4; i++) menu.StartGame(true);
        Host.Step();
        Assert.Equal(("Menu", "3X"), (Host.activeScene, menu.adCountText.text));

        // Once rewarded ads answer as watched, each click plus frame counts one ad. Two clicks
        // take 3X to 1X, and the third loads the city in demon mode.
        AdManager.instance.AnswerRewardedAs(true);
        for (int i = 0; i < 2; i++) { menu.StartGame(true); Host.Step(); }
        Assert.Equal(("Menu", "1X"), (Host.activeScene, menu.adCountText.text));
        menu.StartGame(true);
        Host.Step();
        Assert.Equal("CityDay", Host.activeScene);
        Assert.True(GameSettings.isDemon);
    }

    [Fact]
    public void HumanGameSetsUpThePlayerHudDemonsAndCrosses()
    {
        // The handler is attached just before the load and detached right after, so it catches
        // only the controller announced during scene setup. That controller must be the same one
        // GameManager holds.
        PlayerController last = null;
        Action<PlayerController> announced = p => last = p;
        PlayerController.OnInitialized += announced;
        Load(false);
        PlayerController.OnInitialized -= announced;
        PlayerController player = Player;
        Assert.Same(player, last);
        // The player must stand within 0.1 of one of the spawn points.
        Assert.Contains(GameManager.Instance.spawnPoints, p => Vector3.Distance(p.position, player.transform.position) < 0.1f);
        Assert.Equal("Player", player.tag);
        Assert.Same(player, Camera.main.GetComponent<CameraFollow>().playerController);
        // The salvation bar runs to 150 and shows the player's current salvation, while the health
        // bar is full at 100 of 100.
        Assert.Equal((150f, player.salvation, 100f, 100f), (Ui.SalvationSlider.maxValue, Ui.SalvationSlider.value, Ui.HealthSlider.maxValue, Ui.HealthSlider.value));
        Assert.True(Ui.HumanUIElements.activeSelf);
        Assert.False(Ui.DemonUIElements.activeSelf || Ui.FistButton.activeSelf);
        // Human mode spawns three enemy demons, each within 0.2 of a spawn point, and thirty
        // crosses.
        Assert.Equal(3, Host.FindAll<DemonBot>().Length);
        Assert.All(Host.FindAll<DemonBot>(), d => Assert.Contains(GameManager.Instance.spawnPoints, p => Vector3.Distance(p.position, d.transform.position) < 0.2f));
        Assert.Equal(30, Host.FindAll<Cross>().Length);
    }

    [Fact]
    public void DemonGameSetsUpTheDemonCompanionsAndNoCrosses()
    {
        // Demon mode spawns two companions, each 3 to 5 units from the demon with 0.15 slack. It
        // shows the demon HUD and fist button, hides the human HUD and places no crosses.
        Load(true);
        Vector3 demon = Player.transform.position;
        Assert.True(Player.isDemon);
        DemonBot[] companions = Host.FindAll<DemonBot>();
        Assert.Equal(2, companions.Length);
        Assert.All(companions, c => Assert.InRange(Vector3.Distance(c.transform.position, demon), 2.85f, 5.15f));
        Assert.True(Ui.DemonUIElements.activeSelf && Ui.FistButton.activeSelf);
        Assert.False(Ui.HumanUIElements.activeSelf);
        Assert.Empty(Host.FindAll<Cross>());
    }

    [Fact]
    public void WindowsHidesTheTouchRigAndEscapeTogglesTheCursor()
    {
        // On a Windows platform the touch controls are hidden and the cursor starts locked. Each
        // Escape press plus frame toggles between locked and free.
        Host.platform = RuntimePlatform.WindowsEditor;
        Load(false);
        Assert.False(Ui.AllCF2Input.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Host.PressKey(KeyCode.Escape);
        Host.Step();
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void EndScreenButtonsLoadTheScenes()
    {
        // Home goes to the menu. Play Again reloads CityDay, and exactly one GameManager must
        // exist afterwards.
        Load(false);
        Ui.Home();
        Host.Step();
        Assert.Equal("Menu", Host.activeScene);
        Load(false);
        Ui.PlayAgain();
        Host.Step();
        Assert.Equal("CityDay", Host.activeScene);
        Assert.Single(Host.FindAll<GameManager>());
    }

    /// <summary>
    /// Steps one frame at a time until the condition holds or the game-time budget runs out, then
    /// fails if it still doesn't hold. Time.time is read after each step, so the budget is in game
    /// seconds.
    /// </summary>
    static void RunUntil(Func<bool> done, float seconds)
    {
        for (float end = Time.time + seconds; !done() && Time.time < end;) Host.Step();
        Assert.True(done());
    }

    [Fact]
    public void SalvationDrainsCrossesRaiseItAndFullSalvationWins()
    {
        Load(false);
        PlayerController player = Player;
        // Two seconds in, salvation reads 49. Once it is set to zero, it stays at zero rather than
        // going below.
        Host.Run(2);
        Assert.Equal(49f, player.salvation, 1);
        player.salvation = 0;
        Host.Run(1);
        Assert.Equal(0f, player.salvation);
        // At 145 with two crosses moved onto the player, two frames end with salvation capped at
        // 150 and health at 110. Full salvation shows the win menu and kills the player, with the
        // animator off and the ragdoll Hips active.
        player.salvation = 145;
        foreach (Cross cross in Host.FindAll<Cross>().Take(2)) cross.transform.position = player.transform.position;
        Host.Step(2);
        Assert.Equal((150f, 110f), (player.salvation, player.health));
        Assert.True(Ui.GameWinMenu.activeSelf && player.IsDead);
        Assert.False(player.GetComponent<Animator>().enabled);
        Assert.True(player.transform.Find("Hips").gameObject.activeSelf);
    }

    [Fact]
    public void EnemyDemonsTeleportAheadKnockDownAndDrainThePlayerToDeath()
    {
        Load(false);
        PlayerController player = Player;
        // Enemy demons get up to 30 s to knock the player out, then 1.5 s to start taking health,
        // then 90 s to bring up the lose menu.
        RunUntil(() => player.knockedOut, 30);
        float health = player.health;
        RunUntil(() => player.health < health, 1.5f);
        RunUntil(() => Ui.GameLoseMenu.activeSelf, 90);
        Assert.Equal(0f, player.health);
        // The loss is timed through the colour adjustments. At 1.9 s saturation sits between -60
        // and -50, the single interstitial is requested between 1.9 and 2.1 s, and two seconds
        // later saturation is fully -100.
        Volume volume = Object.FindObjectOfType<Volume>();
        volume.profile.TryGet(out ColorAdjustments grey);
        Host.Run(1.9f);
        Assert.InRange(grey.saturation.value, -60f, -50f);
        Assert.Equal(0, AdManager.instance.interstitialRequests);
        Host.Run(0.2f);
        Assert.Equal(1, AdManager.instance.interstitialRequests);
        Host.Run(2);
        Assert.Equal(-100f, grey.saturation.value);

        // All teleport effects are hidden first, so the next one to turn on within 30 s must be a
        // fresh teleport, and it must appear within about 10 units of the player.
        GameObject[] effects = Host.FindAll<DemonBot>().Select(d => d.TeleportEffect).ToArray();
        foreach (GameObject effect in effects) effect.SetActive(false);
        RunUntil(() => effects.Any(e => e.activeSelf), 30);
        Assert.InRange(Vector3.Distance(effects.First(e => e.activeSelf).transform.position, player.transform.position), 0, 10.01f);
    }

    /// <summary>
    /// Puts the player at from and turns it toward at. Atan2 of the x and z offsets gives the yaw
    /// in degrees, so a target straight along +x gives 90. aimX takes a fifth of that, 18 here.
    /// </summary>
    static void Face(PlayerController player, Vector3 from, Vector3 at)
    {
        player.transform.position = from;
        float yaw = Mathf.Atan2(at.x - from.x, at.z - from.z) * Mathf.Rad2Deg;
        player.transform.eulerAngles = new Vector3(0, yaw, 0);
        player.aimX = yaw / 5;
    }

    [Fact]
    public void DemonPunchesDrainsWithItsCompanionsAndLosesWithoutPower()
    {
        Load(true);
        PlayerController demon = Player;
        // Scare is switched off and the companions are warped to (170,0,170), so at first only the
        // demon's own punch and drain reach the chosen bot.
        demon.transform.Find("Scare").gameObject.SetActive(false);
        DemonBot[] companions = Host.FindAll<DemonBot>();
        foreach (DemonBot c in companions) c.GetComponent<NavMeshAgent>().Warp(new Vector3(170, 0, 170));
        // An unmarked bot is picked, and the demon stands 1.2 behind it, facing it.
        Bot bot = Host.FindAll<Bot>().First(b => !b.marked);
        Face(demon, bot.transform.position - bot.transform.forward * 1.2f, bot.transform.position);
        // Holding Fire1 while walking forward must knock the bot down within 0.2 s. After release
        // the fist stays armed for 0.9 s and is off by 1.1 s.
        Host.PressButton("Fire1");
        Host.SetTouchAxis("Vertical", 1);
        RunUntil(() => bot.knockedOut, 0.2f);
        Host.SetTouchAxis("Vertical", 0);
        Host.ReleaseButton("Fire1");
        Host.Run(0.9f);
        Assert.True(demon.fist.fistCollider.enabled);
        Host.Run(0.2f);
        Assert.False(demon.fist.fistCollider.enabled);

        // From 1.5 units to the side, holding Fire1 drains the bot: half a second costs it 5
        // health and costs the demon 1.5 power.
        Face(demon, bot.transform.position + Vector3.right * 1.5f, bot.transform.position);
        Host.PressButton("Fire1");
        Host.Step();
        float power = demon.demonPower;
        Host.Run(0.5f);
        Assert.Equal((95f, power - 1.5f), (bot.health, demon.demonPower), new Near2());
        // After marking, the next half second takes another 5 health and leaves power 3 above the
        // starting value, so draining a marked bot gains power.
        bot.MarkAsTarget();
        Host.Run(0.5f);
        Assert.Equal((90f, power + 3f), (bot.health, demon.demonPower), new Near2());
        // With both companions beside the bot, its health falls below 65 within 1.5 s. It dies
        // within 5 s, its animator stops, the quota reads 1/100, and 10.1 s later the object is
        // gone.
        foreach (DemonBot c in companions) c.GetComponent<NavMeshAgent>().Warp(bot.transform.position + Vector3.left);
        Host.Run(1.5f);
        Assert.True(bot.health < 65f);
        RunUntil(() => bot.isDead, 5);
        Assert.False(bot.animController.enabled);
        Assert.Equal("1/100", Ui.DemonQuota.text);
        Host.Run(10.1f);
        Assert.True(bot == null);

        // With only 0.5 power left, 0.6 s is enough to bring up the lose menu.
        demon.demonPower = 0.5f;
        Host.Run(0.6f);
        Assert.True(Ui.GameLoseMenu.activeSelf);
    }

    /// <summary>
    /// Compares float pairs with a 0.2 tolerance on each item. The constant hash code makes every
    /// pair fall through to Equals.
    /// </summary>
    class Near2 : System.Collections.Generic.IEqualityComparer<(float, float)>
    {
        public bool Equals((float, float) a, (float, float) b) => Math.Abs(a.Item1 - b.Item1) < 0.2f && Math.Abs(a.Item2 - b.Item2) < 0.2f;
        public int GetHashCode((float, float) a) => 0;
    }

    [Fact]
    public void TargetsAreMarkedInBatchesAndThePurifiedFillTheQuota()
    {
        Load(true);
        TargetSelector selector = TargetSelector.Instance;
        // Two to four bots are marked at the start. Each active mark is scaled to a tenth of its
        // distance from the camera, clamped to 1..15: 40 units away gives 4, and 5 away gives 1.
        Assert.InRange(selector.markedBots.Count, 2, 4);
        Transform cam = Camera.main.transform;
        foreach (Bot b in selector.markedBots.Where(b => b.isActiveAndEnabled))
            Assert.Equal(Mathf.Clamp(Vector3.Distance(cam.position, b.transform.position) * 0.1f, 1, 15), b.mark.localScale.x, 0.1f);
        int marked = selector.markedBots.Count;
        // Draining every marked bot counts each one toward the quota. All but three unmarked bots
        // are also drained. After 25 s no marks remain, and by 31 s a new batch of two or three
        // living bots is marked.
        foreach (Bot b in selector.markedBots.ToArray()) b.DrainLife(100);
        Assert.Equal($"{marked}/100", Ui.DemonQuota.text);
        foreach (Bot b in selector.notMarkedBots.Skip(3).ToArray()) b.DrainLife(100);
        Host.Run(25);
        Assert.Empty(selector.markedBots);
        Host.Run(6);
        Assert.InRange(selector.markedBots.Count, 2, 3);
        Assert.All(selector.markedBots, b => Assert.False(b.isDead));
        // With the count at 99, one more purified bot reaches the 100 quota and shows the win
        // menu.
        selector.purifiedCount = 99;
        selector.markedBots[0].DrainLife(100);
        Assert.True(Ui.GameWinMenu.activeSelf);
    }

    [Fact]
    public void MarkedPersonDrainedToDeathInHumanModeDies()
    {
        Load(false);
        // Human mode also marks targets. Draining one kills it and still advances the shown quota.
        Bot bot = TargetSelector.Instance.markedBots[0];
        bot.DrainLife(100);
        Assert.True(bot.isDead);
        Assert.Equal("1/100", Ui.DemonQuota.text);
    }

    [Fact]
    public void CompanionsKeepNearTheDemon()
    {
        Load(true);
        // After the demon jumps 20 units along x, both companions must be back within 5.1 of it
        // inside six seconds.
        Player.transform.position += new Vector3(20, 0, 0);
        Host.Run(6);
        DemonBot[] companions = Host.FindAll<DemonBot>();
        Assert.All(companions, c => Assert.InRange(Vector3.Distance(c.transform.position, Player.transform.position), 0, 5.1f));
        // Visible turns the companion's animator off and back on.
        companions[0].Visible(false);
        Assert.False(companions[0].GetComponent<Animator>().enabled);
        companions[0].Visible(true);
        Assert.True(companions[0].GetComponent<Animator>().enabled);
    }

    [Fact]
    public void TheDemonStartPlaysAndPurifies()
    {
        // The console is restored in finally, so a throwing Main cannot leave later facts writing
        // into this buffer.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            Program.Main(new[] { "demon" });
        }
        finally
        {
            Console.SetOut(console);
        }
        // HUD lines are those starting with a bracket. A demon run prints 120 of them: the first
        // at 1 s shows power 49.0 and quota 0/100, and the last must show a quota above zero.
        string[] hud = output.ToString().Split('\n').Where(l => l.StartsWith("[")).ToArray();
        Assert.Equal(120, hud.Length);
        Assert.StartsWith("[    1 s]  demon power 49.0/100  quota 0/100", hud[0]);
        Assert.DoesNotContain("quota 0/100", hud[^1]);
    }
}
