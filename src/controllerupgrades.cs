using UnityEngine;
using System.Collections.Generic;
using PrinoLix;
using PrinoLix.Ads;
using System;


/// <summary>
/// Controller Upgrades
/// </summary>
public class ControllerUpgrades:MonoBehaviour {
	
	#region Statics	
	private const string DEBUG_LOG_PREFIX = "ControllerUpgrades - ";

	private const string SAVE_KEY_TASTY_LEVEL = "TASTYLVL";
	private const string SAVE_KEY_DISCOUNT_LEVEL = "DISCOUNTLVL";
	private const string SAVE_KEY_IDLE_GATHERING_LEVEL = "IDLEGATHERINGLEVEL";
	private const string SAVE_KEY_IDLE_STORAGE_LEVEL = "IDLESTORAGELEVEL";
	private const string SAVE_KEY_DOUBLE_GOLD_LEVEL = "DOUBLEGOLDLEVEL";
	private const string SAVE_KEY_DOUBLE_GOLD_DURATION = "DGD_";
	private const string SAVE_KEY_DOUBLE_GOLD_PREV_TIME = "DGDPT_";

	public static ControllerUpgrades instance;
	
	private List<Upgrade> _upgradeSortedList = new List<Upgrade> ();
	private List<Upgrade> _upgradeAvailableList = new List<Upgrade> ();
	private List<Upgrade> _upgradeOwnedList = new List<Upgrade>();
	private List<Upgrade> _upgradeLockedList = new List<Upgrade>();

	public static List<Upgrade> _pSortedUpgradeList {get{return instance._upgradeSortedList;}}
	#endregion

	public string _upgradeUnlockTextNode;
	public string _upgradeUnlockTextNodePlayerLevel;
	
	private int _tastyLevel; // how tasty the gold is
	private int _discountLevel; // how expensive are upgrades
	private int _idleGatheringLevel;
	private int _idleStoragelevel;
	private int _doubleGoldLevel; // active boost, limited time.....

	private int _upgradeStatus;

	private bool _isPausingForAd;

	private float _doubleGoldDuration;

    // New system for Double Gold
    // As we are having packs that stack up durations
    // we need to keep track of them
    public static float _pDoubleGoldDuration {get{return instance._doubleGoldDuration; } set { instance._doubleGoldDuration = value; } }

    public Action _OnDoubleCoinBuff;    // Enable visual effects
    public Action _OnDoubleCoinBuffFinished;    // Disable visual effects

    

    #region properties

	public static int _pTastyLevel {get{return instance._tastyLevel;} set{instance._tastyLevel = value;}}
	public static int _pDiscountLevel {get{return instance._discountLevel;} set{instance._discountLevel = value;}}
	public static int _pIdleGatheringLevel {get{return instance._idleGatheringLevel;} set{instance._idleGatheringLevel = value;}}
	public static int _pIdleStoragelevel {get{return instance._idleStoragelevel;} set{instance._idleStoragelevel = value;}}
	public static int _pDoubleGoldLevel {get{return instance._doubleGoldLevel;} set{instance._doubleGoldLevel = value;}}

    public static bool _pDoubleGoldTimerActivated { get { return instance._doubleGoldDuration > 0f; } }

    #endregion

    /// <summary>
    /// Sets singleton reference and restores previous session data
    /// </summary>
    private void Awake () {
        // The return matters because it keeps the duplicate from overwriting instance or restoring
        // session data.
        if(instance != null) {
			Debug.LogWarning(DEBUG_LOG_PREFIX + "Controller already exists, deleting this duplicate: " + this.gameObject.name);
			Destroy(this.gameObject);
			return;
		}
		// Only the first instance survives scene loads. Later duplicates destroy themselves before
		// touching instance.
		DontDestroyOnLoad(this.gameObject);
		instance = this;

		// This already calls SetupUpgrades, so upgrade lists exist before Start runs SetupUpgrades
		// again.
		CheckPrevSessionData();
    }

	void Start() {
		SetupUpgrades();
	}

	/// <summary>
	/// Counts down the double gold timer while it is active
	/// </summary>
	void Update() {
		if(_pDoubleGoldTimerActivated) {
			_doubleGoldDuration -= Time.deltaTime;

			if (_doubleGoldDuration <= 0) {
				_doubleGoldDuration = 0;
				// This runs once, on the frame the timer reaches zero.
				_OnDoubleCoinBuffFinished?.Invoke();
            }
        }
    }

	/// <summary>
	/// Resets Upgrades For Level
	/// </summary>
	public void SetupUpgrades () {
		// The order matters here. The lists must be cleared before sorting, or entries are
		// duplicated. Owned flags must be set from the saved levels before SortUpgradeOrder reads
		// them.
		ResetLevels();
		GetUpgradeLevels ();
		LoadUpgradeList ();
		AddToSortedList ();
    }
	
    /// <summary>
    /// Gets current levels of upgrades from PlayerPrefs
    /// </summary>
    private void GetUpgradeLevels () {
		if(PlayerPrefs.HasKey(SAVE_KEY_TASTY_LEVEL)) {
			_pTastyLevel = PlayerPrefs.GetInt(SAVE_KEY_TASTY_LEVEL);
		} else {
			_pTastyLevel = 0;
		}

		if(PlayerPrefs.HasKey(SAVE_KEY_DISCOUNT_LEVEL)) {
			_pDiscountLevel = PlayerPrefs.GetInt(SAVE_KEY_DISCOUNT_LEVEL);
		} else {
			_pDiscountLevel = 0;
		}

		if(PlayerPrefs.HasKey(SAVE_KEY_IDLE_GATHERING_LEVEL)) {
			_pIdleGatheringLevel = PlayerPrefs.GetInt(SAVE_KEY_IDLE_GATHERING_LEVEL);
		} else {
			_pIdleGatheringLevel = 0;
		}

		if(PlayerPrefs.HasKey(SAVE_KEY_IDLE_STORAGE_LEVEL)) {
			_pIdleStoragelevel = PlayerPrefs.GetInt(SAVE_KEY_IDLE_STORAGE_LEVEL);
		} else {
			_pIdleStoragelevel = 0;
		}

		CheckIfUpgradeOwned (Upgrade.eUpgradeType.TASTY, _pTastyLevel);
		CheckIfUpgradeOwned (Upgrade.eUpgradeType.DISCOUNT, _pDiscountLevel);
		CheckIfUpgradeOwned (Upgrade.eUpgradeType.IDLE_GATHERING, _pIdleGatheringLevel);
		CheckIfUpgradeOwned (Upgrade.eUpgradeType.IDLE_STORAGE, _pIdleStoragelevel);
	}

	/// <summary>
	/// Defines soritng order of upgrades
	/// </summary>
	void LoadUpgradeList () {
		SortUpgradeOrder (Upgrade.eUpgradeType.TASTY);
		SortUpgradeOrder (Upgrade.eUpgradeType.DISCOUNT);
		SortUpgradeOrder (Upgrade.eUpgradeType.IDLE_GATHERING);
		SortUpgradeOrder (Upgrade.eUpgradeType.IDLE_STORAGE);
		SortUpgradeOrder (Upgrade.eUpgradeType.DOUBLE_GOLD);
	}

	/// <summary>
	/// Sorts upgrades of the given type into the owned, available and locked lists
	/// </summary>
	/// <param name="UpgradeType">Upgrade type.</param>
	private void SortUpgradeOrder(Upgrade.eUpgradeType UpgradeType) {
		for (int i = 0; i < GameData._pInstance._upgradeData._pUpgrade.Length; i++) {
			if (GameData._pInstance.GetUpgrade(i)._pUpgradeType == UpgradeType) {
				if (GameData._pInstance.GetUpgradeOwnedStatus (i)) {
					_upgradeOwnedList.Add (GameData._pInstance.GetUpgrade(i));
					GameData._pInstance.GetUpgrade(i)._pUpgradeStatus = Upgrade.eUpgradeStatus.OWNED;
				} else {
					bool upgradeAvalable = false;
					if (UpgradeType == Upgrade.eUpgradeType.TASTY) {
						// Only the unowned entry whose level equals the saved next level is
						// available, and higher levels stay locked.
						if (GameData._pInstance.GetUpgrade (i)._pUpgradeLevel == _pTastyLevel) {
							upgradeAvalable = true;
						}
					} else if (UpgradeType == Upgrade.eUpgradeType.DISCOUNT) {
						if (GameData._pInstance.GetUpgrade (i)._pUpgradeLevel == _pDiscountLevel) {
							upgradeAvalable = true;
						}
					} else if (UpgradeType == Upgrade.eUpgradeType.IDLE_GATHERING) {
						if (GameData._pInstance.GetUpgrade (i)._pUpgradeLevel == _pIdleGatheringLevel) {
							upgradeAvalable = true;
						}
					} else if (UpgradeType == Upgrade.eUpgradeType.IDLE_STORAGE) {
						if (GameData._pInstance.GetUpgrade (i)._pUpgradeLevel == _pIdleStoragelevel) {
							upgradeAvalable = true;
						}
					} else if (UpgradeType == Upgrade.eUpgradeType.DOUBLE_GOLD) {
						// Double gold has no level to match, so every unowned double gold entry is
						// always available to buy again.
						upgradeAvalable = true;
					}

					if (upgradeAvalable) {
						_upgradeAvailableList.Add (GameData._pInstance.GetUpgrade (i));
						GameData._pInstance.GetUpgrade (i)._pUpgradeStatus = Upgrade.eUpgradeStatus.AVAILABLE;
					} else {
						_upgradeLockedList.Add (GameData._pInstance.GetUpgrade (i));
						GameData._pInstance.GetUpgrade (i)._pUpgradeStatus = Upgrade.eUpgradeStatus.LOCKED;
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds to sorted list.
	/// </summary>
	private void AddToSortedList() {
		// The display order is available first, then owned, then locked, with each group keeping
		// the type order from LoadUpgradeList.
		foreach (Upgrade u in _upgradeAvailableList) {
			_upgradeSortedList.Add (u);
		}

		foreach (Upgrade g in _upgradeOwnedList) {
			_upgradeSortedList.Add (g);
		}

		foreach (Upgrade l in _upgradeLockedList) {
			_upgradeSortedList.Add (l);
		}
	}

	/// <summary>
	/// Checks if upgrade owned.
	/// </summary>
	/// <param name="UpgradeType">Upgrade type.</param>
	/// <param name="Level">Level.</param>
	private void CheckIfUpgradeOwned (Upgrade.eUpgradeType UpgradeType, int Level) {
		for (int i = 0; i < GameData._pInstance._upgradeData._pUpgrade.Length; i++) {
			if (GameData._pInstance.GetUpgrade (i)._pUpgradeType == UpgradeType) {
				// Levels start at 0. With a saved level of 3, levels 0 to 2 are owned and level 3
				// becomes the available one in SortUpgradeOrder.
				if (GameData._pInstance.GetUpgrade (i)._pUpgradeLevel < Level) {
					GameData._pInstance.GetUpgrade (i)._pUpgradeOwned = true;
				} else {
					GameData._pInstance.GetUpgrade (i)._pUpgradeOwned = false;
				}
			}
		}
	}

	/// <summary>
	/// Sets player prefs if upgrade owned
	/// </summary>
	/// <param name="upgrade">Upgrade.</param>
	/// <param name="Level">Level of upgrade purchased.</param>
	public void SetUpgradeOwned (Upgrade upgrade, int Level) {
		// Double gold is a timed booster, so it saves no level and is reported as an activation
		// instead of a permanent upgrade.
		if (upgrade._pUpgradeType != Upgrade.eUpgradeType.DOUBLE_GOLD) {
			string key = "";

			if (upgrade._pUpgradeType == Upgrade.eUpgradeType.TASTY) {
				key = SAVE_KEY_TASTY_LEVEL;

			} else if (upgrade._pUpgradeType == Upgrade.eUpgradeType.DISCOUNT) {
				key = SAVE_KEY_DISCOUNT_LEVEL;

			} else if (upgrade._pUpgradeType == Upgrade.eUpgradeType.IDLE_GATHERING) {
				key = SAVE_KEY_IDLE_GATHERING_LEVEL;

			} else if (upgrade._pUpgradeType == Upgrade.eUpgradeType.IDLE_STORAGE) {
				key = SAVE_KEY_IDLE_STORAGE_LEVEL;
			}

			// The saved value is the next level to buy, one above the purchased level.
			// CheckIfUpgradeOwned treats every level below it as owned.
			PlayerPrefs.SetInt (key, Level + 1);
			AnalyticsManager.OnPermanentUpgrade(upgrade._pUpgradeType.ToString(), Level + 1);
		} else {
			 AnalyticsManager.OnBoosterActivated(upgrade._pUpgradeType.ToString());
		}

		// A max-level upgrade is marked owned here, but SetupUpgrades below reassigns every
		// status, so this can be overwritten.
		if (upgrade._pUpgradeMaxLevel) {
			upgrade._pUpgradeStatus = Upgrade.eUpgradeStatus.OWNED;
		}

		// The lists are rebuilt so the UI reflects the purchase right away.
		SetupUpgrades ();
	}

	/// <summary>
	/// Resets the owned state of all upgrades and clears the upgrade lists
	/// </summary>
	private void ResetLevels () {
		for (int i = 0; i < GameData._pInstance._upgradeData._pUpgrade.Length; i++) {
			GameData._pInstance.GetUpgrade (i)._pUpgradeOwned = false;
		}

		_upgradeSortedList.Clear ();
		_upgradeAvailableList.Clear ();
		_upgradeOwnedList.Clear ();
		_upgradeLockedList.Clear ();
	}

	public void ActivateTimer(float duration) {
        // Hours become seconds, so 2 hours adds 7200. Adding to the remaining time lets packs
        // stack.
        duration = duration * 60 * 60; // Input is in hours
        _doubleGoldDuration += duration;
    }

    public string GetUpgradeUnlockLocalisedText() {
        string text = string.Empty;

        if (GameData._pInstance._pUsePlayerLevelFeature && ControllerPlayerLevel._pInstance != null)
        {
            text = LocalisationFacade.Instance.GetString(_upgradeUnlockTextNodePlayerLevel);
            // (X) in the localised string is replaced with the player level that unlocks upgrades.
            text = text.Replace("(X)", ControllerPlayerLevel._pInstance.GetLevelForFeatureUnlock(PlayerLevel.eReward.FEATURE_UPGRADES).ToString());
        }
        else
        {
            text = LocalisationFacade.Instance.GetString(_upgradeUnlockTextNode);
            // Without the player level feature, the nominal level count from GameData fills (X).
            text = text.Replace("(X)", GameData._pInstance._nomLevelToUnlockUpgrades.ToString());
        }

        return text;
    }

    /// <summary>
    /// Has to be called on app quit, losing focus or pausing
    /// </summary>
    void PrepareForSessionEnd()
    {
        PlayerPrefs.SetFloat(SAVE_KEY_DOUBLE_GOLD_DURATION, _doubleGoldDuration);
        // The timestamp is stored as text through ToString and read back with DateTime.TryParse
        // in CheckPrevSessionData; a value that no longer parses counts as no saved time.
        PlayerPrefs.SetString(SAVE_KEY_DOUBLE_GOLD_PREV_TIME, InternetTime._pFallbackNow.ToString());
        PlayerPrefs.Save();
    }

    void CheckPrevSessionData()
    {
        if(PlayerPrefs.HasKey(SAVE_KEY_DOUBLE_GOLD_DURATION))
        {
            _doubleGoldDuration = PlayerPrefs.GetFloat(SAVE_KEY_DOUBLE_GOLD_DURATION);
        }
        else
        {
            _doubleGoldDuration = 0;
        }

        DateTime prevDateTime;
        if(PlayerPrefs.HasKey(SAVE_KEY_DOUBLE_GOLD_PREV_TIME) && DateTime.TryParse(PlayerPrefs.GetString(SAVE_KEY_DOUBLE_GOLD_PREV_TIME), out prevDateTime))
        {
            DateTime now = InternetTime._pFallbackNow;

            // A saved time later than now, such as after the device clock is moved back, forfeits
            // the whole remaining boost instead of extending it.
            if(prevDateTime > now)
            {
                _doubleGoldDuration = 0;
            }
            else
            {
                // Elapsed real time since the last save is subtracted, so the boost keeps running
                // while the app is closed. Example: 3600 seconds saved and 1200 seconds away
                // leaves 2400.
                _doubleGoldDuration -= (float)now.Subtract(prevDateTime).TotalSeconds;
            }

            // Clamping to zero keeps _pDoubleGoldTimerActivated false and stops Update from
            // counting a negative duration.
            if(_doubleGoldDuration < 0)
            {
                _doubleGoldDuration = 0;
            }
        }

        SetupUpgrades();

        Debug.Log("[" + this.GetType().ToString() + "] Remaining Double Gold Seconds: " + _doubleGoldDuration);
    }

    public void OnApplicationQuit ()
    {
        PrepareForSessionEnd();
    }

    void OnApplicationPause(bool pause)
    {
        // If the user hits the home button etc we will get this call
        // But not when they intentionally dismiss a full screen ad
        // So, we need to query the AdFacade
        if(!pause)
        {
            if(!_isPausingForAd)
            {
                // A pause that did not come from an ad is handled like a new session, so the time
                // spent away is taken off the boost and the lists are rebuilt.
                CheckPrevSessionData();
            }
        }
        else
        {
            // The flag is taken at pause time because the resume call cannot tell whether the
            // pause came from a full screen ad. When it did, the elapsed-time deduction is skipped
            // on resume.
            _isPausingForAd = AdFacade._pInstance != null && AdFacade._pInstance._pIsShowingFullScreenAd;
            // The duration and timestamp are saved on every pause, since the app may be killed
            // without a quit call.
            PrepareForSessionEnd();
        }
    }

}
