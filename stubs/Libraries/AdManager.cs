// Stand-in for the ad service. It shows no ad: ShowRewarded answers "not watched" unless a test's
// own call to AnswerRewardedAs has set it to answer "watched", and ShowInterstitial shows nothing.
using System;

public class AdManager
{
    public static AdManager instance = new AdManager();

    private bool rewardedAnswer;

    /// <summary>How many interstitials the game has asked for.</summary>
    public int interstitialRequests { get; private set; }

    /// <summary>For tests only: the answer that every later rewarded ad gives.</summary>
    public void AnswerRewardedAs(bool watched)
    {
        rewardedAnswer = watched;
    }

    public void ShowRewarded(Action<bool> onResult)
    {
        onResult?.Invoke(rewardedAnswer);
    }

    public void ShowInterstitial(Action onClosed)
    {
        interstitialRequests++;
    }
}
