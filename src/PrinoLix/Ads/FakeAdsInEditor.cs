/*
 * Simulates an ad SDK inside the editor. It keeps an EAdState per ad type, fakes loading with a
 * timed wait, and fakes showing by launching a separate executable and waiting for it to exit.
 * Prepare methods start coroutines that set a type to PREPARING, then READY after _adPrepareTime.
 * Interstitial and reward-video shows accept only READY and wrap the caller's callbacks, so the
 * state goes to SHOW_REQUESTED, then SHOWING on launch, then back to READY on exit. The banner is
 * instead an IMGUI button drawn along the bottom of the screen while its state is SHOWING. A
 * single instance is reachable through _pInstance.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Diagnostics;

namespace PrinoLix.Ads
{
    /// <summary>
    /// A component to simulate ads in Unity Editor. Requires the FakeAdsApp to be built in windows or mac. 
    /// </summary>
    public class FakeAdsInEditor : MonoBehaviour
    {
        #region Consts

        const string LOG_TAG = "[FakeAdsInEditor] ";

        /// <summary>
        /// Relative file path of the Fake Ads App @ Windows.
        /// </summary>
        const string WINDOWS_APP_PATH = "Assets\\ELMETRA\\Opt\\AdFacade\\Plugins\\FakeAdsInEditor\\FakeAdsAppWin.exe";

        /// <summary>
        /// Relative file path of the Fake Ads App @ Mac.
        /// </summary>
        const string MAC_APP_PATH = "Assets/ELMETRA/Opt/AdFacade/Plugins/FakeAdsInEditor/FakeAdsAppMac.app/Contents/MacOS/FakeAdsAppMac";

        #endregion


        #region Additional Inspector Vars

        [SerializeField]
        float _adPrepareTime;

        [SerializeField]
        Texture _bannerTexture = null;

        #endregion


        #region Private Vars

        EAdState _interstitialState;

        EAdState _bannerState;

        EAdState _rewardVideoState;

        Action _onBannerClick;
        
        #endregion


        #region Properties

        /// <summary>
        /// Set by the first instance to wake; any later instance logs an error and destroys its
        /// GameObject.
        /// </summary>
        public static FakeAdsInEditor _pInstance { get; private set; }

        public bool _pInterstitialReady { get { return _interstitialState == EAdState.READY; } }
        public bool _pBannerReady { get { return _bannerState == EAdState.READY; } }
        public bool _pRewardVideoReady { get { return _rewardVideoState == EAdState.READY; } }

        public bool _pInterstitialShowing { get { return _interstitialState == EAdState.SHOWING; } }
        public bool _pBannerShowing { get { return _bannerState == EAdState.SHOWING; } }
        public bool _pRewardVideoShowing { get { return _rewardVideoState == EAdState.SHOWING; } }

        #endregion


        #region Unity Methods

        void Awake()
        {
            // Unity's Destroy takes effect later in the frame, so the return is needed to stop
            // this duplicate from overwriting _pInstance.
            if (_pInstance != null)
            {
                UnityEngine.Debug.LogError(LOG_TAG + "Instance already exists");
                Destroy(gameObject);
                return;
            }

            _pInstance = this;
        }

        void OnDestroy()
        {
            // The guard stops a destroyed duplicate from clearing the live instance.
            if (_pInstance == this)
            {
                _pInstance = null;
            }
        }

        void OnGUI()
        {
            if (_bannerState == EAdState.SHOWING)
            {
                // GUI coordinates start at the top left, so y = Screen.height - 64 gives a
                // full-width 64-pixel strip at the bottom. A click opens the fake app in banner
                // mode with no callbacks, so its closing leaves the banner state alone, and then
                // reports the click.
                if (GUI.Button(new Rect(0, Screen.height - 64, Screen.width, 64), "BANNER AD"))
                {
                    StartCoroutine(OpenFakeAdsApp("banner", null, null));

                    if (_onBannerClick != null)
                    {
                        _onBannerClick();
                    }
                }
            }
        }

        #endregion


        #region Functions

        /// <summary>
        /// Each call starts its own coroutine. Calling again while preparing runs two waits, and
        /// each one sets READY and calls its own onReady.
        /// </summary>
        public void PrepareInterstitial(Action onReady)
        {
            StartCoroutine(PrepareInterstitialInt(onReady));

        }

        public void PrepareBanner(Action onReady)
        {
            StartCoroutine(PrepareBannerInt(onReady));
        }

        public void PrepareRewardVideo(Action onReady)
        {
            StartCoroutine(PrepareRewardVideoInt(onReady));
        }

        public void ShowInterstitial(Action onShown, Action onClick, Action onContinue)
        {
            // SHOW_REQUESTED and SHOWING have no case, so a show request while one is already
            // running is ignored without a log.
            switch (_interstitialState)
            {
                case EAdState.NOT_READY:
                case EAdState.PREPARING:
                    UnityEngine.Debug.LogError(LOG_TAG + "ShowInterstitial failed; not ready");
                    break;

                case EAdState.READY:
                    {
                        _interstitialState = EAdState.SHOW_REQUESTED;
                        // The originals are copied first because the lambdas capture the variables
                        // onShown and onContinue, which are reassigned below. Without the copies,
                        // each wrapper would call itself endlessly.
                        var origOnShown = onShown;
                        var origOnContinue = onContinue;
                        onShown = () =>
                                      {
                                          _interstitialState = EAdState.SHOWING;
                                          if (origOnShown != null)
                                              origOnShown();
                                      };
                        // Returns to READY rather than to a not-ready state, so the same fake
                        // interstitial can be shown again without preparing.
                        onContinue = () =>
                                         {
                                             _interstitialState = EAdState.READY;
                                             if (origOnContinue != null)
                                                 origOnContinue();
                                         };

                        StartCoroutine(OpenFakeAdsApp("interstitial", onShown, onContinue));
                        break;
                    }
            }
        }

        public void ShowBanner(Action onShown, Action onClick)
        {
            switch (_bannerState)
            {
                case EAdState.NOT_READY:
                case EAdState.PREPARING:
                    UnityEngine.Debug.LogError(LOG_TAG + "ShowBanner failed; not ready");
                    break;

                case EAdState.READY:
                    // Unlike the other types, the banner skips SHOW_REQUESTED and launches no
                    // process; OnGUI starts drawing it on its next pass.
                    _bannerState = EAdState.SHOWING;
                    _onBannerClick = onClick;
                    break;

                // Showing an already requested or visible banner only swaps the click callback
                // that OnGUI invokes.
                case EAdState.SHOW_REQUESTED:
                case EAdState.SHOWING:
                    _onBannerClick = onClick;
                    break;
            }
        }

        public void HideBanner()
        {
            // Sets READY whatever the current state. This stops OnGUI drawing the banner and lets
            // the next ShowBanner pass its READY case.
            _bannerState = EAdState.READY;
        }

        public void ShowRewardVideo(Action onShown, Action onClick, Action onContinue, Action onComplete)
        {
            switch (_rewardVideoState)
            {
                case EAdState.NOT_READY:
                case EAdState.PREPARING:
                    UnityEngine.Debug.LogError(LOG_TAG + "ShowRewardVideo failed; not ready");
                    break;

                case EAdState.READY:
                    {
                        _rewardVideoState = EAdState.SHOW_REQUESTED;
                        var origOnShown = onShown;
                        var origOnContinue = onContinue;
                        onShown = () =>
                                      {
                                          _rewardVideoState = EAdState.SHOWING;
                                          if (origOnShown != null)
                                              origOnShown();
                                      };
                        onContinue = () =>
                                         {
                                             _rewardVideoState = EAdState.READY;
                                             if (origOnContinue != null)
                                                 origOnContinue();
                                         };

                        // Closing the fake app is the only end path. It runs the continue wrapper
                        // (state back to READY) and then onComplete, so every closed reward video
                        // counts as completed.
                        StartCoroutine(OpenFakeAdsApp("rewardVideo", onShown, () =>
                                                                                  {
                                                                                      if (onContinue != null)
                                                                                          onContinue();
                                                                                      if (onComplete != null)
                                                                                          onComplete();
                                                                                  }));
                        break;
                    }
            }
        }

        #endregion


        #region Utility Functions

        IEnumerator PrepareInterstitialInt(Action onReady)
        {
            _interstitialState = EAdState.PREPARING;

            // WaitForSeconds uses scaled time, so while Time.timeScale is 0 the state stays
            // PREPARING.
            yield return new WaitForSeconds(_adPrepareTime);

            _interstitialState = EAdState.READY;

            if (onReady != null)
                onReady();
        }

        IEnumerator PrepareBannerInt(Action onReady)
        {
            _bannerState = EAdState.PREPARING;

            yield return new WaitForSeconds(_adPrepareTime);

            _bannerState = EAdState.READY;

            if (onReady != null)
                onReady();
        }

        IEnumerator PrepareRewardVideoInt(Action onReady)
        {
            _rewardVideoState = EAdState.PREPARING;

            yield return new WaitForSeconds(_adPrepareTime);

            _rewardVideoState = EAdState.READY;

            if (onReady != null)
                onReady();
        }
        
        IEnumerator OpenFakeAdsApp(string arg, Action onOpened, Action onClosed)
        {
            var proc = new Process();
            // Only the macOS editor uses the Mac path; every other platform falls to the Windows
            // path. Both paths are relative, so they resolve against the process working
            // directory.
            proc.StartInfo.FileName = Application.platform == RuntimePlatform.OSXEditor ? MAC_APP_PATH : WINDOWS_APP_PATH;
            proc.StartInfo.Arguments = arg;
            proc.StartInfo.UseShellExecute = true;
            proc.StartInfo.RedirectStandardOutput = false;
            proc.StartInfo.RedirectStandardError = false;
            proc.StartInfo.CreateNoWindow = false;

            UnityEngine.Debug.Log(LOG_TAG + "Opening Fake Ads App: " + WINDOWS_APP_PATH);
            
            // If Start throws, the coroutine ends here and neither callback runs, which leaves the
            // ad in SHOW_REQUESTED.
            proc.Start();

            // Runs right after the process starts, not when its window appears. For interstitials
            // and reward videos, this is what moves the state to SHOWING.
            if (onOpened != null)
                onOpened();

            // wait until it closes
            yield return new WaitUntil(() => proc.HasExited);

            // The exit code is only logged; any exit, whatever its code, goes on to onClosed.
            UnityEngine.Debug.Log(LOG_TAG + "Fake Ads App Closed: " + proc.ExitCode);


            if (onClosed != null)
                onClosed();
        }
        #endregion
    }
}
