/*
 * Keeps one controller per ad type (interstitial, banner, reward video) and routes traffic between
 * a subclass and those controllers. Awake creates the three controllers and a lookup keyed by
 * EAdType. A subclass then plugs its SDK calls into the controllers through the write-only
 * delegate properties. It also forwards SDK events into the On...Ad... handlers and exposes the
 * Prepare, Show and Hide helpers and GetAdState to its callers. Requests and events all pass
 * through a controller, so the controller's state is what GetAdState and the debug menu report.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PrinoLix.Ads
{
    /// <summary>
    /// Base class for the PrinoLix ad system implementations.
    /// </summary>
    public class AdSystemBase : MonoBehaviour
    {
        #region Consts

        const string LOG_TAG = "[AdSystemBase] ";

        #endregion


        #region Private Vars

        /// <summary>
        /// Null until Awake runs, so nothing that touches these may run before base Awake.
        /// </summary>
        InterstitialAdController _interstitialAdController;
        BannerAdController _bannerAdController;
        RewardVideoAdController _rewardVideoAdController;

        /// <summary>
        /// Maps each of the three EAdType values to the same objects held in the typed fields.
        /// State changed through one is seen through the other.
        /// </summary>
        Dictionary<EAdType, AdControllerBase> _adControllers;
        
        #endregion


        #region Protected Properties

        /// <summary>
        /// These setters store a subclass's SDK callbacks in the matching controller. They
        /// dereference the controller fields, so they may only be set after base Awake; before that
        /// they throw a NullReferenceException.
        /// </summary>
        protected Func<bool> _pInterstitialAdReady
        {
            set { _interstitialAdController._pAdReady = value; }
        }

        protected Action _pPrepareInterstitialAd
        {
            set { _interstitialAdController._pPrepareAd = value; }
        }

        protected Action _pShowInterstitialAd
        {
            set { _interstitialAdController._pShowAd = value; }
        }

        protected Action _pPrepareBannerAd
        {
            set { _bannerAdController._pPrepareAd = value; }
        }

        protected Action _pShowBannerAd
        {
            set { _bannerAdController._pShowAd = value; }
        }

        protected Action _pHideBannerAd
        {
            set { _bannerAdController._pHideBanner = value; }
        }

        protected Func<bool> _pRewardVideoAdReady
        {
            set { _rewardVideoAdController._pAdReady = value; }
        }

        protected Action _pPrepareRewardVideoAd
        {
            set { _rewardVideoAdController._pPrepareAd = value; }
        }

        protected Action _pShowRewardVideoAd
        {
            set { _rewardVideoAdController._pShowAd = value; }
        }

        #endregion


        #region Unity Methods

        #pragma warning disable 108, 114
        /// <summary>
        /// A subclass that overrides Awake must call this first, before it sets any of the delegate
        /// properties above.
        /// </summary>
        protected virtual void Awake()
        {
            _interstitialAdController = new InterstitialAdController();
            _bannerAdController = new BannerAdController();
            _rewardVideoAdController = new RewardVideoAdController();
            _adControllers = new Dictionary<EAdType, AdControllerBase>()
                                     {
                                         { EAdType.INTERSTITIAL, _interstitialAdController },
                                         { EAdType.BANNER, _bannerAdController },
                                         { EAdType.REWARD_VIDEO, _rewardVideoAdController }
                                     };
        }
        #pragma warning restore 108, 114

        #endregion


        #region Interstitial Ad Event Handlers

        /// <summary>
        /// Entry points for a subclass to call from its SDK callbacks; each one logs and forwards
        /// to the interstitial controller.
        /// </summary>
        protected void OnInterstitialAdReady()
        {
            Debug.Log(LOG_TAG + "OnInterstitialAdReady");
            _interstitialAdController.OnReady();
        }

        protected void OnInterstitialAdShown()
        {
            Debug.Log(LOG_TAG + "OnInterstitialAdShown");
            _interstitialAdController.OnShown();
        }

        protected void OnInterstitialAdClicked()
        {
            Debug.Log(LOG_TAG + "OnInterstitialAdClicked");
            _interstitialAdController.OnClicked();
        }

        protected void OnInterstitialAdClosed()
        {
            Debug.Log(LOG_TAG + "OnInterstitialAdClosed");
            _interstitialAdController.OnClosed();
        }

        protected void OnInterstitialAdError()
        {
            Debug.Log(LOG_TAG + "OnInterstitialAdError");
            _interstitialAdController.OnError();
        }

        #endregion


        #region Banner Ad Event Handlers

        /// <summary>
        /// The banner has no closed handler, unlike the other two ad types.
        /// </summary>
        protected void OnBannerAdReady()
        {
            Debug.Log(LOG_TAG + "OnBannerAdReady");
            _bannerAdController.OnReady();
        }

        protected void OnBannerAdShown()
        {
            Debug.Log(LOG_TAG + "OnBannerAdShown");
            _bannerAdController.OnShown();
        }

        protected void OnBannerAdClicked()
        {
            Debug.Log(LOG_TAG + "OnBannerAdClicked");
            _bannerAdController.OnClicked();
        }

        protected void OnBannerAdError()
        {
            Debug.Log(LOG_TAG + "OnBannerAdError");
            _bannerAdController.OnError();
        }

        #endregion


        #region RewardVideo Ad Event Handlers

        /// <summary>
        /// Reward video has one extra event, completion, on top of the set the other types share.
        /// </summary>
        protected void OnRewardVideoAdCompleted()
        {
            Debug.Log(LOG_TAG + "OnRewardVideoAdCompleted");
            _rewardVideoAdController.OnCompleted();
        }

        protected void OnRewardVideoAdReady()
        {
            Debug.Log(LOG_TAG + "OnRewardVideoAdReady");
            _rewardVideoAdController.OnReady();
        }

        protected void OnRewardVideoAdShown()
        {
            Debug.Log(LOG_TAG + "OnRewardVideoAdShown");
            _rewardVideoAdController.OnShown();
        }

        protected void OnRewardVideoAdClicked()
        {
            Debug.Log(LOG_TAG + "OnRewardVideoAdClicked");
            _rewardVideoAdController.OnClicked();
        }

        protected void OnRewardVideoAdClosed()
        {
            Debug.Log(LOG_TAG + "OnRewardVideoAdClosed");
            _rewardVideoAdController.OnClosed();
        }

        protected void OnRewardVideoAdError()
        {
            Debug.Log(LOG_TAG + "OnRewardVideoAdError");
            _rewardVideoAdController.OnError();
        }

        #endregion


        #region Protected Functions
        
        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for any EAdType value other than the
        /// three registered in Awake.
        /// </summary>
        protected EAdState GetAdState(EAdType adType)
        {
            return _adControllers[adType]._pState;
        }

        protected bool PrepareInterstitial()
        {
            return PrepareAd(EAdType.INTERSTITIAL);
        }

        protected bool PrepareBanner()
        {
            return PrepareAd(EAdType.BANNER);
        }

        protected bool PrepareRewardVideo()
        {
            return PrepareAd(EAdType.REWARD_VIDEO);
        }

        /// <summary>
        /// onContinue is added to the controller's _pOnNextClosed and is also passed to ShowAd in
        /// the error-callback position. The caller's continuation is therefore handed to the
        /// controller for both the close path and the error path.
        /// </summary>
        protected bool ShowInterstitial(Action onShown, Action onClick, Action onContinue)
        {
            _interstitialAdController._pOnNextClosed += onContinue;

            return ShowAd(EAdType.INTERSTITIAL, onShown, onClick, onContinue);
        }

        protected bool ShowBanner(Action onShown, Action onClick)
        {
            return ShowAd(EAdType.BANNER, onShown, onClick, null);
        }

        protected bool HideBanner()
        {
            return _bannerAdController.HideBanner();
        }

        /// <summary>
        /// onContinue is handled the same way as in ShowInterstitial. onComplete is added
        /// separately to the controller's _pOnNextCompleted.
        /// </summary>
        protected bool ShowRewardVideo(Action onShown, Action onClick, Action onContinue, Action onComplete)
        {
            _rewardVideoAdController._pOnNextClosed += onContinue;
            _rewardVideoAdController._pOnNextCompleted += onComplete;

            return ShowAd(EAdType.REWARD_VIDEO, onShown, onClick, onContinue);
        }

        /// <summary>
        /// The text is built inside the lambda, so the three states are read each time the menu
        /// calls it rather than fixed at creation. The extra text from moreTextFunction is added
        /// only when that function is not null.
        /// </summary>
        protected MirevexDebugMenu CreateDebugMenu(string menuName, Func<string> moreTextFunction)
        {
            MirevexDebugMenu debugMenu = new MirevexDebugMenu(menuName);

            debugMenu.AddInfoTextFunction(() =>
            {
                string str = string.Format("interstitialState: {0}\n" +
                                           "bannerState: {1}, \n" +
                                           "rewardVideoState: {2}",
                                           GetAdState(EAdType.INTERSTITIAL),
                                           GetAdState(EAdType.BANNER),
                                           GetAdState(EAdType.REWARD_VIDEO));

                if (moreTextFunction != null)
                {
                    str = str + "\n" + moreTextFunction();
                }

                return str;
            }, true);

            return debugMenu;
        }

        #endregion


        #region Private Functions
        
        /// <summary>
        /// Both callback arguments are null, so a caller of the Prepare helpers gets only the
        /// returned bool and must read GetAdState later for the outcome.
        /// </summary>
        bool PrepareAd(EAdType adType)
        {
            Debug.Log(LOG_TAG + "PrepareAd: " + adType);

            return _adControllers[adType].PrepareAd(null, null);
        }

        /// <summary>
        /// The third argument is the controller's error callback. ShowInterstitial and
        /// ShowRewardVideo pass their onContinue there, and ShowBanner passes null.
        /// </summary>
        bool ShowAd(EAdType adType, Action onShown, Action onClick, Action onError)
        {
            Debug.Log(LOG_TAG + "ShowAd: " + adType);

            return _adControllers[adType].ShowAd(onShown, onClick, onError);
        }
        
        #endregion
    }
}
