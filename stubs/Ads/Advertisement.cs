// Stand-in for Unity Ads (UnityEngine.Advertisements): every placement is ready once initialized; a shown ad finishes on the next frame.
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
        public static bool isInitialized { get; private set; }
        public static bool isShowing { get; private set; }

        static Advertisement()
        {
            EngineHost.OnReset(() => { isInitialized = false; isShowing = false; });
        }

        public static void Initialize(string gameId, bool testMode = false) { isInitialized = true; }

        /// <summary>
        /// The placement id is ignored here, so every placement is ready whenever the stub is
        /// initialized and not showing, while Unity Ads checks each placement's own readiness.
        /// </summary>
        public static bool IsReady(string placementId) { return isInitialized && !isShowing; }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (!IsReady(placementId))
            {
                if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ShowResult.Failed);
                return;
            }
            isShowing = true;
            Debug.Log("Ad shown: " + placementId);
            EngineHost.Post(() =>
            {
                isShowing = false;
                if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ShowResult.Finished);
            });
        }
    }
}
