/*
 * Sets up a round and decides how it ends. Awake spawns the player and NavMesh bots according to
 * GameSettings.isDemon, and the lazily found Instance lets bots read the spawned PlayerObject.
 * Static events from PlayerController and TargetSelector are checked against win and loss limits,
 * and the first one met ends the game: OnGameEnd fires, a loss fades the screen to grey, and an
 * interstitial ad follows two seconds later. OnDisable resets the colour adjustments that the fade
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using Gardelix;

public class GameManager : MonoBehaviour
{
    private static GameManager _instance;
    public Transform[] spawnPoints;
    public GameObject demonPrefab;
    public GameObject demonBotPrefab;
    public GameObject[] playerPrefabs;
    public int enemyDemonCount = 3;
    public int companionCount = 2;

    public GameObject PlayerObject;
    public PlayerController playerController;

    public static Action<bool> OnGameEnd;

    public static GameManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // Found on first access and cached; returns null if no GameManager is in the
                // scene.
                _instance = FindObjectOfType<GameManager>();
            }

            return _instance;
        }
    }
    /// <summary>
    /// Set once by SetGameEnd; every handler checks it first, so events arriving after the end
    /// change nothing.
    /// </summary>
    public bool isGameEnd { get; private set; }

    private void OnEnable()
    {
        PlayerController.OnHealthChanged += OnHealthChanged;
        PlayerController.OnSalvationChanged += OnSalvationChanged;
        PlayerController.OnDemonPowerChanged += OnDemonPowerChanged;
        TargetSelector.OnQuotaChanged += OnQuotaChanged;
    }

    private void OnDisable()
    {
        PlayerController.OnHealthChanged -= OnHealthChanged;
        PlayerController.OnSalvationChanged -= OnSalvationChanged;
        PlayerController.OnDemonPowerChanged -= OnDemonPowerChanged;
        TargetSelector.OnQuotaChanged -= OnQuotaChanged;

        // Puts saturation and contrast back to 0 on the scene's Volume, undoing LoseEffect's fade.
        Volume volume = FindObjectOfType<Volume>();
        if (volume && volume.profile.TryGet(out ColorAdjustments colorAdjustments))
        {
            colorAdjustments.saturation.overrideState = true;
            colorAdjustments.contrast.overrideState = true;

            colorAdjustments.active = true;
            colorAdjustments.saturation.value = 0f;
            colorAdjustments.contrast.value = 0f;
        }
    }

    private void OnQuotaChanged(int count)
    {
        if (isGameEnd)
            return;

        if (count >= 100)
        {
            SetGameEnd(true);
        }
    }

    private void OnDemonPowerChanged(float value)
    {
        if (isGameEnd)
            return;

        if (value <= 0)
        {
            SetGameEnd(false);
        }
    }

    private void OnSalvationChanged(float value)
    {
        if (isGameEnd)
            return;

        if (value >= playerController.maxSalvation)
        {
            SetGameEnd(true);
        }
    }

    private void OnHealthChanged(float value)
    {
        if (isGameEnd)
            return;

        if (value <= 0)
        {
            SetGameEnd(false);
        }
    }

    /// <summary>
    /// A win comes from a quota of 100 or full salvation, a loss from health or demon power at or
    /// below zero; whichever comes first decides, and this guard turns the rest into no-ops.
    /// </summary>
    private void SetGameEnd(bool isWin)
    {
        if (isGameEnd)
            return;

        isGameEnd = true;
        OnGameEnd?.Invoke(isWin);

        if (!isWin)
        {
            StartCoroutine(LoseEffect());
        }
        StartCoroutine(DelayedAdCall(2f));
    }

    private IEnumerator LoseEffect()
    {
        Volume volume = FindObjectOfType<Volume>();
        if (volume.profile.TryGet(out ColorAdjustments colorAdjustments))
        {
            colorAdjustments.active = true;
            colorAdjustments.saturation.overrideState = true;
            colorAdjustments.contrast.overrideState = true;
            // Saturation drops 30 per second from its current value; starting at 0, it takes about
            // 3.3 seconds to reach -100, while contrast rises by the same amount.
            while (colorAdjustments.saturation.value > -100)
            {
                colorAdjustments.saturation.value -= Time.deltaTime * 30;
                colorAdjustments.contrast.value += Time.deltaTime * 30;
                yield return null;
            }
        }
    }

    private IEnumerator DelayedAdCall(float delay)
    {
        yield return new WaitForSeconds(delay);
        AdManager.instance.ShowInterstitial(null);
    }

    private void OnPlayerInit(PlayerController value)
    {
    }

    private void Awake()
    {
        SpawnPlayer();
    }

    private void SpawnPlayer()
    {
        // Random.Range on ints excludes the upper bound, so any index from 0 to Length - 1 can be
        // picked.
        var spawnTransform = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];
        if (GameSettings.isDemon)
        {
            // Demon mode: companions are placed by RandomNavmeshLocationAroundPoint with radii 3
            // and 5 around the same spawn point, and playerController stays unassigned in this
            // branch.
            PlayerObject = Instantiate(demonPrefab, spawnTransform.position, Quaternion.Euler(0, UnityEngine.Random.value * 360f, 0));
            for (int i = 0; i < companionCount; i++)
            {
                Instantiate(demonBotPrefab, RandomNavmeshLocationAroundPoint(spawnTransform.position, 3, 5), Quaternion.Euler(0, UnityEngine.Random.value * 360f, 0));
            }
        }
        else
        {
            PlayerObject = Instantiate(playerPrefabs[UnityEngine.Random.Range(0, playerPrefabs.Length)], spawnTransform.position, Quaternion.Euler(0, UnityEngine.Random.value * 360f, 0));
            PlayerObject.GetComponent<PlayerSwitcher>().IsPlayer(true);

            playerController = PlayerObject.GetComponent<PlayerController>();

            for (int i = 0; i < enemyDemonCount; i++)
            {
                // Each enemy draws its own spawn point, which may repeat the player's or another
                // enemy's.
                spawnTransform = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];
                Instantiate(demonBotPrefab, spawnTransform.position, Quaternion.Euler(0, UnityEngine.Random.value * 360f, 0));
            }
        }
    }

    public Vector3 RandomNavmeshLocationAroundPoint(Vector3 center, float minRadius, float maxRadius)
    {
        // Same placement as in DemonBot: a horizontal random offset passed through the
        // ClampMagnitude extension, then snapped within 3 units to the NavMesh or returned
        // unsnapped.
        Vector3 randomPos = UnityEngine.Random.insideUnitSphere * maxRadius;
        randomPos.y = 0;
        randomPos = randomPos.ClampMagnitude(minRadius, maxRadius);
        randomPos += center;
        UnityEngine.AI.NavMeshHit hit;
        if (UnityEngine.AI.NavMesh.SamplePosition(randomPos, out hit, 3, UnityEngine.AI.NavMesh.AllAreas))
        {
            randomPos = hit.position;
        }

        return randomPos;
    }
}
