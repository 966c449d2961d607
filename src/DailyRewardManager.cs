/*
 * Runs a daily free-spin wheel. It keeps up to three free spins and counts down to the next one on
 * the fixed timestep, turning overdue time into one to three spins at once. Spin count, state,
 * first-spin flag, remaining seconds and a timestamp go to PlayerPrefs when the app pauses or
 * quits. They come back on start or on a non-ad resume, where the time spent away is taken off the
 * countdown. For the wheel, GenerateNewRewards computes each reward type's amount, then
 * UpdateReward draws a type by configured weight and swaps it for coins when a crate or boost
 * cannot be given.
 */
using System;
using System.Collections.Generic;
using PrinoLix;
using PrinoLix.Ads;
using GameDefines;
using UnityEngine;

/// <summary>
/// The static properties below read the live object through _pInstance and return zero values while
/// it is null.
/// </summary>
public class DailyRewardManager : MirevexMonoSingleton<DailyRewardManager>
{
    /// <summary>
    /// The remaining-time and last-date-time keys are written inline as "DRM_NFS" and "DRM_LDT" in
    /// HandleSessionStart and PrepareForSessionEnd.
    /// </summary>
    private const string SAVE_KEY_TIME_STARTED = "DR_TS";
    private const string SAVE_KEY_STATE = "DR_S";
    private const string SAVE_KEY_SPIN_AMOUNT = "DR_SA";
    private const string SAVE_KEY_DONE_FIRST_SPIN = "DR_DFS";

    /// <summary>
    /// ADD_SPIN lasts only inside one SwitchToState call, because AddSpin moves straight on to
    /// COUNTING_DOWN, so outside these methods the state is IDLE or COUNTING_DOWN.
    /// </summary>
    public enum eState
    {
        IDLE,
        COUNTING_DOWN,
        ADD_SPIN,
    }

    /// <summary>
    /// INVALID must stay last: the loops in GetRewardBasedOnProbability and GenerateNewRewards cast
    /// indexes 0 to count minus 2, so reordering or appending values changes which types get
    /// weights and amounts.
    /// </summary>
    public enum eRewardType
    {
        COINS_SMALL,
        COINS_LARGE,
        GEMS,
        CRATES_REGULAR,
        CRATES_PREMIUM,
        SPEED_BOOST_ACTUALLY_DOUBLE_GOLD,
		INVALID,
    };

    /// <summary>
    /// Rebuilt on each draw, so it always uses the current params weights.
    /// </summary>
    RandomWeightedOnProbability<eRewardType> _weightedRewards;
	eState		_state;
    /// <summary>
    /// AddSpin clamps it to 3, and 3 is also the value used when no saved count exists.
    /// </summary>
    int			_freeSpinAmount = 3;
	/// <summary>
	/// While false, FixedUpdate does not count down and entering COUNTING_DOWN does not reset the
	/// timer, so no spins are added by time before the first UseSpin.
	/// </summary>
	bool		_hasDoneFirstFreeSpin;
	eRewardType _reward;
	List<eRewardType> _currentRewards;
    double _coinsSmallSpinnerAmount;
    double _coinsLargeSpinnerAmount;
    ulong _gemsSpinnerAmount;
    ulong _cratesRegularSpinnerAmount;
    ulong _cratesPremiumSpinnerAmount;
    float _speedBoostSpinnerAmount;
    /// <summary>
    /// Set when the app pauses while a full-screen ad is up, so the resume after the ad skips
    /// reloading the session.
    /// </summary>
    bool _isPausingForAd;
    /// <summary>
    /// Can go negative; how far below zero it is decides how many spins FixedUpdate adds.
    /// </summary>
    float _timeUntilNextFreeSpinSeconds;
    DateTime _lastSessionDateTime;

    #region time until next spin
    /// <summary>
    /// Raw remaining seconds, which can be negative until FixedUpdate catches up.
    /// </summary>
    public static float _pSecondsUntilFreeSpin
	{
		get
		{
			if (_pInstance == null)
			{
				return 0.0f;
			}

			return _pInstance._timeUntilNextFreeSpinSeconds;
		}
	}
	/// <summary>
	/// Any state other than COUNTING_DOWN, or a missing manager or GameData, shows a zero span.
	/// </summary>
	public static string _pTimeUntilFreeSpinString
	{
		get
		{
			if (_pInstance == null)
			{
				return GameDefines.GlobalDefines.TimeSpanToFormattedString(new TimeSpan(0));
			}

			if (_pInstance._state != eState.COUNTING_DOWN)
			{
				return GameDefines.GlobalDefines.TimeSpanToFormattedString(new TimeSpan(0));
			}

			if (GameData._pInstance == null)
			{
				return GameDefines.GlobalDefines.TimeSpanToFormattedString(new TimeSpan(0));
			}

			TimeSpan timeSpan = TimeSpan.FromSeconds(_pInstance._timeUntilNextFreeSpinSeconds);

			// When the nature's gift flag is set in GameData the countdown text gets a light blue
			// tint.
			if (GameData._pInstance._useNaturesGift)
			{
				return GameDefines.GlobalDefines.TimeSpanToFormattedString(timeSpan, new Color(0.7f, 0.9f, 1));
			}

			return GameDefines.GlobalDefines.TimeSpanToFormattedString(timeSpan);
		}
	}
	#endregion

    #region gets and sets
    public bool _pCanShowDailyRewards
    {
        get
        {
            if (ControllerLevel._pInstance == null)
            {
                return false;
            }

            // Compares a zero-based index plus one with a level count: with the default of 7,
            // rewards show once index 6 has been seen.
            return (ControllerLevel._pHighestMonsterIndexSeen + 1) >= _pParams._nommieActiveLevel;
        }
    }

    /// <summary>
    /// AddSpin clamps the count to 0 to 3 and UseSpin stops at zero; a value loaded from
    /// PlayerPrefs is used as stored until the next AddSpin.
    /// </summary>
    public bool _pHasFreeSpins
    {
        get
        {
            return _freeSpinAmount != 0;
        }
    }

    public ulong _pGemsCost
    {
        get
        {
            return _pParams._gemsCost;
        }
    }

	/// <summary>
	/// The timer stays hidden until the first free spin is used, matching FixedUpdate, which only
	/// counts down after that.
	/// </summary>
	public bool _pShowTimer
	{
		get
		{
			return _hasDoneFirstFreeSpin;
		}
	}

    public int _pFreeSpinAmount
    {
        get
        {
            return _freeSpinAmount;
        }
    }

    public double _pCoinsSmallSpinnerAmount
    {
        get { return _coinsSmallSpinnerAmount; }
    }

    public double _pCoinsLargeSpinnerAmount
    {
        get { return _coinsLargeSpinnerAmount; }
    }

    public ulong _pGemsSpinnerAmount
    {
        get { return _gemsSpinnerAmount; }
    }

    public ulong _pCratesRegularSpinnerAmount
    {
        get { return _cratesRegularSpinnerAmount; }
    }

    public ulong _pCratesPremiumSpinnerAmount
    {
        get { return _cratesPremiumSpinnerAmount; }
    }

    public float _pSpeedBoostSpinnerAmount
    {
        get { return _speedBoostSpinnerAmount; }
    }

    /// <summary>
    /// Null when GameData has no instance; the members below read its fields directly, so GameData
    /// must exist before Start and the first FixedUpdate.
    /// </summary>
    DailyRewardManagerParams _pParams
    {
        get
        {
            return GameData._pInstance?._dailyRewardManagerParams;
        }
    }
    #endregion

    #region updates
    /// <summary>
    /// Restores the saved session first, then registers the debug buttons.
    /// </summary>
    void Start()
	{
        HandleSessionStart();
        AddDebugMenu();
    }

	/// <summary>
	/// Uses fixedDeltaTime, so the countdown follows the fixed timestep, not the frame rate.
	/// </summary>
	void FixedUpdate()
	{
		if(_hasDoneFirstFreeSpin && _state == eState.COUNTING_DOWN)
		{
			_timeUntilNextFreeSpinSeconds -= Time.fixedDeltaTime;
			// With the default 480 minutes this is 28800 seconds, making the thresholds below
			// -57600 and -28800.
			float countDownSeconds = _pParams._countDownMinutes * 60;

            float minusTwoDaySeconds = countDownSeconds * -2;
            float minusOneDaySeconds = countDownSeconds * -1;

            // Checked from most overdue down, so the first match wins: with a 28800 s countdown, a
            // timer at -30000 is past one period but not two and gives 2 spins. After the add,
            // COUNTING_DOWN restarts the timer at the full countdown.
            if (_timeUntilNextFreeSpinSeconds <= minusTwoDaySeconds)
            {
                SwitchToState(eState.ADD_SPIN, 3);
                return;
            }

            if (_timeUntilNextFreeSpinSeconds <= minusOneDaySeconds)
            {
                SwitchToState(eState.ADD_SPIN, 2);
                return;
            }

            if (_timeUntilNextFreeSpinSeconds <= 0.0f)
			{
				SwitchToState(eState.ADD_SPIN, 1);
                return;
			}

		}
	}
    #endregion

    #region Spin amounts
    public void SwitchToState(eState newState, int spinAmount = 1)
	{				
		// Same-state calls return here, so re-entering COUNTING_DOWN does not restart a running
		// timer.
		if(_state == newState)
		{
			return;
		}

		_state = newState;

		switch(_state)
		{
			case eState.COUNTING_DOWN:
			{
				// Before the first free spin the timer is left as it is, including a value loaded
				// from PlayerPrefs.
				if(_hasDoneFirstFreeSpin)
				{
					_timeUntilNextFreeSpinSeconds = _pParams._countDownMinutes * 60;
				}

			} break;

			case eState.ADD_SPIN:
			{
				// AddSpin ends by switching to COUNTING_DOWN, so _state does not stay ADD_SPIN
				// after this call returns.
				AddSpin(spinAmount);
            } break;
		}
	}

	public void UseSpin()
	{
		if(_freeSpinAmount <= 0)
		{
			return;
		}

		_freeSpinAmount--;
		// Set before switching so that the first use, from IDLE, starts the full countdown; on
		// later uses the state is already COUNTING_DOWN and the running timer is kept.
		_hasDoneFirstFreeSpin = true;
		SwitchToState(eState.COUNTING_DOWN);
	}

	void AddSpin(int amount = 1)
	{
		// At 3 nothing is added; below 3 the amount is added and then clamped, so 2 spins plus 3
		// overdue gives 3, not 5.
		if(_freeSpinAmount < 3)
		{
			_freeSpinAmount += amount;
		}

		_freeSpinAmount = Mathf.Clamp(_freeSpinAmount, 0, 3);
		SwitchToState(eState.COUNTING_DOWN);
	}
    #endregion

    #region Session
    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Read while the ad is still showing, before the session is saved.
            _isPausingForAd = AdFacade._pInstance != null && AdFacade._pInstance._pIsShowingFullScreenAd;
            PrepareForSessionEnd();
        }
        else if (!_isPausingForAd)
        {
            // A resume after a normal pause reloads the saved values and takes off the time spent
            // away.
            HandleSessionStart();
        }
    }

	public void OnApplicationQuit()
	{
		PrepareForSessionEnd();
	}

	/// <summary>
	/// Overwrites the in-memory fields with the saved ones; on a resume these are the values
	/// PrepareForSessionEnd wrote at the pause.
	/// </summary>
	void HandleSessionStart()
	{
		// A missing key reads as 0, so a fresh install starts with the flag false.
		_hasDoneFirstFreeSpin = PlayerPrefs.GetInt(SAVE_KEY_DONE_FIRST_SPIN) == 1;

        if (PlayerPrefs.HasKey(SAVE_KEY_SPIN_AMOUNT))
		{
			_freeSpinAmount = PlayerPrefs.GetInt(SAVE_KEY_SPIN_AMOUNT);
		}
		else
		{
			_freeSpinAmount = 3;
		}

        if (PlayerPrefs.HasKey(SAVE_KEY_STATE))
		{
			// Runs before the timer is loaded: entering COUNTING_DOWN here may reset the timer,
			// and the saved remaining seconds below then replace it.
			SwitchToState((eState)PlayerPrefs.GetInt(SAVE_KEY_STATE));
		}

        if (PlayerPrefs.HasKey("DRM_NFS"))
		{
			_timeUntilNextFreeSpinSeconds = PlayerPrefs.GetFloat("DRM_NFS", 0);
		}
		else
		{
			// With no saved timer, the countdown starts in full, for example 28800 s for 480
			// minutes.
			_timeUntilNextFreeSpinSeconds = _pParams._countDownMinutes * 60;
		}


		string lastDateTimeSeenString = PlayerPrefs.GetString("DRM_LDT", string.Empty);

		// Parsed with the same current-culture format that PrepareForSessionEnd writes with
		// ToString; a value that does not parse counts as no saved time.
		DateTime lastSessionDateTime;
        if (!string.IsNullOrEmpty(lastDateTimeSeenString) && System.DateTime.TryParse(lastDateTimeSeenString, out lastSessionDateTime))
        {
			TimeSpan offlineTimeSpan = InternetTime._pFallbackNow - lastSessionDateTime;

			// Only a forward gap is subtracted. Example: 3600 s saved and 5000 s away gives -1400,
			// and the next FixedUpdate adds one spin if the flag and state allow it.
			if(offlineTimeSpan.TotalSeconds > 0.0)
			{
                _timeUntilNextFreeSpinSeconds -= (float)offlineTimeSpan.TotalSeconds;
			}
		}
	}

	/// <summary>
	/// Writes every session field plus the current time so HandleSessionStart can measure the time
	/// away; Save flushes them at once.
	/// </summary>
	void PrepareForSessionEnd()
	{		
		PlayerPrefs.SetInt(SAVE_KEY_DONE_FIRST_SPIN, _hasDoneFirstFreeSpin ? 1 : 0);
		PlayerPrefs.SetInt(SAVE_KEY_SPIN_AMOUNT, _freeSpinAmount);
		PlayerPrefs.SetInt(SAVE_KEY_STATE, (int)_state);

		PlayerPrefs.SetString("DRM_LDT", InternetTime._pFallbackNow.ToString());
		PlayerPrefs.SetFloat("DRM_NFS", _timeUntilNextFreeSpinSeconds);
		PlayerPrefs.Save();
	}
    #endregion   

	#region Spinner
	/// <summary>
	/// Example: weights 50, 30, 10, 5, 5, 0 give running totals 50, 80, 90, 95, 100, 100, so a
	/// random point in 0 to 100 picks COINS_SMALL up to 50 and GEMS above 80 up to 90.
	/// </summary>
	eRewardType GetRewardBasedOnProbability()
	{
		// Add rewards with their weighted probability
		_weightedRewards = new RandomWeightedOnProbability<eRewardType>();
		// Minus one leaves out INVALID, which relies on it being the last enum value.
		int numRewards = Enum.GetNames(typeof(eRewardType)).Length - 1;

		for (int i = 0; i < numRewards; i++)
		{
			eRewardType reward = (eRewardType)i;

			switch (reward)
			{
				case eRewardType.COINS_SMALL:
				{
					_weightedRewards.AddEntry(reward, _pParams._coinsSmallProbability);

				} break;

				case eRewardType.COINS_LARGE:
				{
					_weightedRewards.AddEntry(reward, _pParams._coinsLargeProbability);

				} break;

				case eRewardType.GEMS:
				{
					_weightedRewards.AddEntry(reward, _pParams._gemsProbability);

				} break;

				case eRewardType.CRATES_REGULAR:
				{
					_weightedRewards.AddEntry(reward, _pParams._cratesRegularProbability);

				} break;

				case eRewardType.CRATES_PREMIUM:
				{
					_weightedRewards.AddEntry(reward, _pParams._cratesPremiumProbability);

				} break;

				case eRewardType.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD:
				{
					_weightedRewards.AddEntry(reward, _pParams._speedBoostProbability);

				} break;
			}
		}

		// If every weight is 0 the total is 0, and GetRandom returns the first entry, COINS_SMALL.
		if (_weightedRewards != null && _weightedRewards._pEntries.Count > 0)
		{
			return _weightedRewards.GetRandom();
		}

		return eRewardType.INVALID;
	}

	/// <summary>
	/// Lists every type except INVALID and computes each amount; UpdateReward reads the speed boost
	/// amount, so this should run before a draw.
	/// </summary>
	public void GenerateNewRewards()
	{
		_currentRewards = new List<eRewardType>();
		int numRewards = Enum.GetNames(typeof(eRewardType)).Length - 1;

		for (int i = 0; i < numRewards; i++)
		{
			eRewardType reward = (eRewardType)i;

			if (!_currentRewards.Contains(reward))
			{
				_currentRewards.Add(reward);
			}
		}

        SetSpinnerAmounts();
    }

    /// <summary>
    /// Amounts depend on the current level and earnings, so they are recomputed on each
    /// GenerateNewRewards call, not saved.
    /// </summary>
    void SetSpinnerAmounts()
    {
        var playerLevel = ControllerLevel._pLevelCurrent;

		for (int i = 0; i < _currentRewards.Count; i++)
        {
            if (_currentRewards[i] != eRewardType.INVALID)
            {
                var multiplier = ControllerLevel._pMonsterLevelGiftPurchase;
                var baseBonusAmount = 0.0;

                switch (_currentRewards[i])
                {
                    #region Gems
                    case eRewardType.GEMS:
                        {
                            var gemsMultiplier = _pParams._gemsLevelMultiplier;

                            var gemsRound = _pParams._gemsRound;
                            var gemsCap = _pParams._gemsCap;

                            // A multiplier of 0 or below makes the gem reward the flat cap value.
                            if (gemsMultiplier <= 0.0f)
                            {
								_gemsSpinnerAmount = gemsCap;
                                break;
                            }

							// Example: level 23 and multiplier 0.5 give 11.5, ceiled to 12; with a
							// round of 5, RoundUp makes 15; with a cap of 10 the result is 10.
							float gems = Mathf.CeilToInt(playerLevel * gemsMultiplier);
                            gems = RoundUp((ulong)gems, gemsRound);

                            if (gemsCap > 0 && gems > (float)gemsCap)
                            {
                                gems = (float)gemsCap;
                            }

                            _gemsSpinnerAmount = (ulong)gems;
                            break;
                        }
                    #endregion
                    #region Coins Small
                    case eRewardType.COINS_SMALL:
                        {
                            if (ControllerEarningsPerSecond._pInstance != null)
                            {
                                // Without an earnings controller the base stays 0, so the coin
                                // amount is 0.
                                baseBonusAmount = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes(GameData._pInstance._pSmallGoldRewardMins, true);
                            }

    						var coinsSmallCap = _pParams._coinsSmallCap;

    						// A cap of 0 means no cap.
    						if (coinsSmallCap > 0.0f && baseBonusAmount > coinsSmallCap)
    						{
    							_coinsSmallSpinnerAmount = coinsSmallCap;
    						}
    						else
    						{
    							_coinsSmallSpinnerAmount = baseBonusAmount;
    						}

							break;
                        }
                    #endregion
                    #region Coins Large
                    case eRewardType.COINS_LARGE:
                        {
                            if (ControllerEarningsPerSecond._pInstance != null)
            					{
            						baseBonusAmount = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes(GameData._pInstance._pLargeGoldRewardMins, true);
            					}

    						var coinsLargeCap = _pParams._coinsLargeCap;

    						if (coinsLargeCap > 0.0f && baseBonusAmount > coinsLargeCap)
    						{
    							_coinsLargeSpinnerAmount = coinsLargeCap;
    						}
    						else
    						{
    							_coinsLargeSpinnerAmount = baseBonusAmount;
    						}

							break;
                        }
                    #endregion
                    #region Crats Regular
                    case eRewardType.CRATES_REGULAR:
                        {
                            _cratesRegularSpinnerAmount = _pParams._cratesRegularAmount;

                            break;
                        }
                    #endregion
                    #region Crates Premium
                    case eRewardType.CRATES_PREMIUM:
                        {
							_cratesPremiumSpinnerAmount = _pParams._cratesPremiumAmount;

                            break;
                        }
                    #endregion
                    #region Speed Boost
                    case eRewardType.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD:
                        {
    						_speedBoostSpinnerAmount = _pParams._speedBoostAmount;

                            break;
                        }
                    #endregion
                    default:
                        {
                            break;
                        }
                }
            }
        }
    }

	public eRewardType UpdateReward()
    {
		_reward = GetRewardBasedOnProbability();

        // Crates need a free merge slot; without one, premium becomes large coins and regular
        // becomes small coins. With no MergeManager the crate is kept.
        if (_reward == eRewardType.CRATES_PREMIUM || _reward == eRewardType.CRATES_REGULAR)
        {
            if (MergeManager._pInstance != null)
            {
                if (!MergeManager._pInstance.IsThereFreeMergeSlot())
                {
                    _reward = _reward == eRewardType.CRATES_PREMIUM ? eRewardType.COINS_LARGE : eRewardType.COINS_SMALL;
                }
            }
		}

		if (_reward == eRewardType.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD && GameData._pInstance != null)
		{
			float speedBoostSpinnerDuration = SpeedBoostController._pSpeedBoostDuration;

			// Swaps the boost for small coins if adding the spinner amount would pass the
			// double-gold maximum. Example: maximum 3600 and amount 900 with 3000 already running
			// exceeds 2700, so small coins are given.
			if (speedBoostSpinnerDuration > GameData._pInstance._pDoubleGoldMaxTime - _pSpeedBoostSpinnerAmount)
			{
    			_reward = eRewardType.COINS_SMALL;
			}
		}

		return _reward;
    }
    #endregion

    #region Utils
    ulong RoundUp(ulong toRound, ulong value)
    {
        if (value == 0 || toRound % value == 0)
        {
            return toRound;
        }

        // Rounds up to the next multiple: 12 with 5 gives 5 - 2 + 12 = 15; a value of 0 or an
        // exact multiple returns the input.
        return value - (toRound % value) + toRound;
    }

    public double GetRewardAmount(eRewardType type)
    {
        switch (type)
        {
            #region Coins Small
            case eRewardType.COINS_SMALL:
            {
                return _coinsSmallSpinnerAmount;
            }
            #endregion
            #region Coins Large
            case eRewardType.COINS_LARGE:
            {
                return _coinsLargeSpinnerAmount;
            }
            #endregion
            #region Gems
            case eRewardType.GEMS:
            {
                return _gemsSpinnerAmount;
            }
            #endregion
            #region Crates Regular
            case eRewardType.CRATES_REGULAR:
            {
                return _cratesRegularSpinnerAmount;
            }
            #endregion
            #region Crates Premium
            case eRewardType.CRATES_PREMIUM:
            {
                return _cratesPremiumSpinnerAmount;
            }
            #endregion
            #region Speed Boost
            case eRewardType.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD:
            {
                // Cast to ulong first, so a fractional boost such as 90.7 comes back as 90.
                return (ulong)_speedBoostSpinnerAmount;
            }
            #endregion
            case eRewardType.INVALID:
            {
                return 0;
            }
        }

        return 0;
    }
    #endregion

    #region Debug Menu
    /// <summary>
    /// The buttons only set the remaining seconds; FixedUpdate acts on them once the first spin is
    /// done and the state is COUNTING_DOWN.
    /// </summary>
    void AddDebugMenu()
    {
        var root = new MirevexDebugMenu("DAILY REWARDS");

        root.AddButton(new MirevexDebugMenuButton(root, "10 Secs", () =>
        {
            _timeUntilNextFreeSpinSeconds = 10;
        }));

        root.AddButton(new MirevexDebugMenuButton(root, "4 Hours", () =>
        {
            _timeUntilNextFreeSpinSeconds = 14400;
        }));

        MirevexDebugMenuManager.RegisterRootDebugMenu(root);
    }
	#endregion
}
