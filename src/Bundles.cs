/*
 * Holds the store bundle catalogue as a ScriptableObject: designer-set level bundles, two welcome
 * bundles, a super bundle and three gold statue product ids. Awake and Configure both build the
 * in-game view, which is a fresh list of level bundles plus references to the single bundles. The
 * Find methods search only that view, so they return null until one of those two has run.
 * Configure then overlays per-level values from a JSON array, matched to level bundles by index,
 * and fills welcome and super bundle values from the GameData singleton.
 */
using System.Collections.Generic;
using UnityEngine;

using LitJson;

public class Bundles : ScriptableObject
{
    #region Constants
    private const string DEBUG_LOG_PREFIX = "[LevelBundles] ";

    /// <summary>
    /// Keys read from each element of the array passed to Configure; the lookup uses these string
    /// values, not the constant names, so a config must use the text exactly as written here.
    /// </summary>
    private const string KEY_PARAM_FOREST_LEVEL = "Forest Level";
    private const string KEY_PARAM_REWARD_GEMS = "Reward Games";
    private const string KEY_PARAM_REWARD_GIFTREGULAR = "Reward Gift Regular";
    private const string KEY_PARAM_REWARD_GIFTPREMIUM = "Reward Gift Premium";
    private const string KEY_PARAM_REWARD_GIFTDAILY = "Reward Gift Daily";
    private const string KEY_PARAM_REWARD_DOUBLE_GOLD = "Reward Double Gold";
    private const string KEY_PARAM_REWARD_EARNINGS = "Reward Earnings";
    private const string KEY_PARAM_TIMES_VALUE = "Times Value";
    private const string KEY_PARAM_DAYS_ACTIVE = "Hours Active";
    #endregion
    

    #region Serialized Vars
    /// <summary>
    /// Product ids only: gold statue bundles have no Bundle data here, and
    /// _pGoldStatueBundleProductId picks one of the three.
    /// </summary>
    [Header("Gold Statue Bundle")]
    [SerializeField]
    private string _goldStatueBundle1ProductId;
    [SerializeField]
    private string _goldStatueBundle2ProductId;
    [SerializeField]
    private string _goldStatueBundle3ProductId;
    
    [Header("Welcome Bundles")]
    [SerializeField]
    private Bundle _welcomeBundle1;
    [SerializeField]
    private Bundle _welcomeBundle2;

    [Header("Super Bundle")]
    [SerializeField]
    private Bundle _superBundle;

    /// <summary>
    /// Order matters: Configure applies JSON element i to entry i, so reordering this array shifts
    /// which config lands on which bundle.
    /// </summary>
    [Header("Level Bundles")]

    [SerializeField]
    private Bundle[] _levelBundles;
    #endregion

    #region Private Vars
    /// <summary>
    /// The list is new on each build, but it holds the same Bundle objects as _levelBundles, so the
    /// setters used in Configure change the serialized entries themselves.
    /// </summary>
    private List<Bundle> _levelBundlesInGame;
    /// <summary>
    /// Plain references to the serialized welcome and super bundles, so changes made through them
    /// also appear on the originals.
    /// </summary>
    private Bundle _welcomeBundle1InGame;
    private Bundle _welcomeBundle2InGame;
    private Bundle _superBundleInGame;
    #endregion

    #region Properties
    public List<Bundle> _pBundles
    {
        get
        {
            return this._levelBundlesInGame;
        }
    }

    public Bundle _pWelcomeBundle1InGame
    {
        get
        {
            return this._welcomeBundle1InGame;
        }
    }

    public Bundle _pWelcomeBundle2InGame
    {
        get
        {
            return this._welcomeBundle2InGame;
        }
    }

    public string _pGoldStatueBundle1ProductId
    {
        get
        {
            return this._goldStatueBundle1ProductId;
        }
    }
    public string _pGoldStatueBundle2ProductId
    {
        get
        {
            return this._goldStatueBundle2ProductId;
        }
    }
    public string _pGoldStatueBundle3ProductId
    {
        get
        {
            return this._goldStatueBundle3ProductId;
        }
    }

    /// <summary>
    /// Reads GameData's selector on every access: 1 gives bundle 1, 2 gives bundle 2, and any other
    /// value, such as 0 or 3, falls through to bundle 3.
    /// </summary>
    public string _pGoldStatueBundleProductId
    {
        get
        {
            if (GameData._pInstance._pGoldStatueBundleToUse == 1)
            {
                return this._pGoldStatueBundle1ProductId;
            }
            else if (GameData._pInstance._pGoldStatueBundleToUse == 2)
            {
                return this._pGoldStatueBundle2ProductId;
            }
            else
            {
                return this._pGoldStatueBundle3ProductId;
            }
        }
    }

    public Bundle _pSuperBundleInGame
    {
        get
        {
            return this._superBundleInGame;
        }
    }
    #endregion

    /// <summary>
    /// Null before the list is built; otherwise List.Find returns the first match in authored
    /// order, so with duplicate ids the earlier entry wins, or null when nothing matches.
    /// </summary>
    public Bundle FindBundleByProductId(string productId)
    {
        if (this._levelBundlesInGame == null)
        {
            return null;
        }

        return this._levelBundlesInGame.Find(delegate(Bundle b)
        {
            return (b._pProductId == productId);
        });
    }

    /// <summary>
    /// Welcome bundle 1 is checked first, so it wins if both share a product id.
    /// </summary>
    public Bundle FindWelcomeBundleByProductId(string productId)
    {
        if ((this._welcomeBundle1InGame != null) && 
            (productId == this._welcomeBundle1InGame._pProductId))
        {
            return this._welcomeBundle1InGame;
        }
        else if ((this._welcomeBundle2InGame != null) &&
                 (productId == this._welcomeBundle2InGame._pProductId))
        {
            return this._welcomeBundle2InGame;
        }


        return null;
    }

    public Bundle FindSuperBundleByProductId(string productId)
    {
        if ((this._superBundleInGame != null) &&
            (productId == this._superBundleInGame._pProductId))
        {
            return this._superBundleInGame;
        }


        return null;
    }

    /// <summary>
    /// Builds the view from serialized data alone, so lookups work before any config arrives.
    /// </summary>
    public void Awake()
    {
        this._levelBundlesInGame = new List<Bundle>(this._levelBundles);

        this._welcomeBundle1InGame = this._welcomeBundle1;
        this._welcomeBundle2InGame = this._welcomeBundle2;
        this._superBundleInGame = this._superBundle;
    }

    /// <summary>
    /// Anything after the reset is skipped when configData is null, is not an array, or has a
    /// different count than _levelBundles. In those cases the level bundles get no JSON values, and
    /// the welcome and super bundles are not refreshed from GameData either.
    /// </summary>
    public void Configure(JsonData configData)
    {
        // Rebuilt first so every early return still leaves the lookups populated; because the
        // Bundle objects are shared, values written by an earlier call stay in them.
        this._levelBundlesInGame = new List<Bundle>(this._levelBundles);
        this._welcomeBundle1InGame = this._welcomeBundle1;
        this._welcomeBundle2InGame = this._welcomeBundle2;
        this._superBundleInGame = this._superBundle;

        if (configData == null)
        {
            return;
        }

        if (!configData.IsArray)
        {
            return;
        }

        // Elements map to bundles by position, so a count mismatch rejects the whole array instead
        // of applying it misaligned: 5 level bundles and a 4-element array change nothing.
        if (configData.Count != this._levelBundlesInGame.Count)
        {
            return;
        }

        for (int i = 0; i < configData.Count; i++)
        {
            // A null element or null slot is skipped, and that bundle keeps its current values.
            if ((configData[i] != null) &&
                (this._levelBundlesInGame[i] != null))
            {
                // Each of these three passes the bundle's current value as TryGetInt's fallback
                // argument.
                this._levelBundlesInGame[i]._pForestLevel = configData[i].TryGetInt(KEY_PARAM_FOREST_LEVEL, this._levelBundlesInGame[i]._pForestLevel);
                this._levelBundlesInGame[i]._pTimesValue = configData[i].TryGetInt(KEY_PARAM_TIMES_VALUE, this._levelBundlesInGame[i]._pTimesValue);
                this._levelBundlesInGame[i]._pHours = configData[i].TryGetInt(KEY_PARAM_DAYS_ACTIVE, this._levelBundlesInGame[i]._pHours);

                int value;
                
                // Rewards are rebuilt from scratch, reading each amount with fallback 0 and adding
                // only amounts above 0, in a fixed order: gems, regular gift, premium gift, daily
                // gift, double gold, earnings. For example, Reward Games 50 and Reward Gift Daily
                // 2 yield [GEMS 50, DAILY_GIFT 2]; if every amount read is 0 or less, the bundle
                // gets an empty array.
                List<Reward> rewards = new List<Reward>();
                value = configData[i].TryGetInt(KEY_PARAM_REWARD_GEMS, 0);
                if (value > 0) { rewards.Add(new Reward(ControllerBundles.eBundleItem.GEMS, value)); }
                value = configData[i].TryGetInt(KEY_PARAM_REWARD_GIFTREGULAR, 0);
                if (value > 0) { rewards.Add(new Reward(ControllerBundles.eBundleItem.REGULAR_GIFT, value)); }
                value = configData[i].TryGetInt(KEY_PARAM_REWARD_GIFTPREMIUM, 0);
                if (value > 0) { rewards.Add(new Reward(ControllerBundles.eBundleItem.PREMIUM_GIFT, value)); }
                value = configData[i].TryGetInt(KEY_PARAM_REWARD_GIFTDAILY, 0);
                if (value > 0) { rewards.Add(new Reward(ControllerBundles.eBundleItem.DAILY_GIFT, value)); }
                value = configData[i].TryGetInt(KEY_PARAM_REWARD_DOUBLE_GOLD, 0);
                if (value > 0) { rewards.Add(new Reward(ControllerBundles.eBundleItem.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD, value)); }
                value = configData[i].TryGetInt(KEY_PARAM_REWARD_EARNINGS, 0);
                if (value > 0) { rewards.Add(new Reward(ControllerBundles.eBundleItem.EARNINGS, value)); }

                this._levelBundlesInGame[i]._pRewards = rewards.ToArray();
            }
        }

        // Welcome bundles take hours, times value and rewards from GameData, not from the JSON;
        // this runs only when the array was accepted above.
        this._welcomeBundle1InGame._pHours = GameData._pInstance._pWelcomeBundle1HourActive;
        this._welcomeBundle1InGame._pTimesValue = GameData._pInstance._pWelcomeBundle1TimesValue;

        // Positive amounts are added in the order daily gift, double gold, earnings, gems, no ads,
        // premium gift, regular gift. This order and the positive-only rule are reused for welcome
        // bundle 2 and the super bundle.
        List<Reward> wb1Rewards = new List<Reward>();
        if (GameData._pInstance._pWelcomeBundle1DailyGifts > 0) { wb1Rewards.Add(new Reward(ControllerBundles.eBundleItem.DAILY_GIFT, GameData._pInstance._pWelcomeBundle1DailyGifts)); }
        if (GameData._pInstance._pWelcomeBundle1DoubleGold > 0) { wb1Rewards.Add(new Reward(ControllerBundles.eBundleItem.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD, GameData._pInstance._pWelcomeBundle1DoubleGold)); }
        if (GameData._pInstance._pWelcomeBundle1Earnings > 0) { wb1Rewards.Add(new Reward(ControllerBundles.eBundleItem.EARNINGS, GameData._pInstance._pWelcomeBundle1Earnings)); }
        if (GameData._pInstance._pWelcomeBundle1Gems > 0) { wb1Rewards.Add(new Reward(ControllerBundles.eBundleItem.GEMS, GameData._pInstance._pWelcomeBundle1Gems)); }
        if (GameData._pInstance._pWelcomeBundle1NoAds > 0) { wb1Rewards.Add(new Reward(ControllerBundles.eBundleItem.NO_ADS, GameData._pInstance._pWelcomeBundle1NoAds)); }
        if (GameData._pInstance._pWelcomeBundle1PremiumGifts > 0) { wb1Rewards.Add(new Reward(ControllerBundles.eBundleItem.PREMIUM_GIFT, GameData._pInstance._pWelcomeBundle1PremiumGifts)); }
        if (GameData._pInstance._pWelcomeBundle1RegularGifts > 0) { wb1Rewards.Add(new Reward(ControllerBundles.eBundleItem.REGULAR_GIFT, GameData._pInstance._pWelcomeBundle1RegularGifts)); }
        this._welcomeBundle1InGame._pRewards = wb1Rewards.ToArray();


        this._welcomeBundle2InGame._pHours = GameData._pInstance._pWelcomeBundle2HourActive;
        this._welcomeBundle2InGame._pTimesValue = GameData._pInstance._pWelcomeBundle2TimesValue;

        List<Reward> wb2Rewards = new List<Reward>();
        if (GameData._pInstance._pWelcomeBundle2DailyGifts > 0) { wb2Rewards.Add(new Reward(ControllerBundles.eBundleItem.DAILY_GIFT, GameData._pInstance._pWelcomeBundle2DailyGifts)); }
        if (GameData._pInstance._pWelcomeBundle2DoubleGold > 0) { wb2Rewards.Add(new Reward(ControllerBundles.eBundleItem.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD, GameData._pInstance._pWelcomeBundle2DoubleGold)); }
        if (GameData._pInstance._pWelcomeBundle2Earnings > 0) { wb2Rewards.Add(new Reward(ControllerBundles.eBundleItem.EARNINGS, GameData._pInstance._pWelcomeBundle2Earnings)); }
        if (GameData._pInstance._pWelcomeBundle2Gems > 0) { wb2Rewards.Add(new Reward(ControllerBundles.eBundleItem.GEMS, GameData._pInstance._pWelcomeBundle2Gems)); }
        if (GameData._pInstance._pWelcomeBundle2NoAds > 0) { wb2Rewards.Add(new Reward(ControllerBundles.eBundleItem.NO_ADS, GameData._pInstance._pWelcomeBundle2NoAds)); }
        if (GameData._pInstance._pWelcomeBundle2PremiumGifts > 0) { wb2Rewards.Add(new Reward(ControllerBundles.eBundleItem.PREMIUM_GIFT, GameData._pInstance._pWelcomeBundle2PremiumGifts)); }
        if (GameData._pInstance._pWelcomeBundle2RegularGifts > 0) { wb2Rewards.Add(new Reward(ControllerBundles.eBundleItem.REGULAR_GIFT, GameData._pInstance._pWelcomeBundle2RegularGifts)); }
        this._welcomeBundle2InGame._pRewards = wb2Rewards.ToArray();




        // The super bundle gets only times value and rewards here; its hours are left untouched.
        this._superBundleInGame._pTimesValue = GameData._pInstance._pSuperBundleTimesValue;

        List<Reward> superBundleRewards = new List<Reward>();
        if (GameData._pInstance._pSuperBundleDailyGifts > 0) { superBundleRewards.Add(new Reward(ControllerBundles.eBundleItem.DAILY_GIFT, GameData._pInstance._pSuperBundleDailyGifts)); }
        if (GameData._pInstance._pSuperBundleDoubleGold > 0) { superBundleRewards.Add(new Reward(ControllerBundles.eBundleItem.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD, GameData._pInstance._pSuperBundleDoubleGold)); }
        if (GameData._pInstance._pSuperBundleEarnings > 0) { superBundleRewards.Add(new Reward(ControllerBundles.eBundleItem.EARNINGS, GameData._pInstance._pSuperBundleEarnings)); }
        if (GameData._pInstance._pSuperBundleGems > 0) { superBundleRewards.Add(new Reward(ControllerBundles.eBundleItem.GEMS, GameData._pInstance._pSuperBundleGems)); }
        if (GameData._pInstance._pSuperBundleNoAds > 0) { superBundleRewards.Add(new Reward(ControllerBundles.eBundleItem.NO_ADS, GameData._pInstance._pSuperBundleNoAds)); }
        if (GameData._pInstance._pSuperBundlePremiumGifts > 0) { superBundleRewards.Add(new Reward(ControllerBundles.eBundleItem.PREMIUM_GIFT, GameData._pInstance._pSuperBundlePremiumGifts)); }
        if (GameData._pInstance._pSuperBundleRegularGifts > 0) { superBundleRewards.Add(new Reward(ControllerBundles.eBundleItem.REGULAR_GIFT, GameData._pInstance._pSuperBundleRegularGifts)); }
        this._superBundleInGame._pRewards = superBundleRewards.ToArray();
    }
}
