/*
 * Computes the gold earned during play and the gold estimates used for rewards. Each frame, Update
 * sums the per-second gold of in-play merge slots, scales it by the subscription, tasty upgrade
 * and active spell multipliers, and adds it, together with OmNom gold, into _storedGold. Spell
 * start and finish events set and clear the cat speed and king's gift multipliers that Update adds
 * in. The public estimate methods work from the plain slot rates for a fixed time span or a
 * one-off reward, without spell multipliers. OnEnterNursery must run before OnExitNursery, which
 * pays out for the time in between.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class ControllerEarningsPerSecond : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "[ControllerEarningsPerSecond] ";


	private const string SAVE_PREFS_DOUBLE_COIN_MULTIPILER = "DCM";
	private const string SAVE_PREFS_SPEED_BOOST_MULTIPILER = "SBM";


	public static ControllerEarningsPerSecond _pInstance
	{
		get { return _instance; }
	}

	private static ControllerEarningsPerSecond _instance;


	public double _pStoredGold
	{
		get { return _storedGold; }
		set { _storedGold = value; }
	}

	/// <summary>
	/// Returns the rate after Update has applied every multiplier, because Update overwrites the
	/// base field with the boosted rate.
	/// </summary>
	public double _pGoldGatheredPerSecToDisplay
	{
		get { return _goldGatheredPerSecondBase; }
	}

	public double _pOmnomTotalGold
	{
		get { return _omnomTotalGold; }
		set { _omnomTotalGold = value; }
	}

	/// <summary>
	/// Returns 0 unless SpeedBoostController reports an active boost, so the double gold factor
	/// only counts toward Update's summed multiplier while a boost runs.
	/// </summary>
	public double _pCurrentDoubleGoldMultiplier
	{
		get
		{
			if (SpeedBoostController._pIsSpeedBoostActive == false)
				return 0;

			return _doubleGoldMultiplier;
		}
	}


	private List<MergeSlot> _nommiesInPlay = new List<MergeSlot>();

	private double _goldGatheredPerSecondBase = 0;
	private double _totalGold = 0;
	private double _storedGold = 0;
	private double _previousTotalGold = 0;
	private double _omnomTotalGold = 0;

	/// <summary>
	/// Defaults used when GameData is missing in Awake. They are copied into the _current fields
	/// only while the matching spell runs.
	/// </summary>
	private double _doubleGoldMultiplier = 2;
	private double _speedBoostMultiplier = 2;
	private double _kingsGiftMultiplier = 2;
	private double _currentCatSpeedMultiplier = 0;
	private double _currentKingsGiftMultiplier = 0;
	private float _tastyMultipiler = 0;
	private bool _isPausingForAd = false;
	private double _subscriptionMultipiler = 1;


	private static DateTime _dateTimeEnterNursery;


	void Awake()
	{
		// The first instance becomes the shared one. Later instances keep running but are not
		// reachable through _pInstance.
		if (_instance == null)
			_instance = this;

		if (GameData._pInstance != null)
		{
			_doubleGoldMultiplier = GameData._pInstance._pEarningsPerSecDoubleGoldMultiplier;
			_speedBoostMultiplier = GameData._pInstance._pEarningsPerSecSpeedBoostMultiplier;
			_kingsGiftMultiplier = GameData._pInstance._pEarningsPerSecKingsGiftMultiplier;
		}

		SpellCatsSpeed._OnCatSpeedSpellStart += OnCatsSpeedSpellStart;
		SpellCatsSpeed._OnCatSpeedSpellFinish += OnCatsSpeedSpellEnd;

		SpellKingsGift._OnSpellKingsGiftStart += OnKingsGiftSpellStart;
		SpellKingsGift._OnSpellKingsGiftFinish += OnKingsGiftSpellEnd;

		ScreenInRoom._OnNurseryButtonPressed += OnEnterNursery;
	}

	private void OnCatsSpeedSpellStart()
	{
		UpdateCatSpeedMultiplier();
	}

	private void OnCatsSpeedSpellEnd()
	{
		ResetCatSpeedMultiplier();
	}

	private void OnKingsGiftSpellStart()
	{
		UpdateKingsGiftMultiplier();
	}

	private void OnKingsGiftSpellEnd()
	{
		ResetKingsGiftMultiplier();
	}

	private void Update()
	{
		// Stop disaster
		if (MergeManager._pInstance == null)
			return;

		if (MergeManager._pInstance._pMergeSlots == null)
			return;

		if (MergeManager._pInstance._pMergeSlots.Count == 0)
			return;

		if (GameData._pInstance == null)
			return;
		
		// Possibly disabled
		if (GameData._pInstance._useGoldPerSecond == false)
			return;

		if (ControllerSubscription._pInstance == null)
			return;


		// The list is rebuilt from scratch each frame. The Contains check stops a slot that
		// appears more than once in the slot list from being counted twice.
		_nommiesInPlay.Clear();

		for (int i = 0; i < MergeManager._pInstance._pMergeSlots.Count; i++)
		{
			if (MergeManager._pInstance._pMergeSlots[i]._state == MergeSlot.eMergeSlotState.INPLAY)
			{
				if (_nommiesInPlay.Contains(MergeManager._pInstance._pMergeSlots[i]) == false)
					_nommiesInPlay.Add(MergeManager._pInstance._pMergeSlots[i]);
			}
		}


		// Base value
		{
			_goldGatheredPerSecondBase = 0;

			for (int i = 0; i < _nommiesInPlay.Count; i++)
			{
				_goldGatheredPerSecondBase += GameData._pInstance.GetMonsterGoldPerSecond(_nommiesInPlay[i]._monsterIndex);
			}


			// Subscription
			if (ControllerSubscription._pInstance._pIsPurchased == true)
			{
				if (GameData._pInstance._pMembershipSpeedMultipiler > 0)
					_goldGatheredPerSecondBase *= GameData._pInstance._pMembershipSpeedMultipiler;
			}
			

			// Tasty
			float tastyGoldPerSecMultiplier = GameData._pInstance.GetUpgradeAmount(Upgrade.eUpgradeType.TASTY, ControllerUpgrades._pTastyLevel);

			// Tasty is a percentage: a base of 10 with a tasty amount of 20 gains 10 * 20 / 100 =
			// 2, giving 12.
			if (tastyGoldPerSecMultiplier > 0)
				_goldGatheredPerSecondBase += (_goldGatheredPerSecondBase * tastyGoldPerSecMultiplier) / 100f;
		}


		// Double coins multiplier
		double createdGoldMultiplier =
			(_pCurrentDoubleGoldMultiplier
			+ _currentCatSpeedMultiplier
			+ _currentKingsGiftMultiplier);
		

		// Scale spell increase
		if (ControllerSpells.IsSpellActive(ControllerSpells.eSpells.SCALE_ENEMIES) == true)
		{
			createdGoldMultiplier += GameData._pInstance._pScaleGoldPerSecMultiplier;
		}


		// Apply multipliers
		if (createdGoldMultiplier > 0)
		{
			// Active multipliers add together rather than compound. With a boost at 2 and cat
			// speed at 2 the sum is 4, so 12 per second becomes 48. With no active multiplier the
			// rate is left unscaled rather than zeroed.
			double bonusGoldPerSec = (_goldGatheredPerSecondBase * createdGoldMultiplier);

			_goldGatheredPerSecondBase = bonusGoldPerSec;
		}


		// Scaling by frame time keeps earnings independent of frame rate: at 48 per second and a
		// 0.02 s frame, 0.96 gold is added.
		_totalGold += _goldGatheredPerSecondBase * Time.deltaTime;


		// Nommies released, nothing to gather, so reset
		if(_nommiesInPlay.Count == 0)
		{
			// With nothing in play, the slot-earned totals are cleared. The OmNom pool is not
			// touched here.
			ResetGoldTotals();
		}


		// OmNom
		if (OmNomController._pInstance != null)
		{
			_omnomTotalGold += OmNomController._pInstance._pOmnomGoldPerSecond * Time.deltaTime;


			// Limit accumlated gold to 10s worth when no nommies are free
			if(_nommiesInPlay.Count == 0)
			{
				// Caps the OmNom pool at ten seconds of its rate, so at 3 per second it cannot
				// exceed 30 while no slot is in play.
				_omnomTotalGold = Math.Min(_omnomTotalGold, OmNomController._pInstance._pOmnomGoldPerSecond * 10);
			}
		}


		// Cap
		_totalGold = Math.Min(_totalGold, double.MaxValue);
		// Once the running total reaches double.MaxValue, it is moved into _previousTotalGold and
		// counting restarts from zero.
		if (_totalGold >= double.MaxValue)
		{
			_previousTotalGold += _totalGold;
			_totalGold = 0;
		}


		// Total
		double useTotalGold = _totalGold + _omnomTotalGold;
		useTotalGold = Math.Min(useTotalGold, double.MaxValue);
		// _storedGold is recomputed every frame from the three totals. A value written through
		// _pStoredGold lasts only until the next Update that gets past the guards.
		_storedGold = _previousTotalGold + useTotalGold;


		// Pulse
		if (ScreenInRoom._pInstance != null)
		{
			// The gold display pulses whenever any double gold, cat speed, king's gift or scale
			// multiplier is in effect.
			ScreenInRoom._pInstance._pPulseGoldPerSecond = (createdGoldMultiplier > 0);
		}
	}


	void OnDestroy()
	{
		if (_instance != null)
			_instance = null;
		
		// Unsubscribes from the static events, which would otherwise keep calling into this
		// destroyed component.
		SpellCatsSpeed._OnCatSpeedSpellStart -= OnCatsSpeedSpellStart;
		SpellCatsSpeed._OnCatSpeedSpellFinish -= OnCatsSpeedSpellEnd;

		SpellKingsGift._OnSpellKingsGiftStart -= OnKingsGiftSpellStart;
		SpellKingsGift._OnSpellKingsGiftFinish -= OnKingsGiftSpellEnd;

		ScreenInRoom._OnNurseryButtonPressed -= OnEnterNursery;
	}

	/// <summary>
	/// Clears the slot-earned totals, including the overflow carry. The OmNom pool survives and is
	/// added back into _storedGold on the next Update.
	/// </summary>
	public void ResetGoldTotals()
	{
		_totalGold = 0;
		_storedGold = 0;
		_previousTotalGold = 0;
	}

	private void UpdateCatSpeedMultiplier()
	{
		_currentCatSpeedMultiplier = _speedBoostMultiplier;
	}

	private void UpdateKingsGiftMultiplier()
	{
		_currentKingsGiftMultiplier = _kingsGiftMultiplier;
	}

	private void ResetKingsGiftMultiplier()
	{
		_currentKingsGiftMultiplier = 0;
	}

	private void ResetCatSpeedMultiplier()
	{
		_currentCatSpeedMultiplier = 0;
	}


	public void OnApplicationQuit()
	{
	}


	public void GiveFruitPopReward(eEventReasonCurrencySoftGain rewardReason)
	{
		if (MergeManager._pInstance == null)
			return;


		if (GameData._pInstance == null)
			return;


		double goldPerSec = 0;
		// Counts every slot whatever its state, unlike the other estimates. With three slots at 5
		// per second and a multiplier of 30, the reward is 450 coins.
		for (int i = 0; i < MergeManager._pInstance._pMergeSlots.Count; i++)
		{
			goldPerSec += GameData._pInstance.GetMonsterGoldPerSecond(MergeManager._pInstance._pMergeSlots[i]._monsterIndex);
		}


		double rewardMultiplier = GameData._pInstance._pFruitpopGoldMultiplier;
		goldPerSec *= rewardMultiplier;

		ControllerCurrency.CoinsAdd(goldPerSec, rewardReason, eEventCurrencyType.FREE);
	}


	public double GetGoldFromTotalHours(double hours, bool includeOmNom = false)
	{
		// Hours are converted to minutes and then to seconds: 2 hours become 120 minutes, which
		// become 7200 seconds of the summed rate.
		double goldFromTotalHours = GetGoldFromTotalMinutes((double)(hours * 60), includeOmNom);
		return goldFromTotalHours;
	}

	public double GetGoldFromTotalMinutes(double minutes, bool includeOmNom = false)
	{
		if (MergeManager._pInstance == null)
			return 0;

		if (MergeManager._pInstance._pMergeSlots == null)
			return 0;


		double goldPerSec = 0;
		for (int i = 0; i < MergeManager._pInstance._pMergeSlots.Count; i++)
		{
			// Counts INPLAY and FULL slots at their plain rate. Subscription, tasty and spell
			// multipliers are not applied here.
			if ((MergeManager._pInstance._pMergeSlots[i]._state == MergeSlot.eMergeSlotState.INPLAY)
				|| (MergeManager._pInstance._pMergeSlots[i]._state == MergeSlot.eMergeSlotState.FULL))
			{
				goldPerSec += GameData._pInstance.GetMonsterGoldPerSecond(MergeManager._pInstance._pMergeSlots[i]._monsterIndex);
			}
		}


		// Include OmNom
		if ((includeOmNom == true) && (OmNomController._pInstance != null))
			goldPerSec += OmNomController._pInstance._pOmnomGoldPerSecond;


		double totalSeconds = (double)(minutes * 60);
		double returnedGold = goldPerSec * totalSeconds;


		return returnedGold;
	}

	public double GetMaxGoldPerSecond(bool includeOmNom = true, bool useInplayOnly = false)
	{
		if ((MergeManager._pInstance == null) || (GameData._pInstance == null))
			return 0;

		if (MergeManager._pInstance._pMergeSlots == null)
			return 0;


		double goldPerSec = 0;
		for (int i = 0; i < MergeManager._pInstance._pMergeSlots.Count; i++)
		{
			// useInplayOnly narrows the sum to INPLAY slots. Otherwise FULL slots count as well.
			if (useInplayOnly == true)
			{
				if (MergeManager._pInstance._pMergeSlots[i]._state == MergeSlot.eMergeSlotState.INPLAY)
					goldPerSec += GameData._pInstance.GetMonsterGoldPerSecond(MergeManager._pInstance._pMergeSlots[i]._monsterIndex);
			}
			else
			{
				if ((MergeManager._pInstance._pMergeSlots[i]._state == MergeSlot.eMergeSlotState.INPLAY)
				|| (MergeManager._pInstance._pMergeSlots[i]._state == MergeSlot.eMergeSlotState.FULL))
				{
					goldPerSec += GameData._pInstance.GetMonsterGoldPerSecond(MergeManager._pInstance._pMergeSlots[i]._monsterIndex);
				}
			}
		}

		if(ControllerSubscription._pInstance._pIsPurchased == true)
		{
			if(GameData._pInstance._pMembershipSpeedMultipiler > 0)
				goldPerSec *= GameData._pInstance._pMembershipSpeedMultipiler;
		}

		// Tasty
		float tastyGoldPerSec = GameData._pInstance.GetUpgradeAmount(Upgrade.eUpgradeType.TASTY, ControllerUpgrades._pTastyLevel);
	
		if (tastyGoldPerSec > 0)
			goldPerSec += (goldPerSec * tastyGoldPerSec) / 100f;


		// Include OmNom
		if ((includeOmNom == true) && (OmNomController._pInstance != null))
			goldPerSec += OmNomController._pInstance._pOmnomGoldPerSecond;


		// OmNom's rate is added after the subscription and tasty scaling, so neither boosts it.
		// Spell multipliers are never applied in this estimate.
		return goldPerSec;
	}


	public static void OnEnterNursery()
	{
		// Only records the entry time. OnExitNursery measures from it, so entry must be recorded
		// first for the elapsed time to mean anything.
		_dateTimeEnterNursery = PrinoLix.InternetTime._pFallbackNow;
	}

	public static void OnExitNursery()
	{
		TimeSpan timeInNursery = (PrinoLix.InternetTime._pFallbackNow - _dateTimeEnterNursery);
		// Converts the elapsed time to minutes: 90 seconds in the nursery give 1.5 minutes, which
		// GetGoldFromTotalMinutes turns back into 90 seconds of slot and OmNom gold.
		double totalMinutes = timeInNursery.TotalSeconds / 60;

		// Uses the shared instance, so a controller must exist when the nursery is left.
		double totalCoins = _instance.GetGoldFromTotalMinutes(totalMinutes, true);
		ControllerCurrency.CoinsAdd(totalCoins, eEventReasonCurrencySoftGain.TIME_IN_NURSERY, eEventCurrencyType.FREE);
	}
}
