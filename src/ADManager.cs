using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Xml;
using Newtonsoft.Json.Linq;
using UniRx;
using UnityEngine;
using Zenject;
using static ADLogicInfo;

public class ADInfo : ScriptableObject
{
    [SerializeField] public string Unity_Ad_GameId_Android;
    [SerializeField] public string Unity_Ad_GameId_IOS;

    [Space(10)]
    [SerializeField] private string TT_AppName_Android;
    [SerializeField] private string TT_AdId_Android;
    [SerializeField] private string TT_BannerCodeID_Android;
    [SerializeField] private string TT_CubeCodeID_Android;
    [SerializeField] private string TT_InterteristalCodeID_Android;
    [SerializeField] private string TT_FullScreenVideoCodeID_Android;
    [SerializeField] private string TT_RewardVideoCodeID_Android;
    [Space(10)]
    [SerializeField] private string TT_AppName_IOS;
    [SerializeField] private string TT_AdId_IOS;
    [SerializeField] private string TT_BannerCodeID_IOS;
    [SerializeField] private string TT_CubeCodeID_IOS;
    [SerializeField] private string TT_InterteristalCodeID_IOS;
    [SerializeField] private string TT_FullScreenVideoCodeID_IOS;
    [SerializeField] private string TT_RewardVideoCodeID_IOS;

    [Space(20)]
    [SerializeField] private string GoogleAD_appId_Android;
    [SerializeField] private string GoogleAD_adUnitId_Banner_Android;
    [SerializeField] private string GoogleAD_adUnitId_Interstitial_Android;
    [SerializeField] private string GoogleAD_adUnitId_RewardVideo_Android;
    [Space(10)]
    [SerializeField] private string GoogleAD_appId_IOS;
    [SerializeField] private string GoogleAD_adUnitId_Banner_IOS;
    [SerializeField] private string GoogleAD_adUnitId_Interstitial_IOS;
    [SerializeField] private string GoogleAD_adUnitId_RewardVideo_IOS;

#if UNITY_IOS
    private const bool IOS = true;
#else
    private const bool IOS = false;
#endif

    public string TT_AppName => IOS ? TT_AppName_IOS : TT_AppName_Android;

    public string TT_AdId => IOS ? TT_AdId_IOS : TT_AdId_Android;

    public string TT_BannerCodeID => IOS ? TT_BannerCodeID_IOS : TT_BannerCodeID_Android;

    public string TT_CubeCodeID => IOS ? TT_CubeCodeID_IOS : TT_CubeCodeID_Android;

    public string TT_InterteristalCodeID => IOS ? TT_InterteristalCodeID_IOS : TT_InterteristalCodeID_Android;

    public string TT_FullScreenVideoCodeID => IOS ? TT_FullScreenVideoCodeID_IOS : TT_FullScreenVideoCodeID_Android;

    public string TT_RewardVideoCodeID => IOS ? TT_RewardVideoCodeID_IOS : TT_RewardVideoCodeID_Android;

    public string GoogleAD_appId => IOS ? GoogleAD_appId_IOS : GoogleAD_appId_Android;

    public string GoogleAD_adUnitId_Banner => IOS ? GoogleAD_adUnitId_Banner_IOS : GoogleAD_adUnitId_Banner_Android;

    public string GoogleAD_adUnitId_Interstitial => IOS ? GoogleAD_adUnitId_Interstitial_IOS : GoogleAD_adUnitId_Interstitial_Android;

    public string GoogleAD_adUnitId_RewardVideo => IOS ? GoogleAD_adUnitId_RewardVideo_IOS : GoogleAD_adUnitId_RewardVideo_Android;

    public string Unity_Ad_GameId => IOS ? Unity_Ad_GameId_IOS : Unity_Ad_GameId_Android;
}
public class ADLogicInfo : ScriptableObject
{
    public enum ADType { Unity, 谷歌, 穿山甲 };

    public List<LocationBasedADLogic> LocationBasedLogic;
    [System.Serializable]
    public class LocationBasedADLogic
    {
        public string LocationCode;
        public ADLogic Logic;
    }
    [System.Serializable]
    public class ADLogic
    {
        public List<ADType> BannerLogic;
        public List<ADType> InterstitialLogic;
        public List<ADType> RewardVideoLogic;
    }

    [Space(10)]
    public ADLogic DefaultLogic;
}
public class ADManager : IInitializable
{
    private TTAdsMgr TTAdsMgr;
    public GoogleMobileAdsMgr GgAdsMgr;

    private System.Action onReward;
    private string locationCode;

    private bool isInit = false;
    public bool GoogleBannerReady = false;
    public bool GoogleInterstitialReady = false;
    public bool GoogleRewardVideoReady = false;

    private bool BannerLoading = false;
    private bool BannerShowing = false;
    private bool InterstitialLoading = false;
    private bool RewardVideoLoading = false;

    private bool googleBannerRequested = false;

    List<KeyValuePair<ADType, System.Func<bool>>> rewardReadyDic;
    List<KeyValuePair<ADType, System.Func<bool>>> bannerReadyDic;
    List<KeyValuePair<ADType, System.Func<bool>>> interstitialReadyDic;

    private ADType showingBannerAdType;

    public readonly ADLogicInfo ADLogic;
    public readonly ADInfo ADInfo;
    

    public ADManager(ADInfo info, ADLogicInfo logic)
    {
        ADLogic = logic;
        this.ADInfo = info;
    }

    public void Init()
    {
        if (!isInit)
        {
            MonoBehaviour.print("广告初始化");

            MonoBehaviour.print("判断地区：" + (locationCode == string.Empty ? "失败\n使用默认广告逻辑" : locationCode));

            // An empty or unmatched locationCode falls through to DefaultLogic, so an unresolved
            // region still yields a usable order.
            var logic = ADLogic.LocationBasedLogic.Any(n => n.LocationCode == locationCode)
                ? ADLogic.LocationBasedLogic.First(n => n.LocationCode == locationCode).Logic
                : ADLogic.DefaultLogic;

            // Union removes duplicates, so each network is started once even when it appears in
            // several lists or several times in one list. For example, Banner [Unity, 谷歌] and
            // Reward [谷歌, 穿山甲] start Unity, 谷歌 and 穿山甲 once each.
            foreach (var adType in logic.BannerLogic.Union(logic.InterstitialLogic).Union(logic.RewardVideoLogic).ToList())
            {
                switch (adType)
                {
                    case ADType.Unity:
                        InitUnityAd();
                        break;
                    case ADType.谷歌:
                        InitGoogleAd();
                        break;
                    case ADType.穿山甲:
                        InitTTAd();
                        break;
                    default:
                        break;
                }
            }
            // The Google preloads must come after the loop above, because GgAdsMgr is only created
            // there. They are issued only for the ad kinds whose lists name 谷歌.
            if (logic.InterstitialLogic.Contains(ADType.谷歌))
            {
                GgAdsMgr.RequestInterstitial();
            }
            if (logic.RewardVideoLogic.Contains(ADType.谷歌))
            {
                GgAdsMgr.RequestRewardBasedVideo();
            }


            // Each list keeps the priority order from the chosen logic. Show methods pick the
            // first entry whose readiness check is true, so earlier networks win whenever several
            // are ready.
            rewardReadyDic = new List<KeyValuePair<ADType, System.Func<bool>>>();
            foreach (var type in logic.RewardVideoLogic)
            {
                switch (type)
                {
                    case ADType.Unity:
                        // The placement ids "rewardedVideo", "banner" and "interstitial" must
                        // match the ids passed to Advertisement.Show and Banner.Show below.
                        rewardReadyDic.Add(new KeyValuePair<ADType, System.Func<bool>>(type, () => UnityEngine.Advertisements.Advertisement.IsReady("rewardedVideo")));
                        break;
                    case ADType.谷歌:
                        rewardReadyDic.Add(new KeyValuePair<ADType, System.Func<bool>>(type, () => GoogleRewardVideoReady));
                        break;
                    case ADType.穿山甲:
                        rewardReadyDic.Add(new KeyValuePair<ADType, System.Func<bool>>(type, () => TTAdsMgr.IsRewardAdLoadReady()));
                        break;
                    default:
                        break;
                }
            }

            bannerReadyDic = new List<KeyValuePair<ADType, System.Func<bool>>>();
            foreach (var type in logic.BannerLogic)
            {
                switch (type)
                {
                    case ADType.Unity:
                        bannerReadyDic.Add(new KeyValuePair<ADType, System.Func<bool>>(type, () => UnityEngine.Advertisements.Advertisement.IsReady("banner")));
                        break;
                    case ADType.谷歌:
                        bannerReadyDic.Add(new KeyValuePair<ADType, System.Func<bool>>(type, () => GoogleBannerReady));
                        break;
                    case ADType.穿山甲:
                        bannerReadyDic.Add(new KeyValuePair<ADType, System.Func<bool>>(type, () => TTAdsMgr.IsBannerLoadReady()));
                        break;
                    default:
                        break;
                }
            }

            interstitialReadyDic = new List<KeyValuePair<ADType, System.Func<bool>>>();
            foreach (var type in logic.InterstitialLogic)
            {
                switch (type)
                {
                    case ADType.Unity:
                        interstitialReadyDic.Add(new KeyValuePair<ADType, System.Func<bool>>(type, () => UnityEngine.Advertisements.Advertisement.IsReady("interstitial")));
                        break;
                    case ADType.谷歌:
                        interstitialReadyDic.Add(new KeyValuePair<ADType, System.Func<bool>>(type, () => GoogleInterstitialReady));
                        break;
                    case ADType.穿山甲:
                        interstitialReadyDic.Add(new KeyValuePair<ADType, System.Func<bool>>(type, () => TTAdsMgr.IsInterstitialLoadReady2()));
                        break;
                    default:
                        break;
                }
            }
            MonoBehaviour.print("广告初始化成功");
            // isInit is set only after all three lists exist. The Show methods poll this flag, so
            // setting it earlier would let them read null lists.
            isInit = true;
        }
    }
    private void InitGoogleAd()
    {
        MonoBehaviour.print("初始化谷歌广告");
        GgAdsMgr = new GoogleMobileAdsMgr(this);
        MonoBehaviour.print("谷歌广告初始化完成");
    }
    private void InitTTAd()
    {
        MonoBehaviour.print("初始化穿山甲广告");
        TTAdsMgr = TTAdsMgr.Create(this);
        MonoBehaviour.print("穿山甲广告初始化成功");
    }
    private void InitUnityAd()
    {
        MonoBehaviour.print("初始化Unity广告");
        UnityEngine.Advertisements.Advertisement.Initialize(ADInfo.Unity_Ad_GameId);
        MonoBehaviour.print("Unity广告初始化成功");
    }

    /// <summary>
    /// These throw if called before Init has built the lists. An empty list yields false, so the
    /// Show methods return early before polling.
    /// </summary>
    public bool IsRewardVideoReady { get => rewardReadyDic.Any(n => n.Value()); }
    public bool IsBannerReady { get => bannerReadyDic.Any(n => n.Value()); }
    public bool IsInterstitialReady { get => interstitialReadyDic.Any(n => n.Value()); }
    /// <summary>
    /// This always reports ready, whatever the state of any network.
    /// </summary>
    public bool IsFullScreenVideoReady { get => true; }


    public async void ShowBanner()
    {
        // Calls made before Init completes wait here, checking every 500 ms, instead of failing.
        while (!isInit)
        {
            await System.Threading.Tasks.Task.Delay(500);
            MonoBehaviour.print("等待广告初始化");
        }
        if (bannerReadyDic.Count == 0)
        {
            return;
        }

        MonoBehaviour.print("开始显示banner广告");
        if (BannerLoading)
        {
            MonoBehaviour.print("banner广告读取中，不能重复读取");
            return;
        }
        if (BannerShowing)
        {
            MonoBehaviour.print("banner广告显示中，不能重复显示");
            return;
        }

        // BannerLoading guards the await below, so a second call during the wait returns instead
        // of showing a second banner.
        BannerLoading = true;

        // On the first call, if Google is in the list and nothing is ready yet, requesting a
        // Google banner is treated as showing it. BannerShowing is set without polling, and
        // googleBannerRequested makes this branch run only once.
        if (bannerReadyDic.Any(n => n.Key == ADType.谷歌) && !googleBannerRequested && !IsBannerReady)
        {
            GgAdsMgr.RequestBanner();
            googleBannerRequested = true;
            showingBannerAdType = ADType.谷歌;

            BannerShowing = true;
            BannerLoading = false;
            MonoBehaviour.print("显示谷歌banner");
            return;
        }

        while (!IsBannerReady)
        {
            await System.Threading.Tasks.Task.Delay(500);
            MonoBehaviour.print("等待banner准备好");
        }

        // The polling loop above proves at least one entry is ready, so First does not throw,
        // unless readiness drops between the two checks.
        var ready = bannerReadyDic.First(n => n.Value());
        switch (ready.Key)
        {
            case ADType.Unity:
                UnityEngine.Advertisements.Advertisement.Banner.Show("banner");
                // The network is recorded so HideBanner hides the same one that was shown.
                showingBannerAdType = ADType.Unity;
                MonoBehaviour.print("显示Unitybanner");
                break;
            case ADType.谷歌:
                GgAdsMgr.bannerView.Show();
                showingBannerAdType = ADType.谷歌;
                MonoBehaviour.print("显示谷歌banner");
                break;
            case ADType.穿山甲:
                TTAdsMgr.ShowBannerAd();
                showingBannerAdType = ADType.穿山甲;
                MonoBehaviour.print("显示穿山甲banner");
                break;
        }

        BannerShowing = true;
        BannerLoading = false;

    }
    public void HideBanner()
    {
        // When no banner is showing this does nothing, so repeated calls are harmless.
        if (BannerShowing)
        {
            switch (showingBannerAdType)
            {
                case ADType.Unity:
                    UnityEngine.Advertisements.Advertisement.Banner.Hide();
                    MonoBehaviour.print("隐藏Unitybanner");
                    break;
                case ADType.谷歌:
                    GgAdsMgr.bannerView.Hide();
                    MonoBehaviour.print("隐藏谷歌banner");
                    break;
                case ADType.穿山甲:
                    TTAdsMgr.HideBannerAd();
                    MonoBehaviour.print("隐藏穿山甲banner");
                    break;
            }

            BannerShowing = false;
        }
    }

    public void OnInterstitialClose()
    {
        MonoBehaviour.print("插页关闭");
    }
    public async void ShowIntersect()
    {
        while (!isInit)
        {
            await System.Threading.Tasks.Task.Delay(500);
            MonoBehaviour.print("等待广告初始化");
        }
        if (interstitialReadyDic.Count == 0)
        {
            return;
        }

        MonoBehaviour.print("开始显示插页广告");
        if (InterstitialLoading)
        {
            MonoBehaviour.print("插页广告读取中，不能重复读取");
            return;
        }


        // The flag is cleared only after Show is issued. A call made while this one is still
        // waiting is dropped, not queued.
        InterstitialLoading = true;
        while (!IsInterstitialReady)
        {
            await System.Threading.Tasks.Task.Delay(500);
            MonoBehaviour.print("等待插页准备好");
        }

        var ready = interstitialReadyDic.First(n => n.Value());
        switch (ready.Key)
        {
            case ADType.Unity:
                UnityEngine.Advertisements.Advertisement.Show("interstitial");
                MonoBehaviour.print("显示Unity插页");
                break;
            case ADType.谷歌:
                GgAdsMgr.ShowInterstitial();
                MonoBehaviour.print("显示谷歌插页");
                break;
            case ADType.穿山甲:
                TTAdsMgr.ShowIntertertalAd2();
                MonoBehaviour.print("显示穿山甲插页");
                break;
        }
        InterstitialLoading = false;

    }

    /// <summary>
    /// The reward runs only on Finished. Skipped or failed results just close, and onReward stays
    /// set until the next ShowRewardVideo overwrites it.
    /// </summary>
    private void HandleRewardVideoShowResult(UnityEngine.Advertisements.ShowResult result)
    {
        switch (result)
        {
            case UnityEngine.Advertisements.ShowResult.Finished:
                MonoBehaviour.print("unity激励视频完成");
                onReward?.Invoke();
                // Clearing the callback makes each ShowRewardVideo call grant its reward at most
                // once, even if both finish paths fire.
                onReward = null;
                break;
        }
        MonoBehaviour.print("unity激励视频关闭");
    }
    /// <summary>
    /// This is the shared finish path for networks other than Unity, which report through
    /// HandleRewardVideoShowResult instead.
    /// </summary>
    public void OnRewardVideoFinish()
    {
        MonoBehaviour.print("激励视频完成");
        Debug.Log("激励视频播放完成时调用？");
        onReward?.Invoke();
        onReward = null;

    }
    public async void ShowRewardVideo(System.Action OnReward = null)
    {
        while(!isInit)
        {
            await System.Threading.Tasks.Task.Delay(500);
            MonoBehaviour.print("等待广告初始化");
        }
        if(rewardReadyDic.Count == 0)
        {
            return;
        }

        MonoBehaviour.print("开始显示激励视频");
        if (RewardVideoLoading)
        {
            MonoBehaviour.print("激励视频读取中，不能重复读取");
            return;
        }

        // The callback is stored before waiting, so a reward that finishes later invokes the
        // callback of the most recent accepted call.
        onReward = OnReward;

        RewardVideoLoading = true;
        while (!IsRewardVideoReady)
        {
            await System.Threading.Tasks.Task.Delay(500);
            MonoBehaviour.print("等待激励视频准备好");
        }

        var ready = rewardReadyDic.First(n => n.Value());
        switch (ready.Key)
        {
            case ADType.Unity:
                UnityEngine.Advertisements.Advertisement.Show("rewardedVideo", new UnityEngine.Advertisements.ShowOptions { resultCallback = HandleRewardVideoShowResult });
                MonoBehaviour.print("显示Unity激励视频");
                break;
            case ADType.谷歌:
                GgAdsMgr.ShowRewardBasedVideo();
                MonoBehaviour.print("显示谷歌激励视频");
                break;
            case ADType.穿山甲:
                TTAdsMgr.ShowRewardAd();
                MonoBehaviour.print("显示穿山甲激励视频");
                break;
        }

        RewardVideoLoading = false;
    }

    private string IP;
    [Inject] private CommandHandler _ch;
    [Inject] private SQLHandler _sh;

    private void GetIP()
    {
        var request = (HttpWebRequest)WebRequest.Create("http://icanhazip.com/");
        request.Method = "GET";

        // Bypassing the cache makes each lookup fetch the current public IP rather than a stored
        // response.
        request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);//不使用缓存数据

        // AddToQueueAsFirst puts the lookup ahead of commands already queued. Timeout turns a
        // stalled request into an error after 10 s, so the retry dialog can appear.
        _ch.ExecuteCommand(request.GetResponseAsObservable()
            .Do(n =>
            {
                StreamReader reader = new StreamReader(n.GetResponseStream());
                // The body is used exactly as returned, including any trailing newline, when it is
                // appended to the next request URL.
                IP = reader.ReadToEnd();
                reader.Close();
                Debug.Log(IP);
                GetLocationCode();
            })
            .Timeout(System.TimeSpan.FromSeconds(10))
            .DoOnSubscribe(() => Debug.Log("GettingIP"))
            .DoOnError(e => MessageBroker.Default.Publish(new MessageManager.TwoChoiceMessage()
            {
                Message = "网络连接失败……",
                ChoiceATitle = "退出",
                ChoiceAAction = () => Application.Quit(),
                ChoiceBTitle = "重试",
                ChoiceBAction = () =>
                {
                    // Suspending around the retry lets the new request be queued first before the
                    // handler resumes processing.
                    _ch.Suspend();
                    GetIP();
                    _ch.Resume();
                },
                ExecuteType = CommandHandler.ExecuteType.AddToQueueAsFirst
            }))
            .AsUnitObservable(),
            CommandHandler.ExecuteType.AddToQueueAsFirst);
    }
    private void GetLocationCode()
    {
        var request = (HttpWebRequest)WebRequest.Create("http://ip-api.com/xml/" + IP);
        Debug.Log("http://ip-api.com/xml/" + IP);
        request.Method = "GET";

        request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);//不使用缓存数据

        _ch.ExecuteCommand(request.GetResponseAsObservable()
            .Do(n =>
            {
                StreamReader reader = new StreamReader(n.GetResponseStream());
                string body = reader.ReadToEnd();
                reader.Close();
                XmlDocument doc = new XmlDocument();
                // With the resolver cleared, LoadXml does not fetch external DTDs or entities that
                // the response body refers to.
                doc.XmlResolver = null;
                doc.LoadXml(body);
                XmlNodeList nodeList = doc.GetElementsByTagName("query");
                // The region code is read positionally as the third child element of the first
                // "query" node, so it depends on the order of fields in the response, not on
                // element names. If the response has no "query" node or fewer than three children,
                // this throws inside Do and the error dialog is offered instead of Init.
                locationCode = nodeList.Item(0).ChildNodes[2].InnerText;
                Debug.Log(locationCode);
                // The code is persisted so later launches read it in GetLocation and skip both web
                // requests.
                _sh.SetSystemData(_sh.SystemTitles.ADLocationCodeTitle, locationCode);
                Init();
            })
            .Timeout(System.TimeSpan.FromSeconds(20))
            .DoOnSubscribe(() => Debug.Log("GettingLocation"))
            .DoOnError(e => MessageBroker.Default.Publish(new MessageManager.TwoChoiceMessage()
            {
                Message = "网络连接失败……",
                ChoiceATitle = "退出",
                ChoiceAAction = () => Application.Quit(),
                ChoiceBTitle = "重试",
                ChoiceBAction = () =>
                {
                    _ch.Suspend();
                    GetLocationCode();
                    _ch.Resume();
                },
                ExecuteType = CommandHandler.ExecuteType.AddToQueueAsFirst
            }))
            .AsUnitObservable(),
            CommandHandler.ExecuteType.AddToQueueAsFirst);
    }
    public void Initialize()
    {
        // Location resolution runs as a queued command, so it follows commands that are already
        // waiting.
        _ch.ExecuteCommand(UniRx.Observable.FromCoroutine(GetLocation), CommandHandler.ExecuteType.AddToQueue);
    }
    IEnumerator GetLocation()
    {
        // Without region-specific rules, Init runs at once with DefaultLogic. With rules, the stored
        // or looked-up code picks the logic.
        if(ADLogic.LocationBasedLogic.Count == 0)
        {
            Init();
        }
        else
        {
            // string.Empty is the fallback when nothing is stored, which triggers the IP lookup. A
            // stored code skips the network entirely.
            locationCode = _sh.GetSystemData(_sh.SystemTitles.ADLocationCodeTitle, string.Empty);
            if (locationCode == string.Empty)
            {
                GetIP();
            }
            else
            {
                Init();
            }
        }
        yield break;
    }


    public async void ShowFullScreenVideo()
    {
        // This goes straight to TTAdsMgr, with no init wait or readiness check, so nothing is shown
        // unless 穿山甲 has been started in Init.
        TTAdsMgr?.ShowFullScreenVideoAd();
    }
}
