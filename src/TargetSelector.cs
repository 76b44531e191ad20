/*
 * Gathers every Bot under humanBotHolder and marks random unmarked bots as targets in batches from
 * a coroutine. RemoveMePlease takes a bot off the marked list and broadcasts the running purified
 * count through the static OnQuotaChanged event. The selection loop ends once no unmarked bots are
 * left.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TargetSelector : MonoBehaviour
{
    private static TargetSelector _instance;
    public static TargetSelector Instance
    {
        get { 
            if( _instance == null)
            {
                _instance = FindObjectOfType<TargetSelector>();
            }
            return _instance;
        }   
    }
    public Transform humanBotHolder;
    public Bot[] humanBots;
    private int botsCount;
    
    public int minSelectTargetCountPerSession = 2;
    public int maxSelectTargetCountPerSession = 4;
    public int maxTargetCount = 10;
    public float selectTime = 30;
    public List<Bot> notMarkedBots = new List<Bot>();
    public List<Bot> markedBots = new List<Bot>();
    public int purifiedCount;
    public GameObject markPrefab;


    public static Action<int> OnQuotaChanged;
    void Start()
    {
        botsCount = humanBotHolder.childCount;
        humanBots = humanBotHolder.GetComponentsInChildren<Bot>();
        notMarkedBots.AddRange(humanBots);
        SelectTarget();   
    }
    void SelectTarget()
    {
        StartCoroutine(Selector());
    }
    IEnumerator Selector()
    {
        while(notMarkedBots.Count > 0)
        {
            // A new batch is chosen only when no more than one marked bot remains. Otherwise the
            // loop checks again once per second.
            if(markedBots.Count <= 1)
            {
                // Integer Random.Range excludes its upper bound, so the +1 makes the maximum
                // reachable: the defaults give 2, 3 or 4.
                var selectCount = UnityEngine.Random.Range(minSelectTargetCountPerSession, maxSelectTargetCountPerSession + 1);
                // This keeps a batch from exceeding the bots that remain, e.g. a draw of 4 with 3
                // left marks 3.
                selectCount = Mathf.Clamp(selectCount, 0, notMarkedBots.Count);
                for (int i = 0; i < selectCount; i++)
                {
                    var notMarkedBot = notMarkedBots[UnityEngine.Random.Range(0, notMarkedBots.Count)];
                    notMarkedBot.MarkAsTarget();
                    // Removing the bot here means the same bot can't be drawn twice in one batch.
                    notMarkedBots.Remove(notMarkedBot);
                    markedBots.Add(notMarkedBot);
                }

                yield return new WaitForSeconds(selectTime);
            }
            else
            {
                yield return new WaitForSeconds(1);
            }
        }
    }
    public void RemoveMePlease(Bot bot)
    {
        markedBots.Remove(bot);
        purifiedCount++;
        OnQuotaChanged?.Invoke(purifiedCount);
    }
}
