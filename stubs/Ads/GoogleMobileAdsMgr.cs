// Stand-in for the Google Mobile Ads network's manager: not the SDK, no ads. Compiled with the game because it
// reports back to ADManager: a request loads at once and sets ADManager's Google*Ready field, a shown reward
// video calls OnRewardVideoFinish, a shown interstitial calls OnInterstitialClose, and a shown ad loads again.
using UnityEngine;

public class GoogleMobileAdsMgr
{
    public class BannerView
    {
        public void Show() => Debug.Log("Google banner shown");
        public void Hide() => Debug.Log("Google banner hidden");
    }

    private readonly ADManager adm;
    public BannerView bannerView;

    public GoogleMobileAdsMgr(ADManager adm)
    {
        this.adm = adm;
    }

    public void RequestBanner()
    {
        bannerView = new BannerView();
        adm.GoogleBannerReady = true;
    }

    public void RequestInterstitial()
    {
        adm.GoogleInterstitialReady = true;
    }

    public void RequestRewardBasedVideo()
    {
        adm.GoogleRewardVideoReady = true;
    }

    public void ShowInterstitial()
    {
        Debug.Log("Google interstitial shown");
        adm.GoogleInterstitialReady = false;
        adm.OnInterstitialClose();
        RequestInterstitial();
    }

    public void ShowRewardBasedVideo()
    {
        Debug.Log("Google reward video shown");
        adm.GoogleRewardVideoReady = false;
        adm.OnRewardVideoFinish();
        RequestRewardBasedVideo();
    }
}
