/*
 * Links one UI button to reward-video ads and to analytics. The owner reports when the button
 * appears, disappears, is pressed or is passed over by another user action, and a press yields at
 * most one EShowAdResult callback. Every instance shares one static ad handler and one static
 * analytics handler. The expected order is Setup or inspector values, then Initialize, then
 * OnButtonShown, then presses or other actions, and finally OnButtonGone, which reports the last
 * action. A press count is stored per button id in PlayerPrefs, and in FTUE mode the first press
 * is rewarded without an ad.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace PrinoLix.Ads
{
    [RequireComponent(typeof(Button))]
    public class RewardVideoAdButtonHelper : MonoBehaviour
    {
        public enum EShowAdResult
        {
            NULL,
            REWARDED,
            NOT_REWARDED,
            NOT_READY,
            BUSY,
            ERROR
        }

        public enum EAnalyticsUserAction
        {
            NONE,
            PRESS,
            OTHER
        }

        public interface IAnalyticsEventHandler
        {
            void OnRewardVideoAdButtonShown(RewardVideoAdButtonHelper button);
            void OnRewardVideoAdButtonGone(RewardVideoAdButtonHelper button, EAnalyticsUserAction userAction, string otherUserActionId = null);
            void OnRewardVideoAdStarted(RewardVideoAdButtonHelper button);
            void OnRewardVideoAdRewarded(RewardVideoAdButtonHelper button);
            void OnRewardVideoAdComplete(RewardVideoAdButtonHelper button, bool wasRewarded);
        }

        /// <summary>
        /// The helper treats the returned bool as "the ad started", onContinue as the end of the
        /// show, and onComplete as the reward being earned.
        /// </summary>
        public interface IRewardVideoAdHandler
        {
            bool _pIsRewardVideoAdReady { get; }
            bool ShowRewardVideoAd(Action onShown, Action onContinue, Action onComplete);
        }

        #region Consts

        const string LOG_TAG = "[RewardVideoAdButtonHelper] ";

        #endregion


        #region Serialised Fields

        [SerializeField]
        string _rvAdButtonId = null;

        [SerializeField]
        bool _useFTUEMode = false;

        [SerializeField]
        string _analyticsId = null;

        #endregion


        #region Public Properties

        public Button _pButton { get; private set; }

        public string _pRewardVideoAdButtonId { get { return _rvAdButtonId; } }

        /// <summary>
        /// True only while FTUE mode is enabled and no press has yet been recorded for this id.
        /// </summary>
        public bool _pIsFTUEMode { get { return _useFTUEMode && _pPressedCount == 0; } }

        public string _pAnalyticsId { get { return _analyticsId; } }

        public static bool _pIsRewardVideoAdReady { get { return _sRewardVideoAdHandler != null && _sRewardVideoAdHandler._pIsRewardVideoAdReady; } }

        #endregion


        #region Private Vars

        /// <summary>
        /// True between OnButtonShown and OnButtonGone; presses and other actions outside that
        /// window are rejected or ignored.
        /// </summary>
        bool _isShowingButton = false;

        int _pressedCount = 0;

        /// <summary>
        /// Holds the last action while the button is shown; it is reset to NONE on each
        /// OnButtonShown and reported by OnButtonGone.
        /// </summary>
        EAnalyticsUserAction _userAction = EAnalyticsUserAction.NONE;

        string _otherUserActionId = null;

        /// <summary>
        /// True from a started ad until its continue callback; presses in between get BUSY.
        /// </summary>
        bool _isShowingAd = false;

        /// <summary>
        /// Callback for the current press, cleared as it is delivered.
        /// </summary>
        Action<EShowAdResult> _onNextResult = null;

        /// <summary>
        /// Set by the ad's complete callback; when the ad continues, it decides between REWARDED
        /// and NOT_REWARDED.
        /// </summary>
        bool _giveRewardOnComplete = false;

        #endregion


        #region Private Static Vars

        /// <summary>
        /// Static, so setting a new handler replaces it for every button at once.
        /// </summary>
        static IRewardVideoAdHandler _sRewardVideoAdHandler = null;

        static IAnalyticsEventHandler _sAnalyticsEventHandler = null;

        #endregion


        #region Private Properties

        string _pLogTag { get { return "[RewardVideoAdButtonHelper (" + _rvAdButtonId + ")] "; } }

        /// <summary>
        /// Setting goes through SetPressedCount, which writes the value to PlayerPrefs.
        /// </summary>
        int _pPressedCount { get { return _pressedCount; } set { SetPressedCount(value); } }

        #endregion


        #region Functions

        //static
        public static void SetRewardVideoAdHandler(IRewardVideoAdHandler handler)
        {
            _sRewardVideoAdHandler = handler;
        }

        public static void SetAnalyticsEventHandler(IAnalyticsEventHandler eventHandler)
        {
            _sAnalyticsEventHandler = eventHandler;
        }

        //non-static
        public void Setup(string rvAdButtonId, bool useFTUEMode = false, string analyticsId = null)
        {
            // Must run before Initialize, since the id forms the PlayerPrefs key the count is
            // loaded from.
            _rvAdButtonId = rvAdButtonId;
            _useFTUEMode = useFTUEMode;
            _analyticsId = analyticsId;
        }

        /// <summary>
        /// Must be called before _pButton is read; it also loads the saved press count for the
        /// current id.
        /// </summary>
        public void Initialize()
        {
            Debug.Log(_pLogTag + "Initialize");

            _pButton = GetComponent<Button>();

            InitPressedCount();
        }

        public void OnButtonShown()
        {
            Debug.Log(_pLogTag + "OnButtonShown");

            // A repeated call is logged but still fires the shown event again and resets the
            // tracked user action.
            if (_isShowingButton)
            {
                Debug.LogError(_pLogTag + "OnButtonShown: Button already marked as shown");
            }

            _isShowingButton = true;
            FireRewardVideoAdButtonShownEvent();

            _userAction = EAnalyticsUserAction.NONE;
            _otherUserActionId = null;
        }

        public void OnButtonGone()
        {
            // Ignored unless the button is shown, so the gone event fires once per shown period.
            if (!_isShowingButton)
                return;

            Debug.Log(_pLogTag + "OnButtonGone");
            _isShowingButton = false;
            FireRewardVideoAdButtonGoneEvent(_userAction, _otherUserActionId);
        }

        public bool OnButtonPressed(Action<EShowAdResult> onResult)
        {
            Debug.Log(_pLogTag + "OnButtonPressed");

            // These early results go straight to onResult and leave any pending _onNextResult from
            // an earlier press untouched.
            if (!_isShowingButton)
            {
                Debug.LogError(_pLogTag + "OnButtonPressed: Button not marked as shown");
                if (onResult != null)
                    onResult(EShowAdResult.ERROR);
                return false;
            }

            if (_isShowingAd)
            {
                if (onResult != null)
                    onResult(EShowAdResult.BUSY);
                return false;
            }

            _userAction = EAnalyticsUserAction.PRESS;

            // Stored before either path runs, because both paths report through OnResult.
            _onNextResult = onResult;

            bool isShowing;
            if (_pIsFTUEMode)
            {
                // Reported synchronously before the count is incremented, so _pIsFTUEMode is still
                // true inside onResult.
                OnResult(EShowAdResult.REWARDED);
                isShowing = false;
            }
            else
            {
                isShowing = ShowRewardVideoAd();
            }

            // Counted whatever the outcome, including NOT_READY and ERROR. With FTUE enabled, the
            // first press ends FTUE mode.
            _pPressedCount++;

            return isShowing;
        }

        public void OnOtherUserAction(string actionId)
        {
            if (!_isShowingButton)
                return;

            Debug.Log(_pLogTag + "OnOtherUserAction: " + actionId);

            // A later press overrides this with PRESS, and a later other action replaces the id;
            // OnButtonGone reports whichever came last.
            _userAction = EAnalyticsUserAction.OTHER;
            _otherUserActionId = actionId;
        }

        #endregion


        #region Private Functions

        void InitPressedCount()
        {
            // The in-memory count is the default, so with no saved value the count stays as it was
            // (0 on a fresh instance).
            _pressedCount = PlayerPrefs.GetInt("RVABC_" + _rvAdButtonId, _pressedCount);
            OnFTUEModeChanged();
        }

        void SetPressedCount(int newCount)
        {
            // An unchanged count skips the PlayerPrefs write and the FTUE check.
            if (_pressedCount == newCount)
                return;

            bool wasFTUE = _pIsFTUEMode;

            _pressedCount = newCount;
            PlayerPrefs.SetInt("RVABC_" + _rvAdButtonId, _pressedCount);

            if (_pIsFTUEMode != wasFTUE)
            {
                OnFTUEModeChanged();
            }
        }

        void OnFTUEModeChanged()
        {

        }

        bool ShowRewardVideoAd()
        {
            if (_sRewardVideoAdHandler == null)
            {
                OnResult(EShowAdResult.ERROR);
                return false;
            }

            if (!_pIsRewardVideoAdReady)
            {
                OnResult(EShowAdResult.NOT_READY);
                return false;
            }

            // Both flags are set before the handler is called. This stops a reward from an earlier
            // show carrying over, and callbacks fired during the call see the busy state.
            _isShowingAd = true;
            _giveRewardOnComplete = false;

            // On a false return, the busy flag is cleared here and ERROR is reported instead of
            // waiting for callbacks.
            if (!ShowRewardVideoAd(OnRewardAdShown, OnRewardAdContinue, OnRewardAdComplete))
            {
                _isShowingAd = false;
                OnResult(EShowAdResult.ERROR);
                return false;
            }

            return true;
        }

        static bool ShowRewardVideoAd(Action onShown, Action onContinue, Action onComplete)
        {
            return _sRewardVideoAdHandler != null && _sRewardVideoAdHandler.ShowRewardVideoAd(onShown, onContinue, onComplete);
        }

        /// <summary>
        /// Example: if the handler calls onComplete and then onContinue, the result is REWARDED;
        /// with only onContinue, it is NOT_REWARDED. The analytics complete event fires before the
        /// result callback.
        /// </summary>
        void Complete()
        {
            FireRewardVideoAdCompleteEvent(_giveRewardOnComplete);
            OnResult(_giveRewardOnComplete ? EShowAdResult.REWARDED : EShowAdResult.NOT_REWARDED);
        }

        void OnResult(EShowAdResult result)
        {
            if (_onNextResult != null)
            {
                // Cleared before invoking, so each result is delivered once, and a new press made
                // from inside the callback keeps its own stored callback.
                Action<EShowAdResult> currentOnResult = _onNextResult;
                _onNextResult = null;
                currentOnResult(result);
            }
        }

        #endregion


        #region Reward Ad Callback Methods

        void OnRewardAdShown()
        {
            Debug.Log(_pLogTag + "OnRewardAdShown");
            FireRewardVideoAdStartedEvent();
        }

        void OnRewardAdContinue()
        {
            Debug.Log(_pLogTag + "OnRewardAdContinue");
            // The busy flag is cleared before Complete, so the result callback can press the
            // button again.
            _isShowingAd = false;
            Complete();
        }

        void OnRewardAdComplete()
        {
            Debug.Log(_pLogTag + "OnRewardAdComplete");
            // If this arrives after OnRewardAdContinue, the result has already gone out as
            // NOT_REWARDED, but the rewarded analytics event still fires.
            _giveRewardOnComplete = true;
            FireRewardVideoAdRewardedEvent();
        }

        #endregion


        #region Analytics Events

        void FireRewardVideoAdButtonShownEvent()
        {
            if (_sAnalyticsEventHandler != null)
                _sAnalyticsEventHandler.OnRewardVideoAdButtonShown(this);
        }

        void FireRewardVideoAdButtonGoneEvent(EAnalyticsUserAction userAction, string otherUserActionId = null)
        {
            if (_sAnalyticsEventHandler != null)
                _sAnalyticsEventHandler.OnRewardVideoAdButtonGone(this, userAction, otherUserActionId);
        }

        void FireRewardVideoAdStartedEvent()
        {
            if (_sAnalyticsEventHandler != null)
                _sAnalyticsEventHandler.OnRewardVideoAdStarted(this);
        }

        void FireRewardVideoAdRewardedEvent()
        {
            if (_sAnalyticsEventHandler != null)
                _sAnalyticsEventHandler.OnRewardVideoAdRewarded(this);
        }

        void FireRewardVideoAdCompleteEvent(bool wasRewarded)
        {
            if (_sAnalyticsEventHandler != null)
                _sAnalyticsEventHandler.OnRewardVideoAdComplete(this, wasRewarded);
        }

        #endregion
    }
}
