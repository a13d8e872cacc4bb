// Stand-in for the Unity Ads network (UnityEngine.Advertisements): not the SDK, no ads. Every placement is
// ready once initialised, and a shown ad reports Finished, or the result a test sets for a player who skips it.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        internal static bool initialized;
        public static ShowResult result = ShowResult.Finished;

        public static void Initialize(string gameId) { initialized = true; Debug.Log("Unity Ads initialised: " + gameId); }

        public static bool IsReady(string placementId) => initialized;

        public static void Show(string placementId) => Show(placementId, null);

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.Log("Unity Ads shows " + placementId);
            showOptions?.resultCallback?.Invoke(result);
        }

        public static class Banner
        {
            public static void Show(string placementId) => Debug.Log("Unity Ads banner shown: " + placementId);
            public static void Hide() => Debug.Log("Unity Ads banner hidden");
        }
    }
}
