// Stand-in for the 穿山甲 (Pangle) ad network's manager: not the SDK, no ads. Compiled with the game because it
// reports back to ADManager: its ads load at once, a shown reward video calls OnRewardVideoFinish, a shown
// interstitial calls OnInterstitialClose, and a shown ad loads again.
using UnityEngine;

public class TTAdsMgr
{
    private ADManager adm;

    public static TTAdsMgr Create(ADManager adm)
    {
        return new TTAdsMgr { adm = adm };
    }

    // Each ad loads at once, and again as soon as it has been shown.
    public bool IsBannerLoadReady() => true;
    public bool IsInterstitialLoadReady2() => true;
    public bool IsRewardAdLoadReady() => true;

    public void ShowBannerAd() => Debug.Log("穿山甲 banner shown");
    public void HideBannerAd() => Debug.Log("穿山甲 banner hidden");

    public void ShowIntertertalAd2()
    {
        Debug.Log("穿山甲 interstitial shown");
        adm.OnInterstitialClose();
    }

    public void ShowRewardAd()
    {
        Debug.Log("穿山甲 reward video shown");
        adm.OnRewardVideoFinish();
    }

    public void ShowFullScreenVideoAd()
    {
        Debug.Log("穿山甲 full-screen video shown");
    }
}
