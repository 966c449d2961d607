/*
 * Runs a timed reward offer: it holds a claim time, a claim counter that cycles from 0 to 4, and
 * one rare and two common reward types with their amounts. Start only arms a wait. Update then
 * calls HandleSessionStart once, after ControllerFtue reports it has initialised; that call rolls
 * fresh rewards and overwrites them with any values saved in PlayerPrefs. PrepareForSessionEnd
 * writes the state back on pause or quit, but not before that first load, so defaults never
 * replace saved data. InitiateNextClaim moves the claim time forward and rolls new rewards;
 * CalculateRewardCounts turns the chosen types into amounts.
 */
using System.Collections.Generic;
using UnityEngine;
using MirevexCommon;
using PrinoLix;
using PrinoLix.Ads;
using GameDefines;
   
    public class NaturesGiftManager : MirevexMonoSingleton<NaturesGiftManager> 
    {
        #region Member Data
        /// <summary>
        /// PrepareForSessionEnd writes state under these keys and HandleSessionStart reads it back,
        /// so renaming a key drops whatever was saved under the old name.
        /// </summary>
        private const string SAVE_KEY_LAST_SESSION_TIME = "NG_LST";
        private const string SAVE_KEY_NUM_CLAIMS = "NG_NC";
        private const string SAVE_KEY_CLAIM_TIME = "NG_CT";
        private const string SAVE_KEY_SECONDS_LEFT = "NG_SL";
        private const string SAVE_KEY_REWARD_COMMON_1 = "NG_RC1";
        private const string SAVE_KEY_REWARD_COMMON_2 = "NG_RC2";
        private const string SAVE_KEY_REWARD_RARE = "NG_RR";
        private const string SAVE_KEY_REWARD_COMMON_1_COUNT = "NG_RC1C";
        private const string SAVE_KEY_REWARD_COMMON_2_COUNT = "NG_RC2C";
        private const string SAVE_KEY_REWARD_RARE_COUNT = "NG_RRC";
        private const string SAVE_KEY_REWARD_RECALCULATE = "NG_RE";

        /// <summary>
        /// Records, at pause time, whether a full-screen ad caused the pause, so the matching
        /// resume skips HandleSessionStart and does not roll or reload state mid-session.
        /// </summary>
        private bool _isPausingForAd = false;
        /// <summary>
        /// Stays in 0..4 because InitiateNextClaim wraps it to 0 on reaching 5.
        /// </summary>
        private int _numClaims = 0;
        /// <summary>
        /// Both paths of CalculateRewards set this to true, and it is saved and restored as 1 or 0.
        /// </summary>
        private bool _recalculateRewardCounts;
        /// <summary>
        /// The moment the next claim becomes available; every timer value is this minus
        /// InternetTime._pFallbackNow.
        /// </summary>
        private System.DateTime _claimTime;
        #endregion

        #region Properties
        /// <summary>
        /// Negative once the claim time has passed, and 0 before the singleton exists. For example,
        /// a claim time of 10:05:00 with now at 10:04:30 gives 30.
        /// </summary>
        public static float _pSecondsUntilFreeSpin
        {
            get
            {
                if (_pInstance == null) return 0f;
                return (float)(_pInstance._claimTime - PrinoLix.InternetTime._pFallbackNow).TotalSeconds;
            }
        }
        /// <summary>
        /// Formats the same difference as _pSecondsUntilFreeSpin, falling back to a zero span when
        /// either singleton is missing.
        /// </summary>
        public static string _pTimeUntilFreeSpinString 
        {
            get
            {
                if (_pInstance == null) return GameDefines.GlobalDefines.TimeSpanToFormattedString(new System.TimeSpan(0));
                if (GameData._pInstance == null) return GameDefines.GlobalDefines.TimeSpanToFormattedString(new System.TimeSpan(0));
                return GameDefines.GlobalDefines.TimeSpanToFormattedString(_pInstance._claimTime - PrinoLix.InternetTime._pFallbackNow, new Color(0.7f, 0.9f, 1f));
            }
        }

        /// <summary>
        /// With the player-level feature on, only the unlock flag matters. Otherwise
        /// ControllerLevel must exist, and the highest monster index seen plus one must reach
        /// _nommieActiveLevel: index 4 with an active level of 5 gives 5 &gt;= 5, which is true.
        /// GameData._pInstance is read without a check, so it must exist.
        /// </summary>
        public bool _pCanShowNaturesGift 
        {
            get 
            {
                if ( GameData._pInstance._pUsePlayerLevelFeature )
                {
                    if ( !ControllerPlayerLevel._pInstance._pIsFeatureUnlocked_NaturesGift )
                    {
                        return false;
                    }
                    return true;
                }
                else if ( ControllerLevel._pInstance == null )
                {
                    return false;
                }
                // "else" 

                return ( ControllerLevel._pHighestMonsterIndexSeen + 1 ) >= _pParams._nommieActiveLevel;
            }
        }
        public int _pNumClaims
        {
            get{ return _numClaims; }
        }

        public eRewardType _pRewardRare
        {
            get { return _rewardRare; }
        }

        public eRewardType _pRewardCommon1
        {
            get { return _rewardCommon1; }
        }

        public eRewardType _pRewardCommon2
        {
            get { return _rewardCommon2; }
        }

        public double _pRewardRareCount
        {
            get { return _rewardRareCount; }
        }

        public double _pRewardCommon1Count
        {
            get { return _rewardCommon1Count; }
        }

        public double _pRewardCommon2Count
        {
            get { return _rewardCommon2Count; }
        }

        /// <summary>
        /// Null when GameData is missing; the callers in this class dereference it directly, so
        /// they need GameData to be loaded.
        /// </summary>
        private DailyRewardManagerParams _pParams
        {
            get { return GameData._pInstance?._dailyRewardManagerParams; }
        }

        /// <summary>
        /// Values are saved as their int form, so reordering or inserting members changes what
        /// previously saved ints mean. LENGTH only marks the count.
        /// </summary>
        public enum eRewardType
        {
            COINS_SMALL,
            REGULAR_GIFT_SMALL,
            GOLDEN_GIFT_SMALL,
            SPEED_SMALL,
            TIMEWARP_SMALL,
            DUST_SMALL,
            COINS_LARGE,
            REGULAR_GIFT_LARGE,
            GOLDEN_GIFT_LARGE,
            SPEED_LARGE,
            TIMEWARP_LARGE,
            MYSTERY_BOX,
            DUST_LARGE,
            LENGTH
        }

        private eRewardType _rewardRare;
        private eRewardType _rewardCommon1;
        private eRewardType _rewardCommon2;
        private double _rewardRareCount;
        private double _rewardCommon1Count;
        private double _rewardCommon2Count;
        /// <summary>
        /// True from Start until ControllerFtue has initialised; while it is set,
        /// PrepareForSessionEnd saves nothing.
        /// </summary>
        private bool _waitingForFtueManager;
        private List<eRewardType> _rareRewards;
        private List<eRewardType> _commonRewards;
        /// <summary>
        /// Built on first access and cached, so the dust entry depends on _pUseDustCurrency at that
        /// moment; a later change to the setting is not reflected. The list holds 6 entries, or 7
        /// with dust.
        /// </summary>
        private List<eRewardType> _pRareRewards
        {
            get
            {
                if (_rareRewards == null)
                {
                    _rareRewards = new List<eRewardType>();
                    _rareRewards.Add(eRewardType.COINS_LARGE);
                    _rareRewards.Add(eRewardType.REGULAR_GIFT_LARGE);
                    _rareRewards.Add(eRewardType.GOLDEN_GIFT_LARGE);
                    _rareRewards.Add(eRewardType.SPEED_LARGE);
                    _rareRewards.Add(eRewardType.TIMEWARP_LARGE);
                    _rareRewards.Add(eRewardType.MYSTERY_BOX);
                    if (GameData._pInstance._pUseDustCurrency)
                    {
                        _rareRewards.Add(eRewardType.DUST_LARGE);
                    }
                }

                return _rareRewards;
            }
        }

        /// <summary>
        /// Cached in the same way as the rare list: 5 entries, or 6 with dust.
        /// </summary>
        private List<eRewardType> _pCommonRewards
        {
            get
            {
                if (_commonRewards == null)
                {
                    _commonRewards = new List<eRewardType>();
                    _commonRewards.Add(eRewardType.COINS_SMALL);
                    _commonRewards.Add(eRewardType.REGULAR_GIFT_SMALL);
                    _commonRewards.Add(eRewardType.GOLDEN_GIFT_SMALL);
                    _commonRewards.Add(eRewardType.SPEED_SMALL);
                    _commonRewards.Add(eRewardType.TIMEWARP_SMALL);
                    if (GameData._pInstance._pUseDustCurrency)
                    {
                        _commonRewards.Add(eRewardType.DUST_SMALL);
                    }
                }
                return _commonRewards;
            }
        }
        #endregion

        #region Monobehaviour Methods
        private void Start()
        {
            _waitingForFtueManager = true;
            AddDebugMenu();
        }

        private void Update()
        {
            // Fires once, because the flag is cleared before the load runs.
            if (_waitingForFtueManager && ControllerFtue._pHasInitialised)
            {
                _waitingForFtueManager = false;
                HandleSessionStart();
            }
        }

        /// <summary>
        /// A pause always tries to save. A resume reloads state through HandleSessionStart unless
        /// the pause came from a full-screen ad.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                _isPausingForAd = (AdFacade._pInstance != null) ? AdFacade._pInstance._pIsShowingFullScreenAd : false;
                PrepareForSessionEnd();
            }
            else if (!_isPausingForAd)                  
            {
                HandleSessionStart();
            }
        }

        public void OnApplicationQuit()
        {
            PrepareForSessionEnd();
        }
        #endregion

        #region Other Methods
        /// <summary>
        /// When timerShouldStartVeryLow is true, the claim is available immediately. Otherwise it
        /// is now plus _countDownMinutes, so 240 gives four hours; the TimeSpan arguments are days,
        /// hours, minutes and seconds. The counter goes 4 to 5, then wraps to 0, and the rewards
        /// are rolled again.
        /// </summary>
        public void InitiateNextClaim(bool timerShouldStartVeryLow)
        {
            _claimTime = PrinoLix.InternetTime._pFallbackNow;
            if (!timerShouldStartVeryLow)
            {
                _claimTime += new System.TimeSpan(0, 0, _pParams._countDownMinutes, 0);
            }            
            _numClaims++;
            if (_numClaims == 5)
            {
                _numClaims = 0;
            }
            CalculateRewards();
        }
        
        /// <summary>
        /// Until the NATURES_GIFT tutorial stage is complete, the result is a fixed set. After
        /// that, the rare reward is drawn with the int overload of Random.Range, whose upper bound
        /// is exclusive, so the index always falls inside the list.
        /// </summary>
        public void CalculateRewards()
        {
            if ( !ControllerFtue.HasStageCompleted( ControllerFtue.eFtueStage.NATURES_GIFT ))
            {
                _rewardRare = eRewardType.MYSTERY_BOX;
                _rewardCommon1 = eRewardType.TIMEWARP_SMALL;
                _rewardCommon2 = eRewardType.COINS_SMALL;
                _recalculateRewardCounts = true;
                return;
            }
            // "else" 

            int rareFirstIndex = Random.Range(0, _pRareRewards.Count);
            _rewardRare = _pRareRewards[rareFirstIndex];

            // Works on a copy, so the removals below never shrink the cached common list.
            List<eRewardType> commonRewards = new List<eRewardType>(_pCommonRewards);
            // Remove the cooler common reward equivalent for exclusivity
            if (_rewardRare == eRewardType.COINS_LARGE)
            {
                commonRewards.Remove(eRewardType.COINS_SMALL);
            }
            else if (_rewardRare == eRewardType.REGULAR_GIFT_LARGE)
            {
                commonRewards.Remove(eRewardType.REGULAR_GIFT_SMALL);
            }
            else if (_rewardRare == eRewardType.GOLDEN_GIFT_LARGE)
            {
                commonRewards.Remove(eRewardType.GOLDEN_GIFT_SMALL);
            }
            else if (_rewardRare == eRewardType.SPEED_LARGE)
            {
                commonRewards.Remove(eRewardType.SPEED_SMALL);
            }
            else if (_rewardRare == eRewardType.TIMEWARP_LARGE)
            {
                commonRewards.Remove(eRewardType.TIMEWARP_SMALL);
            }
            else if(_rewardRare == eRewardType.DUST_LARGE)
            {
                commonRewards.Remove(eRewardType.DUST_SMALL);
            }

            int commonFirstIndex = Random.Range(0, commonRewards.Count);
            _rewardCommon1 = commonRewards[commonFirstIndex];

            // Remove the first common reward for exclusivity
            commonRewards.RemoveAt(commonFirstIndex);
            // The first pick was removed just above, so the two common rewards always differ; at
            // least 3 entries remain here.
            int commonSecondIndex = Random.Range(0, commonRewards.Count);
            _rewardCommon2 = commonRewards[commonSecondIndex];
            _recalculateRewardCounts = true;
        }

        /// <summary>
        /// Uses whichever types are currently set, so it has to run after CalculateRewards or a
        /// load to match them.
        /// </summary>
        public void CalculateRewardCounts()
        {
            _rewardRareCount = GetRewardCount(_rewardRare);
            _rewardCommon1Count = GetRewardCount(_rewardCommon1);
            _rewardCommon2Count = GetRewardCount(_rewardCommon2);
        }

        /// <summary>
        /// Coin amounts scale with current earnings through GetGoldFromTotalMinutes, or are 0 when
        /// that controller is missing. Dust is the highest monster index seen plus one, times a
        /// multiplier: index 9 with a multiplier of 3 gives 30. Other types read fixed params, and
        /// LENGTH falls through to 0.
        /// </summary>
        private double GetRewardCount(eRewardType type)
        {
            switch (type)
            {
                case eRewardType.COINS_LARGE:
                    double coinsCountLarge = 0;
                    if (ControllerEarningsPerSecond._pInstance != null)
                    {
                        coinsCountLarge = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes(_pParams._ngCoinsLargeAmount, true);
                    }
                    return coinsCountLarge;
                case eRewardType.COINS_SMALL:
                    double coinsCountSmall = 0;
                    if (ControllerEarningsPerSecond._pInstance != null)
                    {
                        coinsCountSmall = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes(_pParams._ngCoinsSmallAmount, true);
                    }
                    return coinsCountSmall;
                case eRewardType.SPEED_SMALL:
                    return _pParams._ngSpeedSmallAmount;
                case eRewardType.SPEED_LARGE:
                    return _pParams._ngSpeedLargeAmount;
                case eRewardType.REGULAR_GIFT_SMALL:
                    return _pParams._ngRegularGiftSmallAmount;
                case eRewardType.GOLDEN_GIFT_SMALL:
                    return _pParams._ngGoldenGiftSmallAmount;
                case eRewardType.MYSTERY_BOX:
                    return _pParams._ngMysteryGiftLargeAmount;
                case eRewardType.GOLDEN_GIFT_LARGE:
                    return _pParams._ngGoldenGiftLargeAmount;
                case eRewardType.REGULAR_GIFT_LARGE:
                    return _pParams._ngRegularGiftLargeAmount;
                case eRewardType.TIMEWARP_SMALL:
                    return _pParams._ngTimeWarpSmallAmount;
                case eRewardType.TIMEWARP_LARGE:
                    return _pParams._ngTimeWarpLargeAmount;
                case eRewardType.DUST_LARGE:
                    int highestNommieLargeNG = ControllerLevel._pHighestMonsterIndexSeen + 1;
                    int multiplierLargeNG = GameData._pInstance._naturesGiftDustNommieLevelMultiplierLarge;
                    return highestNommieLargeNG * multiplierLargeNG;
                case eRewardType.DUST_SMALL:
                    int highestNommieSmallNG = ControllerLevel._pHighestMonsterIndexSeen + 1;
                    int multiplierSmallNG = GameData._pInstance._naturesGiftDustNommieLevelMultiplier;
                    return highestNommieSmallNG * multiplierSmallNG;
            }

            return 0;
        }

        /// <summary>
        /// Count types print as "x" plus the double's default text, so 3 gives "x3". Time types are
        /// cast to int minutes, dropping any fraction, and LENGTH yields an empty string.
        /// </summary>
        public string GetRewardCountString(eRewardType type, double amount)
        {
            switch (type)
            {
                case eRewardType.COINS_SMALL:
                case eRewardType.COINS_LARGE:
                    return GlobalDefines.DoubleToFormattedString(amount, GameData._pInstance._pCurrencyColour, null);
                case eRewardType.REGULAR_GIFT_SMALL:
                case eRewardType.GOLDEN_GIFT_SMALL:
                case eRewardType.DUST_SMALL:
                case eRewardType.REGULAR_GIFT_LARGE:
                case eRewardType.GOLDEN_GIFT_LARGE:
                case eRewardType.MYSTERY_BOX:
                case eRewardType.DUST_LARGE:
                    return ("x" + amount);
                case eRewardType.SPEED_SMALL:
                case eRewardType.TIMEWARP_SMALL:
                case eRewardType.SPEED_LARGE:
                case eRewardType.TIMEWARP_LARGE:
                    return GlobalDefines.MinutesToFormattedString((int)amount, new Color(1f, 0.9f, 0.2f));
            }
            return string.Empty;
        }

        /// <summary>
        /// CalculateRewards runs first so there are valid types when nothing is saved. Any saved
        /// type then overwrites the fresh roll, so an unclaimed offer keeps its rewards across
        /// sessions.
        /// </summary>
        private void HandleSessionStart()
        {            
            CalculateRewards();

            // Retrieve the last claim time
            string claimTimeData = PlayerPrefs.HasKey(SAVE_KEY_CLAIM_TIME) ? PlayerPrefs.GetString(SAVE_KEY_CLAIM_TIME) : PrinoLix.InternetTime._pFallbackNow.ToString();
            // The claim time round-trips through DateTime.ToString and DateTime.TryParse, which both
            // use the current culture; a saved value that no longer parses under the current culture
            // is taken as "now". With no saved key the claim time is "now", so the first
            // session offers a claim immediately.
            if (!System.DateTime.TryParse(claimTimeData, out _claimTime))
            {
                _claimTime = PrinoLix.InternetTime._pFallbackNow;
            }
            // A missing key resets the counter to 0.
            _numClaims = PlayerPrefs.HasKey(SAVE_KEY_NUM_CLAIMS) ? PlayerPrefs.GetInt(SAVE_KEY_NUM_CLAIMS) : 0;

            // Reward types
            if (PlayerPrefs.HasKey(SAVE_KEY_REWARD_COMMON_1))
            {
                _rewardCommon1 = (eRewardType)PlayerPrefs.GetInt(SAVE_KEY_REWARD_COMMON_1);
            }
            if (PlayerPrefs.HasKey(SAVE_KEY_REWARD_COMMON_2))
            {
                _rewardCommon2 = (eRewardType)PlayerPrefs.GetInt(SAVE_KEY_REWARD_COMMON_2);
            }
            if (PlayerPrefs.HasKey(SAVE_KEY_REWARD_RARE))
            {
                _rewardRare = (eRewardType)PlayerPrefs.GetInt(SAVE_KEY_REWARD_RARE);
            }
            // Reward count recalculate
            if (PlayerPrefs.HasKey(SAVE_KEY_REWARD_RECALCULATE))
            {
                // Any nonzero saved value counts as true, matching the 1 or 0 written in
                // PrepareForSessionEnd.
                int recalculateValue = PlayerPrefs.GetInt(SAVE_KEY_REWARD_RECALCULATE);                
                _recalculateRewardCounts = (recalculateValue == 0) ? false : true;
            }

            // Reward counts
            string countValue = PlayerPrefs.GetString(SAVE_KEY_REWARD_COMMON_1_COUNT, string.Empty);
            if (!string.IsNullOrEmpty(countValue)) { _rewardCommon1Count = System.Convert.ToDouble(countValue); }
            countValue = PlayerPrefs.GetString(SAVE_KEY_REWARD_COMMON_2_COUNT, string.Empty);
            if (!string.IsNullOrEmpty(countValue)) { _rewardCommon2Count = System.Convert.ToDouble(countValue); }
            countValue = PlayerPrefs.GetString(SAVE_KEY_REWARD_RARE_COUNT, string.Empty);
            if (!string.IsNullOrEmpty(countValue)) { _rewardRareCount = System.Convert.ToDouble(countValue); }
        }

        /// <summary>
        /// Skipping before the first load keeps the default fields from overwriting saved progress.
        /// PlayerPrefs.Save then flushes every value written here at once.
        /// </summary>
        private void PrepareForSessionEnd()
        {
            if (_waitingForFtueManager)
            {
                return;
            }
            PlayerPrefs.SetInt(SAVE_KEY_NUM_CLAIMS, _numClaims);
            // Written with the current culture to pair with the TryParse in HandleSessionStart.
            PlayerPrefs.SetString(SAVE_KEY_CLAIM_TIME, _claimTime.ToString());
            // Reward types
            PlayerPrefs.SetInt(SAVE_KEY_REWARD_COMMON_1, (int)_rewardCommon1);
            PlayerPrefs.SetInt(SAVE_KEY_REWARD_COMMON_2, (int)_rewardCommon2);
            PlayerPrefs.SetInt(SAVE_KEY_REWARD_RARE, (int)_rewardRare);
            // Reward counts
            PlayerPrefs.SetString(SAVE_KEY_REWARD_COMMON_1_COUNT, _rewardCommon1Count.ToString());
            PlayerPrefs.SetString(SAVE_KEY_REWARD_COMMON_2_COUNT, _rewardCommon2Count.ToString());
            PlayerPrefs.SetString(SAVE_KEY_REWARD_RARE_COUNT, _rewardRareCount.ToString());
            PlayerPrefs.SetInt(SAVE_KEY_REWARD_RECALCULATE, _recalculateRewardCounts ? 1 : 0);
            // Save 
            PlayerPrefs.Save();
        }
        #endregion

        #region Debug
        /// <summary>
        /// The buttons only move the claim time to 10 seconds or 4 hours from now; they leave the
        /// rewards and the claim counter untouched.
        /// </summary>
        private void AddDebugMenu() 
        {
            MirevexDebugMenu menu = new MirevexDebugMenu("NATURES GIFT");
            menu.AddButton( new MirevexDebugMenuButton(menu, "10 Secs", delegate()
                {
                    _claimTime = PrinoLix.InternetTime._pFallbackNow + new System.TimeSpan( 0, 0, 10 );
                }
                ));
            menu.AddButton( new MirevexDebugMenuButton(menu, "4 Hours", delegate()
                {
                    _claimTime = PrinoLix.InternetTime._pFallbackNow + new System.TimeSpan(4, 0, 0);
                }
                ));
            MirevexDebugMenuManager.RegisterRootDebugMenu(menu);
        }
        #endregion
    }
