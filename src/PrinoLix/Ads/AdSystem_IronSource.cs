/*
 * Implements IAdSystem under the id "IronSource" by forwarding each interface member either to an
 * AdSystemBase helper or to a local method. Initialise and SupportsAdType return false,
 * _pWantActive is false and GetAdNetwork returns null. The state, prepare, show, hide and error
 * members go straight to the base controllers. Of the local SDK-style handlers, only reward-video
 * availability reaches a controller; the others just log. The user age set here feeds only the app
 * key shown in the debug menu.
 */
using UnityEngine;

namespace PrinoLix.Ads
{
    /// <summary>
    /// An AdSystem for IronSource (not implemented).
    /// </summary>
    public class AdSystem_IronSource : AdSystemBase, IAdSystem
    {
        #region Consts

        const string LOG_TAG = "[AdSystem_IronSource] ";

        #endregion


        #region Types

        public enum EBannerSize
        {
            BANNER,
            LARGE,
            RECTANGLE,
            SMART
        }

        #endregion


        #region Serialised Fields

        [SerializeField]
        string _appKeyAndroid = null;

        [SerializeField]
        string _appKey_iOS = null;

        [SerializeField]
        bool _isEnableChildAppKeys = false;

        [SerializeField]
        string _appKeyAndroid_Child = null;

        [SerializeField]
        string _appKey_iOS_Child = null;

        [SerializeField]
        int _maxChildAge;

        [SerializeField]
        EAdType[] _adTypes = null;

        [SerializeField]
        EBannerSize _bannerSize = EBannerSize.BANNER;

        [SerializeField]
        int _bannerPos = 0;

        #endregion


        #region Private Vars

        /// <summary>
        /// Stays -1 until SetUserAge runs, and the child check below compares it as is. An unset
        /// age therefore counts as a child whenever _maxChildAge is -1 or more.
        /// </summary>
        int _userAge = -1;

        #endregion


        #region Private Properties

        /// <summary>
        /// Example: with child keys enabled and _maxChildAge 12, an age of 10 or an unset age (-1)
        /// gives _appKeyAndroid_Child, and an age of 13 gives _appKeyAndroid. With child keys
        /// disabled, the age is ignored.
        /// </summary>
        string _pAppKey
        {
            get
            {
                bool isChildKeyRequired = _userAge <= _maxChildAge;
                bool useChildKey = _isEnableChildAppKeys && isChildKeyRequired;
                return useChildKey ? _appKeyAndroid_Child : _appKeyAndroid;
            }
        }

        #endregion


        #region Unity Methods

        /// <summary>
        /// Must keep calling base.Awake, which creates the controllers that the base delegate
        /// properties write into.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
        }

        void OnEnable()
        {
        }

        void OnDisable()
        {
        }

        void OnApplicationPause(bool pause)
        {
        }

        #endregion


        #region Functions

        /// <summary>
        /// Logs and returns false without invoking onComplete. IAdSystem.Initialise therefore
        /// reports failure, and the caller's completion callback never runs from here.
        /// </summary>
        bool Init(System.Action onComplete)
        {
            Debug.Log(LOG_TAG + "Init");

            return false;
        }

        /// <summary>
        /// The age is only stored; its one reader here is _pAppKey, which the debug menu text uses.
        /// </summary>
        void SetUserAge(int age)
        {
            Debug.Log(LOG_TAG + "SetUserAge: " + age);
            _userAge = age;
        }

        /// <summary>
        /// Only logs; the consent value is not stored anywhere.
        /// </summary>
        void SetPersonalizedAdConsent(bool hasConsent)
        {
            Debug.Log(LOG_TAG + "SetPersonalizedAdConsent: " + hasConsent);
        }

        #endregion


        #region IronSource Event Handlers

        void OnInterstitialAdShowSucceededEvent()
        {
            Debug.Log(LOG_TAG + "OnInterstitialAdShowSucceededEvent");
        }

        #endregion


        #region RewardVideo Ad Event Handlers

        /// <summary>
        /// Only a true value moves the base reward-video controller through OnReady. A false value
        /// is logged and leaves the controller state as it was.
        /// </summary>
        void OnRewardVideoAvailabilityChanged(bool isAvailable)
        {
            Debug.Log(LOG_TAG + "OnRewardVideoAvailabilityChanged: " + isAvailable);
            if (isAvailable)
            {
                OnRewardVideoAdReady();
            }
        }

        void OnRewardVideoAdStarted()
        {
            Debug.Log(LOG_TAG + "OnRewardVideoAdStarted");
        }

        void OnRewardVideoAdEnded()
        {
            Debug.Log(LOG_TAG + "OnRewardVideoAdEnded");
        }

        #endregion


        #region IAdSystem Interface

        string IAdSystem._pAdSystemId
        {
            get { return "IronSource"; }
        }

        bool IAdSystem._pWantActive
        {
            get { return false; }
        }

        bool IAdSystem.Initialise(System.Action onComplete)
        {
            return Init(onComplete);
        }

        void IAdSystem.SetUserAge(int age)
        {
            SetUserAge(age);
        }

        void IAdSystem.SetPersonalizedAdConsent(bool hasConsent)
        {
            SetPersonalizedAdConsent(hasConsent);
        }

        /// <summary>
        /// Returns false for every type, even though the Prepare and Show members below still reach
        /// the base controllers.
        /// </summary>
        bool IAdSystem.SupportsAdType(EAdType adType)
        {
            return false;
        }

        EAdState IAdSystem.GetAdState(EAdType adType)
        {
            return GetAdState(adType);
        }

        string IAdSystem.GetAdNetwork(EAdType adType)
        {
            return null;
        }

        bool IAdSystem.PrepareInterstitial()
        {
            return PrepareInterstitial();
        }

        bool IAdSystem.PrepareBanner()
        {
            return PrepareBanner();
        }

        bool IAdSystem.PrepareRewardVideo()
        {
            return PrepareRewardVideo();
        }

        bool IAdSystem.ShowInterstitial(System.Action onShown, System.Action onClick, System.Action onContinue)
        {
            return ShowInterstitial(onShown, onClick, onContinue);
        }

        bool IAdSystem.ShowBanner(System.Action onShown, System.Action onClick)
        {
            return ShowBanner(onShown, onClick);
        }

        bool IAdSystem.HideBanner()
        {
            return HideBanner();
        }

        bool IAdSystem.ShowRewardVideo(System.Action onShown, System.Action onClick, System.Action onContinue, System.Action onComplete)
        {
            return ShowRewardVideo(onShown, onClick, onContinue, onComplete);
        }

        /// <summary>
        /// Routes to the same base handler a subclass calls for SDK errors, so the interstitial
        /// controller's OnError runs.
        /// </summary>
        void IAdSystem.OnInterstitialError()
        {
            OnInterstitialAdError();
        }

        void IAdSystem.OnRewardVideoError()
        {
            OnRewardVideoAdError();
        }

        /// <summary>
        /// Appends the key chosen by _pAppKey, which is evaluated each time the menu text is built,
        /// so a later SetUserAge is reflected.
        /// </summary>
        MirevexDebugMenu IAdSystem.CreateDebugMenu()
        {
            return CreateDebugMenu("IronSource", () =>
            {
                return "appKey: " + _pAppKey;
            });
        }

        #endregion
    }
}
