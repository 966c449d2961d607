/*
 * Keeps one static speed boost countdown in seconds, which raises monster speed and damage
 * multipliers while it is positive. AddToDuration extends it and grants a one-time prize when the
 * total crosses 1, 3 or 5 pips. It then caps the total at _pDoubleGoldMaxTime and shows the reward
 * banner. Update counts it down, writes the multipliers into GlobalDefines and fires
 * _OnSpeedBoostEnd when an added boost runs out. The remaining time and a timestamp go to
 * PlayerPrefs on pause, quit and destroy. They are read back on Awake and on resume, with the
 * elapsed wall time subtracted.
 */
using System;
using System.Collections.Generic;
using PrinoLix;
using PrinoLix.Ads;
using PrinoLix.Commands;
using GameDefines;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public class SpeedBoostController : MonoBehaviour
{
    /// <summary>
    /// The set of prizes that SetAllPrizesUnclaimed resets together.
    /// </summary>
    private static readonly Screen_SpeedMultiplierBuff.eRewardType[] PRIZE_IDS = {
        Screen_SpeedMultiplierBuff.eRewardType.SMALL,
        Screen_SpeedMultiplierBuff.eRewardType.MEDIUM,
        Screen_SpeedMultiplierBuff.eRewardType.LARGE };
    public const int NUM_PREMIUM_CRATES_MED_PRIZE = 4;
    public const int NUM_PREMIUM_CRATES_LARGE_PRIZE = 1;

    private const string SAVE_KEY_SPEED_BOOST_DURATION = "SBD_";
    private const string SAVE_KEY_SPEED_BOOST_PREV_TIME = "SBPT_";
    private const string SAVE_KEY_SPEED_BOOST_PRIZE_CLAIMED = "SBPC_";

    private const int LEVEL_PRIZE_SMALL = 1;
    private const int LEVEL_PRIZE_MED = 3;
    private const int LEVEL_PRIZE_LARGE = 5;

    private static SpeedBoostController _instance;

    private static readonly Dictionary<Screen_SpeedMultiplierBuff.eRewardType, bool> _isPrizeClaimed =
        new Dictionary<Screen_SpeedMultiplierBuff.eRewardType, bool>();

    /// <summary>
    /// Static, so every instance shares one countdown; Awake still reloads it from PlayerPrefs for
    /// each new instance.
    /// </summary>
    private static float _speedBoostDuration;

    public static event Action _OnSpeedBoostUpdate;
    public static event Action _OnSpeedBoostEnd;
    public static event Action<Screen_SpeedMultiplierBuff.eRewardType> _OnPrizeClaimedStateChanged;

    public static bool _pIsSpeedBoostAllowed
    {
        get
        {
            return GameFeaturePermissions.CheckPermission(eFeature.GOLD_FRUIT);
        }
    }

    public static bool _pIsSpeedBoostActive
    {
        get { return _speedBoostDuration > 0; }
    }

    public static float _pSpeedBoostDuration
    {
        get { return _speedBoostDuration; }
    }

    /// <summary>
    /// The fraction of the cap, for example 150 seconds left of a 600 second cap gives 0.25; 0 when
    /// GameData is missing.
    /// </summary>
    public static float _pSpeedBoostDurationNorm
    {
        get
        {
            if (GameData._pInstance == null)
            {
                return 0f;
            }

            return Mathf.Clamp01(_speedBoostDuration / GameData._pInstance._pDoubleGoldMaxTime);
        }
    }

    /// <summary>
    /// Set by AddToDuration and cleared by Update, so _OnSpeedBoostEnd fires once per added run; a
    /// duration restored from PlayerPrefs does not set it.
    /// </summary>
    private bool _isActve;
    /// <summary>
    /// Records whether the last pause came while a full-screen ad was showing, so the resume that
    /// follows skips reloading from PlayerPrefs.
    /// </summary>
    private bool _isPausingForAd;

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }

        CheckDurationPrevSession();
    }

    void Update()
    {
        //if there is active speed boost
        if (_speedBoostDuration > 0)
        {
            // Can dip slightly below zero on the last frame. Everything below treats any value at
            // or below zero as ended, and on that frame the prize flags are reset.
            _speedBoostDuration -= Time.deltaTime;
            CheckSetAllPrizesUnclaimed();
        }

        // The multipliers fall back to 1 when no boost is active, and are rewritten every frame.
        GameDefines.GlobalDefines._multiplierSpeedMonsters = _speedBoostDuration > 0 ? SpeedMultiplier() : 1;
        GameDefines.GlobalDefines._multiplierDamageMonsters = _speedBoostDuration > 0 ? DamageMultiplier() : 1;

        if (_speedBoostDuration <= 0f)
        {
            if (_isActve)
            {
                _isActve = false;
                if (_OnSpeedBoostEnd != null)
                {
                    _OnSpeedBoostEnd();
                }
            }
        }
    }

    void OnApplicationQuit()
    {
        PrepareForSessionEnd();
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Sampled before saving; on resume, a pause caused by an ad keeps the in-memory
            // duration instead of reloading it.
            _isPausingForAd = AdFacade._pInstance != null && AdFacade._pInstance._pIsShowingFullScreenAd;
            PrepareForSessionEnd();
        }
        else
        {
            if (!_isPausingForAd)
            {
                // Reloads the saved duration and subtracts the wall time spent away, so time in
                // the background counts against the boost.
                CheckDurationPrevSession();
            }
        }
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }

        PrepareForSessionEnd();
    }

    public static void AddToDuration(float manualDelta, eEventReasonNomCreate paymentMethod1, eEventCurrencyType paymentMethod2)
    {
        if (GameData._pInstance == null)
        {
            return;
        }

        _instance._isActve = true;

        // The old value lets CheckAndRewardPrizes see which thresholds this addition crossed.
        float wasValue = _speedBoostDuration;
        // A zero or negative manualDelta adds one pip, GameData._pDoubleGoldSecondsPerPip.
        _speedBoostDuration += manualDelta > 0
            ? manualDelta
            : GameData._pInstance._pDoubleGoldSecondsPerPip;

        // Prizes are tested against the total before the cap below is applied.
        CheckAndRewardPrizes(wasValue, _speedBoostDuration, paymentMethod1, paymentMethod2);
        if (_speedBoostDuration > GameData._pInstance._pDoubleGoldMaxTime)
        {
            _speedBoostDuration = GameData._pInstance._pDoubleGoldMaxTime;
        }

        ShowBannerScreen();

        if (_OnSpeedBoostUpdate != null)
        {
            _OnSpeedBoostUpdate();
        }
    }

    private static void ShowBannerScreen()
    {
        if (ScreenRewardBanner._pInstance != null)
        {
            if (!ScreenRewardBanner._pInstance._pIsShowing)
            {
                // Shown only when hidden, but SetupRewardBanner runs either way, so a visible
                // banner is refreshed too.
                Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenRewardBanner._pInstance);
            }

            ScreenRewardBanner._pInstance.SetupRewardBanner(ScreenRewardBanner.eBannerType.COINS);
        }
    }

    private static void CheckAndRewardPrizes(float wasValue, float isValue, eEventReasonNomCreate paymentMethod1, eEventCurrencyType paymentMethod2)
    {
        if (GameData._pInstance == null ||
            DailyRewardManager._pInstance == null ||
            ControllerEarningsPerSecond._pInstance == null)
        {
            return;
        }

        // Only the largest crossed, unclaimed prize is granted per call. For example, with 60
        // second pips, going from 50 to 300 misses the strict 300 bound, grants MEDIUM at 180, and
        // skips SMALL even though 60 was crossed too.
        float goldToRewardMax = GameData._pInstance._pDoubleGoldSecondsPerPip;

        if (wasValue <= LEVEL_PRIZE_LARGE * goldToRewardMax &&
            isValue > LEVEL_PRIZE_LARGE * goldToRewardMax &&
            !IsPrizeClaimed(Screen_SpeedMultiplierBuff.eRewardType.LARGE))
        {
            if (MergeManager._pInstance != null)
            {
                MergeManager._pInstance.GiveCrates(NUM_PREMIUM_CRATES_LARGE_PRIZE,
                    MergeSlot.eGiftType.MEGA,
                    paymentMethod1,
                    eEventPlacementNewNom.SPEED);
            }

            // Marking the prize claimed is not done here; that happens through the public
            // SetPrizeClaimed.
            ShowClaimPrizePopup(Screen_SpeedMultiplierBuff.eRewardType.LARGE, NUM_PREMIUM_CRATES_LARGE_PRIZE, paymentMethod2);
        }
        else if (
            wasValue <= LEVEL_PRIZE_MED * goldToRewardMax &&
            isValue > LEVEL_PRIZE_MED * goldToRewardMax &&
            !IsPrizeClaimed(Screen_SpeedMultiplierBuff.eRewardType.MEDIUM))
        {
            if (MergeManager._pInstance != null)
            {
                MergeManager._pInstance.GiveCrates(NUM_PREMIUM_CRATES_MED_PRIZE,
                    MergeSlot.eGiftType.PREMIUM,
                    paymentMethod1,
                    eEventPlacementNewNom.SPEED);
            }

            ShowClaimPrizePopup(Screen_SpeedMultiplierBuff.eRewardType.MEDIUM, NUM_PREMIUM_CRATES_MED_PRIZE, paymentMethod2);
        }
        else if (
            wasValue <= LEVEL_PRIZE_SMALL * goldToRewardMax &&
            isValue > LEVEL_PRIZE_SMALL * goldToRewardMax &&
            !IsPrizeClaimed(Screen_SpeedMultiplierBuff.eRewardType.SMALL))
        {
            // The small prize is gold worth _pLargeGoldRewardMins minutes of earnings rather than
            // crates.
            double rewardAmount = ControllerEarningsPerSecond._pInstance
                .GetGoldFromTotalMinutes(GameData._pInstance._pLargeGoldRewardMins);

            ShowClaimPrizePopup(Screen_SpeedMultiplierBuff.eRewardType.SMALL, rewardAmount, paymentMethod2);
        }
    }

    public static float SpeedMultiplier()
    {
        if (GameData._pInstance != null)
        {
            return GameData._pInstance._pSpeedBoostMultiplier;
        }

        return 1;
    }

    public static float DamageMultiplier()
    {
        if (GameData._pInstance != null)
        {
            return GameData._pInstance._pDamageMultiplier;
        }

        return 1;
    }

    private void CheckDurationPrevSession()
    {
        //If there is saved duration from previous session
        if (PlayerPrefs.HasKey(SAVE_KEY_SPEED_BOOST_DURATION))
        {
            _speedBoostDuration = PlayerPrefs.GetFloat(SAVE_KEY_SPEED_BOOST_DURATION);
        }
        else
        {
            _speedBoostDuration = 0;
        }

        //If there is previous time saved
        DateTime savedTime;
        // Without a readable timestamp, the saved duration is used as is, with no elapsed time
        // subtracted.
        if (PlayerPrefs.HasKey(SAVE_KEY_SPEED_BOOST_PREV_TIME) && DateTime.TryParse(PlayerPrefs.GetString(SAVE_KEY_SPEED_BOOST_PREV_TIME), out savedTime))
        {
            DateTime timeNow = InternetTime._pFallbackNow;
            // A saved time later than now drops the boost entirely.
            if (savedTime > timeNow)
            {
                _speedBoostDuration = 0;
            }
            else
            {
                // For example, 120 seconds saved and 50 seconds elapsed leave 70; more than 120
                // elapsed is clamped to 0 below.
                _speedBoostDuration -= (float)timeNow.Subtract(savedTime).TotalSeconds;
            }

            if (_speedBoostDuration < 0)
            {
                _speedBoostDuration = 0;
            }

            CheckSetAllPrizesUnclaimed();
        }
    }

    private void PrepareForSessionEnd()
    {
        PlayerPrefs.SetFloat(SAVE_KEY_SPEED_BOOST_DURATION, _speedBoostDuration);
        // Written in DateTime's default string form, which CheckDurationPrevSession reads back
        // with DateTime.TryParse.
        PlayerPrefs.SetString(SAVE_KEY_SPEED_BOOST_PREV_TIME, InternetTime._pFallbackNow.ToString());
        PlayerPrefs.Save();
    }

    public static bool IsPrizeClaimed(Screen_SpeedMultiplierBuff.eRewardType prizeId)
    {
        // Loads each flag from PlayerPrefs on its first query, keyed by the prefix plus the enum
        // name; later reads use the cache.
        if (!_isPrizeClaimed.ContainsKey(prizeId))
        {
            _isPrizeClaimed.Add(prizeId,
                PlayerPrefs.GetInt(SAVE_KEY_SPEED_BOOST_PRIZE_CLAIMED + prizeId, 0) != 0);
        }

        return _isPrizeClaimed[prizeId];
    }

    public static void SetPrizeClaimed(Screen_SpeedMultiplierBuff.eRewardType prizeId)
    {
        SetPrizeClaimed(prizeId, true);
    }

    private static void SetPrizeClaimed(Screen_SpeedMultiplierBuff.eRewardType prizeId, bool isClaimed)
    {
        bool wasClaimed = IsPrizeClaimed(prizeId);
        // Unchanged states return early, so the PlayerPrefs write and _OnPrizeClaimedStateChanged
        // happen only on a real change.
        if (isClaimed == wasClaimed)
        {
            return;
        }

        _isPrizeClaimed[prizeId] = isClaimed;
        PlayerPrefs.SetInt(SAVE_KEY_SPEED_BOOST_PRIZE_CLAIMED + prizeId, isClaimed ? 1 : 0);

        if (_OnPrizeClaimedStateChanged != null)
        {
            _OnPrizeClaimedStateChanged(prizeId);
        }
    }

    private static void SetAllPrizesUnclaimed()
    {
        foreach (Screen_SpeedMultiplierBuff.eRewardType prizeId in PRIZE_IDS)
        {
            SetPrizeClaimed(prizeId, false);
        }
    }

    private static void CheckSetAllPrizesUnclaimed()
    {
        if (_speedBoostDuration <= 0)
        {
            SetAllPrizesUnclaimed();
        }
    }

    private static void ShowClaimPrizePopup(Screen_SpeedMultiplierBuff.eRewardType prizeId, double amount, eEventCurrencyType paymentMethod)
    {
        if (Screen_SpeedMultiplierBuff._pInstance == null)
        {
            return;
        }

        // If the popup is already up, the rewards go straight into it. Otherwise an open premium
        // shop is closed first, and the rewards are created in the callback passed to
        // ShowPopupOverlay.
        if (Screen_SpeedMultiplierBuff._pInstance._pIsShowing)
        {
            Screen_SpeedMultiplierBuff._pInstance.CreateUIRewards(prizeId, amount, paymentMethod);
            return;
        }

        if (Screen_PremiumShop._pInstance != null &&
            Screen_PremiumShop._pInstance._pIsShowing)
        {
            Screen_PremiumShop._pInstance.EndFlow();
        }

        Facades<ScreenFacade>.Instance.ShowPopupOverlay(
            Screen_SpeedMultiplierBuff._pInstance,
            () =>
            {
                Screen_SpeedMultiplierBuff._pInstance.CreateUIRewards(prizeId, amount, paymentMethod);
            });
    }
}
