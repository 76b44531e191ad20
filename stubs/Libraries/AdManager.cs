// Stand-in for the ad service. It shows no ad: a rewarded ad closes on the host's next frame and
// answers "not watched" unless a test's own call to AnswerRewardedAs has set it to answer
// "watched", and ShowInterstitial shows nothing.
using System;
using System.Collections.Generic;

public class AdManager
{
    public static AdManager instance = new AdManager();

    private bool rewardedAnswer;
    private readonly List<Action<bool>> showing = new List<Action<bool>>();

    /// <summary>How many interstitials the game has asked for.</summary>
    public int interstitialRequests { get; private set; }

    /// <summary>For tests only: the answer that each rewarded ad gives when it closes from now on.</summary>
    public void AnswerRewardedAs(bool watched)
    {
        rewardedAnswer = watched;
    }

    public void ShowRewarded(Action<bool> onResult)
    {
        showing.Add(onResult);
    }

    /// <summary>The rewarded ads shown before this frame close and give their answer.</summary>
    internal void CloseRewarded()
    {
        Action<bool>[] closing = showing.ToArray();
        showing.Clear();
        foreach (Action<bool> onResult in closing) onResult?.Invoke(rewardedAnswer);
    }

    public void ShowInterstitial(Action onClosed)
    {
        interstitialRequests++;
    }
}
