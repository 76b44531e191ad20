using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The host's part: loads the Menu, presses the chosen mode's button and plays CityDay with a small
/// autopilot at the controls, printing the HUD once a simulated second until the end screen shows
/// or the time runs out.
/// </summary>
public static class Program
{
    const float TimeLimit = 120f;

    public static void Main(string[] args)
    {
        bool demon = args.Length > 0 && args[0] == "demon";
        Scenes.Register();
        Host.LoadScene("Menu");
        UnityEngine.Object.FindObjectOfType<Menu>().StartGame(demon);
        Host.Step();
        Console.WriteLine($"Playing CityDay as the {(demon ? "demon" : "human")}");

        var hands = new Autopilot();
        UIManager ui = UIManager.Instance;
        int second = 0;
        while (Time.time < TimeLimit)
        {
            hands.Drive();
            Host.Step();
            if (Time.time >= second + 1)
            {
                second = (int)Time.time;
                Console.WriteLine(Hud(ui));
            }
            if (ui.GameWinMenu.activeSelf || ui.GameLoseMenu.activeSelf)
            {
                Console.WriteLine(ui.GameWinMenu.activeSelf ? "End screen: you win" : "End screen: you lose");
                return;
            }
        }
        Console.WriteLine($"Time limit of {TimeLimit} s reached");
    }

    public static string Hud(UIManager ui)
    {
        string hud = $"[{Time.time,5:0} s]";
        if (ui.HumanUIElements.activeSelf)
            hud += $"  salvation {ui.SalvationSlider.value:0.0}/{ui.SalvationSlider.maxValue:0}  health {ui.HealthSlider.value:0.0}/{ui.HealthSlider.maxValue:0}";
        if (ui.DemonUIElements.activeSelf)
            hud += $"  demon power {ui.DemonPowerSlider.value:0.0}/{ui.DemonPowerSlider.maxValue:0}  quota {ui.DemonQuota.text}";
        return hud;
    }
}

/// <summary>
/// A player's hands: turns to the nearest cross (human) or marked person (demon) and walks; as the
/// demon, punches on the run, then stands and drains.
/// </summary>
public class Autopilot
{
    /// <summary>The player's RotationMultipler: degrees of yaw per unit of Mouse X.</summary>
    const float Sensitivity = 5f;
    const float DrainReach = 2.5f;
    bool fistHeld;
    float nextPress;

    public void Drive()
    {
        PlayerController player = GameManager.Instance.PlayerObject.GetComponent<PlayerController>();
        Vector3 position = player.transform.position;
        Transform target;
        Bot bot = null;
        if (player.isDemon)
        {
            bot = TargetSelector.Instance.markedBots.Where(b => b && !b.isDead)
                .OrderBy(b => Vector3.Distance(b.transform.position, position)).FirstOrDefault();
            target = bot ? bot.transform : null;
        }
        else
        {
            target = Host.FindAll<Cross>().Select(c => c.transform)
                .OrderBy(t => Vector3.Distance(t.position, position)).FirstOrDefault();
        }
        if (target == null)
        {
            Host.SetTouchAxis("Vertical", 0);
            return;
        }

        Vector3 way = target.position - position;
        float distance = new Vector2(way.x, way.z).magnitude;
        float heading = Mathf.Atan2(way.x, way.z) * Mathf.Rad2Deg;
        Host.SetAxis("Mouse X", Turn(player.aimX * Sensitivity, heading) / Sensitivity);
        float facing = Mathf.Abs(Turn(player.transform.eulerAngles.y, heading));
        bool drain = bot && bot.knockedOut && distance <= DrainReach;
        Host.SetTouchAxis("Vertical", drain ? 0 : facing < 45 ? 1 : 0.2f);
        if (!player.isDemon) return;

        if (drain && Time.time >= nextPress)
        {
            // Standing still beside a downed person, a press drains it.
            Host.PressButton("Fire1");
            nextPress = Time.time + 0.5f;
        }
        else if (!drain && !fistHeld && distance < 5 && !bot.knockedOut)
        {
            Host.PressButton("Fire1");
            fistHeld = true;
        }
        if (fistHeld && (bot.knockedOut || distance >= 5))
        {
            Host.ReleaseButton("Fire1");
            fistHeld = false;
        }
    }

    /// <summary>The shortest turn, in degrees, from one heading to another.</summary>
    static float Turn(float from, float to)
    {
        float turn = (to - from) % 360f;
        return turn > 180f ? turn - 360f : turn < -180f ? turn + 360f : turn;
    }
}
