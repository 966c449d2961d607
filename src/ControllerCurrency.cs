using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton holding the coin, dust and gem totals. Dust and gems are kept XOR-scrambled in memory
/// and in PlayerPrefs, while coins are kept as a plain double. Every gain or spend saves its own
/// key right away.
/// </summary>
public class ControllerCurrency : MonoBehaviour, InitialisationProxy.ITarget
{

	//===========================================================
	//  KEYS
	//===========================================================
	private const string DEBUG_LOG_PREFIX			= "ControllerCurrency - ";

	// The keys for saving data
	private const string SAVE_KEY_COINS				= "CN";
	private const string SAVE_KEY_DUSTS				= "DU";
	private const string SAVE_KEY_GEMS				= "GM";
	private const string SAVE_KEY_TIME_SINCE_HARD_GAIN	= "TSHG";
	private const string SAVE_KEY_JUST_BOUGHT_HARD	= "JBH";
	private const string SAVE_KEY_IS_NOT_FIRST_TIME_USER = "CC_INFTU";
	private const string SAVE_KEY_SHOW_SHOP_NEW_ICON = "SSNI";


	// Starting currency values
	private const double COINS_DEFAULT				= 0;
	private const int DUSTS_DEFAULT					= 0;
	private const int GEMS_DEFAULT					= 3;

	// Keys for scrambling the data
	private const ulong GEMS_SCRAMBLE				= 4219597720518591941;
	private const ulong DUSTS_SCRAMBLE				= 4219597720518591941;
	private const ulong COINS_SCRAMBLE				= 4219597720518591941;


	//===========================================================
	//  VARIABLES
	//===========================================================
	// Singleton Instance
	private static ControllerCurrency _instance;

	private double _coins;						// The current amount of gold the player has	
	private ulong _dusts;						// The ulong number of dusts
	private ulong _gems;						// The ulong number of gems

	private bool _justBoughtHardCurrency;		// Did the player just buy some hard currency
	private float _timeSinceHardCurrencyGain;	// The time since hard currency has been gained

	private InitialisationState _initState;

	private bool _showShopNewIcon;

	// Gem bundle tracking
	private float _timeSinceGemBundlePurchase;
	private bool _isCountingTimeSinceGemBundlePurchase;


	//===========================================================
	//  ACCESSORS
	//===========================================================
	// The current gold total of the player
	public static double _pCoins
	{
		// Until an instance exists, reads fall back to the starting defaults, so UI can query
		// totals before the controller is created.
		get
		{
			if( _instance == null )
			{
				return COINS_DEFAULT;
			}

			return _instance._coins;
		}
		// Writes are silently dropped while there is no instance.
		private set
		{
			if( _instance != null )
			{
				_instance._coins = value;
			}
		}
	}

	// The total number of dusts the player has
	public static ulong _pDusts
	{
		get
		{
			if( _instance == null )
			{
				return DUSTS_DEFAULT;
			}


			// The field holds the scrambled form. XOR with the same key is its own inverse, so 3
			// stored as 3 ^ key reads back as (3 ^ key) ^ key = 3.
			return _instance._dusts ^ DUSTS_SCRAMBLE;
		}
		private set
		{
			if( _instance == null )
			{
				_instance._dusts = DUSTS_SCRAMBLE;
				return;
			}

			// Callers pass plain amounts, and only the scrambled form is ever written to the
			// field.
			_instance._dusts = value ^ DUSTS_SCRAMBLE;
		}
	}

	// The number of gems the player ahs
	public static ulong _pGems
	{
		get
		{
			if( _instance == null )
			{
				return 0;
			}

			// As with dust, the raw field is scrambled and only this getter returns the real
			// count.
			return _instance._gems ^ GEMS_SCRAMBLE;
		}
		private set
		{
			if( _instance == null )
			{
				_instance._gems = GEMS_SCRAMBLE;
				return;
			}

			_instance._gems = value ^ GEMS_SCRAMBLE;
		}
	}

	/// <summary>
	/// The initialisation proxy reads and writes this state to decide when this controller has
	/// finished loading.
	/// </summary>
	InitialisationState InitialisationProxy.ITarget._pInitialisationState
	{
		get { return _initState; }
		set { _initState = value; }
	}


	//===========================================================
	//  GAIN & SPEND
	//===========================================================
	public static void CoinsAdd( double coinsToAdd, eEventReasonCurrencySoftGain reason, eEventCurrencyType type )
	{
		// if we add 0, there's no point in continueing
		if( coinsToAdd == 0 )
		{
			// A zero add returns before any analytics, so no empty gain events are sent.
			return;
		}

		if( _instance == null )
		{
			return;
		}

		// If the amount we're adding is greater than what can be added
		if( double.MaxValue - coinsToAdd < _pCoins )
		{
			// Lower the amount to add (this might cause us to add nothing)
			coinsToAdd = double.MaxValue - _pCoins;
		}

		// Add coins
		_pCoins += coinsToAdd;

		// track total soft gain
		ProjectAnalyticsGlobals.IncrementTrackedParam(eProjectParamsTracked.SOFT_CURRENCY_GAINED, coinsToAdd);

		// track new amount
		ProjectAnalyticsGlobals.SetTrackedParam(eProjectParamsTracked.SOFT_CURRENCY_TOTAL, _pCoins);
		
		// Anayltics
		AnalyticsManager.OnCoinsGained( coinsToAdd, reason, type );

		// Save it
		PlayerPrefs.SetString( SAVE_KEY_COINS, _instance._coins.ToString() );
	}

	// Remove coins from the player
	public static void CoinsRemove( double coinsToRemove, eEventReasonCurrencySoftSpend reason )
	{
		// if the amount to remove is 0, we're done here
		if( coinsToRemove == 0 )
		{
			// A zero removal sends no analytics and does no save.
			return;
		}

		if( _instance == null )
		{
			return;
		}

		// if the amount we're removing is more than what we have
		if( _pCoins < coinsToRemove )
		{
			// Lower the amount to remove (this might cause us to remove nothing)
			coinsToRemove = _pCoins;
		}

		// Remove the coins
		_pCoins -= coinsToRemove;

		// track total soft spend
		ProjectAnalyticsGlobals.IncrementTrackedParam( eProjectParamsTracked.SOFT_CURRENCY_SPENT, coinsToRemove );

        // track new amount
        ProjectAnalyticsGlobals.SetTrackedParam( eProjectParamsTracked.SOFT_CURRENCY_TOTAL, _pCoins );
		
		// Analytics
		AnalyticsManager.OnCoinsSpent( coinsToRemove, reason );

		// Save it
		PlayerPrefs.SetString( SAVE_KEY_COINS, _instance._coins.ToString() );
	}


	// Add dusts to the player
	public static void DustsAdd( ulong dustsToAdd, eEventReasonCurrencySoftGain reason, eEventCurrencyType type )
	{
		// if we're adding nothing. we're done. theres nothing to add.
		if( dustsToAdd == 0 )
		{
			return;
		}

		if( _instance == null )
		{
			return;
		}

		// If the amount we're adding is greater than what can be added
		if( ulong.MaxValue - dustsToAdd < _pDusts )
		{
			// Lower the amount to add (this might cause us to add nothing)
			dustsToAdd = ulong.MaxValue - _pDusts;
		}

		// Add the dusts
		_pDusts += dustsToAdd;

		// Track it, as a number from 0 to max int
		ProjectAnalyticsGlobals.IncrementTrackedParam(eProjectParamsTracked.TOTAL_DUST_GOT, (int)dustsToAdd);

		// Save it
		PlayerPrefs.SetString( SAVE_KEY_DUSTS, _instance._dusts.ToString() );
	}

	// Remove dusts from the player
	public static void DustsRemove( ulong dustsToRemove, eEventReasonCurrencySoftSpend reason )
	{
		// If the amount to remove is 0, we're done here
		if( dustsToRemove == 0 )
		{
			return;
		}

		if( _instance == null )
		{
			return;
		}

		// if the amount we're removing is more than what we have
		if( _pDusts < dustsToRemove )
		{
			// Lower the amount to remove (this might cause us to remove nothing)
			dustsToRemove = _pDusts;
		}

		// Remove the dusts
		_pDusts -= dustsToRemove;

		// Track it, as a number from 0 to max int
		ProjectAnalyticsGlobals.IncrementTrackedParam( eProjectParamsTracked.TOTAL_DUST_SPENT, (int)dustsToRemove );

		// Save it
		PlayerPrefs.SetString( SAVE_KEY_DUSTS, _instance._dusts.ToString() );
	}




	// Add gems to the player
	public static void GemsAdd( ulong gemsToAdd, eEventReasonCurrencyHardGain reason, eEventCurrencyType type )
	{
		// if we're adding nothing. we're done. theres nothing to add.
		if( gemsToAdd == 0 )
		{
			return;
		}

		if( _instance == null )
		{
			return;
		}

		// If the amount we're adding is greater than what can be added
		if( ulong.MaxValue - gemsToAdd < _pGems )
		{
			// Lower the amount to add (this might cause us to add nothing)
			gemsToAdd = ulong.MaxValue - _pGems;
		}

		// Add the gems
		_pGems += gemsToAdd;

		// Reset the time since gained for analytics
		_instance._timeSinceHardCurrencyGain = 0;

		// Track whether we just bought hard currency
		bool boughtHard = type == eEventCurrencyType.PAID;
		// This is set only for PAID gains. A FREE or DEBUG gain clears a pending "just bought"
		// flag.
		_instance._justBoughtHardCurrency = boughtHard;

		// track total hard gain
		ProjectAnalyticsGlobals.IncrementTrackedParam(eProjectParamsTracked.HARD_CURRENCY_GAINED_TOTAL, (int)gemsToAdd);
		// Paid and free gains go into separate totals. GemsRemove later reads the _CURRENT_ ones
		// back to split each spend.
		ProjectAnalyticsGlobals.IncrementTrackedParam( boughtHard ? eProjectParamsTracked.HARD_CURRENCY_GAINED_BOUGHT_TOTAL : eProjectParamsTracked.HARD_CURRENCY_GAINED_FREE_TOTAL, (int)gemsToAdd);
		// track current amount
		ProjectAnalyticsGlobals.IncrementTrackedParam( boughtHard ? eProjectParamsTracked.HARD_CURRENCY_CURRENT_BOUGHT : eProjectParamsTracked.HARD_CURRENCY_CURRENT_FREE, (int)gemsToAdd);

		// Analytics
		if(PrinoLix.Analytics.AnalyticsFacade._pInstance != null)
		{
			// The event is only sent when the analytics facade exists. Gems are still added and
			// saved without it.
			PrinoLix.Analytics.AnalyticsFacade._pInstance.CustomEvent( "CURRENCY_HARD_GAINED", new Dictionary<string, object>
				{
					{"value", gemsToAdd},
					{"reason", reason.ToString().ToLower()},
					{"level", ControllerLevel._pLevelCurrent},
					{"type", type.ToString().ToLower()},
				});
		}

		// Save it
		PlayerPrefs.SetString( SAVE_KEY_GEMS, _instance._gems.ToString() );
	}

	// Remove gems from the player
	public static void GemsRemove( ulong gemsToRemove, eEventReasonCurrencyHardSpend reason )
	{
		eEventCurrencyType type;
		// A convenience overload for callers that don't need to know whether paid gems were used.
		GemsRemove( gemsToRemove, reason, out type );
	}

	// Remove gems from the player
	public static void GemsRemove( ulong gemsToRemove, eEventReasonCurrencyHardSpend reason, out eEventCurrencyType gemsTypeOut )
	{
		// If the amount to remove is 0, we're done here
		if( gemsToRemove == 0 )
		{
			// FREE is reported when nothing was removed.
			gemsTypeOut = eEventCurrencyType.FREE;
			return;
		}

		if( _instance == null )
		{
			gemsTypeOut = eEventCurrencyType.FREE;
			return;
		}

		// if the amount we're removing is more than what we have
		if( _pGems < gemsToRemove )
		{
			// Lower the amount to remove (this might cause us to remove nothing)
			gemsToRemove = _pGems;
		}

		// Remove the gems
		_pGems -= gemsToRemove;

		// Track only if this is actually a removal
		if( reason != eEventReasonCurrencyHardSpend.DEVELOPMENT_RESET )
		{
			// track total hard spend
			ProjectAnalyticsGlobals.IncrementTrackedParam(eProjectParamsTracked.HARD_CURRENCY_PURCHASES, 1 );
			ProjectAnalyticsGlobals.IncrementTrackedParam(eProjectParamsTracked.HARD_CURRENCY_SPENT_TOTAL, (int)gemsToRemove );
		}

		// calc track of current values
		ulong hardPaidGems = (ulong)ProjectAnalyticsGlobals.GetTrackedParam(eProjectParamsTracked.HARD_CURRENCY_CURRENT_BOUGHT);
		ulong hardFreeGems = (ulong)ProjectAnalyticsGlobals.GetTrackedParam(eProjectParamsTracked.HARD_CURRENCY_CURRENT_FREE);
		// track last type of gems spent
		ulong gemsTypeShown = 0; // must be set since we can't derrerence properly in the if below
		ulong gemsTypeHidden = 0; // paid gems that were spent
		// Free gems are spent before paid ones. Example: with free 5 and paid 10, removing 8
		// reports 5 free and 3 paid, leaves paid at 7 and free at 0, and sets the out type to
		// PAID.
		if( gemsToRemove > hardFreeGems )
		{
			// user spent gems bought within the game
			gemsTypeOut = eEventCurrencyType.PAID;

			// set gems spent as paid gems spent
			gemsToRemove -= hardFreeGems;
			gemsTypeShown = hardFreeGems;
			hardFreeGems = 0;

			// reduce by paid gems
			if( gemsToRemove > hardPaidGems )
			{
				// this means an all-time spend
				gemsToRemove -= hardPaidGems;
				gemsTypeHidden = hardPaidGems;
				hardPaidGems = 0;
			}
			else
			{
				// reduce from current paid
				hardPaidGems -= gemsToRemove;
				gemsTypeHidden = gemsToRemove;
			}
		}
		else
		{
			// only free gems were spent
			gemsTypeOut = eEventCurrencyType.FREE;

			// use up the free gems first
			hardFreeGems -= gemsToRemove;
			gemsTypeShown = gemsToRemove;
		}
		
		// update current param
		ProjectAnalyticsGlobals.SetTrackedParam( eProjectParamsTracked.HARD_CURRENCY_CURRENT_BOUGHT, hardPaidGems );
		ProjectAnalyticsGlobals.SetTrackedParam( eProjectParamsTracked.HARD_CURRENCY_CURRENT_FREE, hardFreeGems );

		// Anayltics
		if(PrinoLix.Analytics.AnalyticsFacade._pInstance != null)
		{
			// A mixed spend sends two CURRENCY_HARD_SPENT events, one per type. A part of zero
			// sends nothing.
			if(gemsTypeShown > 0)
			{
				PrinoLix.Analytics.AnalyticsFacade._pInstance.CustomEvent( "CURRENCY_HARD_SPENT", new Dictionary<string, object>
					{
						{"value", gemsTypeShown},
						{"reason", reason.ToString().ToLower()},
						{"level", ControllerLevel._pLevelCurrent},
						{"type", eEventCurrencyType.FREE.ToString().ToLower()},
						{"first_after_purchase", _instance._justBoughtHardCurrency ? 1 : 0},
						{"time_since_gain", (int)_instance._timeSinceHardCurrencyGain}
					});
			}

			if(gemsTypeHidden > 0)
			{
				PrinoLix.Analytics.AnalyticsFacade._pInstance.CustomEvent( "CURRENCY_HARD_SPENT", new Dictionary<string, object>
					{
						{"value", gemsTypeHidden},
						{"reason", reason.ToString().ToLower()},
						{"level", ControllerLevel._pLevelCurrent},
						{"type", eEventCurrencyType.PAID.ToString().ToLower()},
						{"first_after_purchase", _instance._justBoughtHardCurrency ? 1 : 0},
						{"time_since_gain", (int)_instance._timeSinceHardCurrencyGain}
					});
			}

			// Calling this stops the bundle timer. So only the first spend after a bundle purchase
			// can report it, and later spends get 0.
			int secondsSinceBundlePurchase = _instance.GetSecondsSinceGemBundlePurchase();
			// Only spends strictly between 0 and 300 seconds after a bundle purchase are reported.
			// A spend that rounds to 0 seconds is not counted.
			if(secondsSinceBundlePurchase > 0 && secondsSinceBundlePurchase < 300)
				{
				AnalyticsManager.OnSpendHardCurrencyAfterBundlePurchase(secondsSinceBundlePurchase, reason);
			}
		}

		// This is cleared after every spend, so first_after_purchase is 1 for at most one spend
		// per paid gain.
		_instance._justBoughtHardCurrency = false;

		// Save it
		PlayerPrefs.SetString( SAVE_KEY_GEMS, _instance._gems.ToString() );
	}

	public static void SetShowShopNewIconState( bool state )
	{
		if( _instance == null )
		{
			return;
		}

		_instance._showShopNewIcon = state;
		// The value is persisted at once, so the icon state survives a restart without waiting for
		// a pause save.
		PlayerPrefs.SetInt( SAVE_KEY_SHOW_SHOP_NEW_ICON, state ? 1 : 0 );
	}

	public static bool GetShowShopNewIconState()
	{
		// Just in case
		if( _instance == null )
		{
			return false;
		}
		
		return _instance._showShopNewIcon;
	}

	//===========================================================
	//  ENGINE
	//===========================================================
	private void Awake()
	{
		// If the instance already exists
		if( _instance != null )
		{
			// The first instance wins. Later copies destroy their own GameObject before
			// subscribing to anything.
			Debug.LogWarning( DEBUG_LOG_PREFIX + "controller ralready exists, deleting this duplicate: " + gameObject.name );

			// Destroy this one
			Destroy( gameObject );

			// And that's it
			return;
		}

		// Make this controller persistent
		DontDestroyOnLoad( gameObject );

		// Set the instance to this
		_instance = this;

		// The flag is written before the grant, so the starting gold is given only once. If
		// GameData is missing at that moment, the grant is skipped for good.
		if( !PlayerPrefs.HasKey( SAVE_KEY_IS_NOT_FIRST_TIME_USER ) )
		{
			PlayerPrefs.SetInt( SAVE_KEY_IS_NOT_FIRST_TIME_USER, 1 );

			if( GameData._pInstance != null )
			{
				CoinsAdd( GameData._pInstance._pFirstTimeUserGold, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE );
			}
		}

		// Subscribe gem bundle purchase actions here to avoid initailisation order issues
		GemShopSlot._OnGemBundlePurchased += OnGemBundlePurchased;
		// Both the shop slot and the missing-gems popup start the same bundle timer.
		Screen_GemPurchasePopup._OnMissingGemBundlePurchased += OnGemBundlePurchased;
	}

	private void Start()
	{
	}

	private void OnGemBundlePurchased()
	{
		// A new purchase restarts the timer even if an earlier one was never consumed by a spend.
		_isCountingTimeSinceGemBundlePurchase = true;
		_timeSinceGemBundlePurchase = 0.0f;
	}

	private void Update()
	{
		// increase time since gains for tracking
		_timeSinceHardCurrencyGain += Time.deltaTime;

		// tracking time strapped spends in gem bundle mode
		if(_isCountingTimeSinceGemBundlePurchase)
		{
			// This only runs while a bundle purchase is waiting to be matched to a spend.
			_timeSinceGemBundlePurchase += Time.deltaTime;
		}
	}

	/// <summary>
	/// Returns whole seconds rounded to the nearest, and 0 when no purchase is pending. This is not
	/// a pure getter, because it ends the pending state.
	/// </summary>
	public int GetSecondsSinceGemBundlePurchase()
	{
		// not counting, so nothing to return
		if(!_isCountingTimeSinceGemBundlePurchase)
		{
			return 0;
		}

		// stop counting and return elapsed seconds
		_isCountingTimeSinceGemBundlePurchase = false;
		return Mathf.RoundToInt(_timeSinceGemBundlePurchase);
	}

	/// <summary>
	/// A destroyed duplicate also runs this. The instance check keeps it from clearing the
	/// surviving singleton.
	/// </summary>
	private void OnDestroy()
	{
		// If this is the current instance
		if( _instance == this )
		{
			// Remove the instance
			_instance = null;
		}

		// Unsubscribe
		GemShopSlot._OnGemBundlePurchased -= OnGemBundlePurchased;

		Screen_GemPurchasePopup._OnMissingGemBundlePurchased -= OnGemBundlePurchased;
	}

	/// <summary>
	/// The tracking values are written on both pause and resume, but PlayerPrefs.Save is only
	/// forced when pausing.
	/// </summary>
	private void OnApplicationPause( bool pause )
	{
		// Save hard currency tracking
		PlayerPrefs.SetFloat( SAVE_KEY_TIME_SINCE_HARD_GAIN, _timeSinceHardCurrencyGain );
		PlayerPrefs.SetInt( SAVE_KEY_JUST_BOUGHT_HARD, _justBoughtHardCurrency ? 1 : 0 );

		// If pausing, save
		if( pause )
		{
			PlayerPrefs.Save();
		}
	}

	void InitialisationProxy.ITarget.OnStartInitialising()
	{
		Debug.Log( DEBUG_LOG_PREFIX + "Starting Currency Controller Init" );
		// Loading is synchronous, so the state is FINISHED before the first OnUpdateInitialising
		// poll.
		_initState = InitialisationState.FINISHED;



		// Get dust
		_dusts = PlayerPrefs.HasKey( SAVE_KEY_DUSTS ) ? ulong.Parse( PlayerPrefs.GetString( SAVE_KEY_DUSTS ) ) : ( (ulong)DUSTS_DEFAULT ^ DUSTS_SCRAMBLE );

		Debug.Log( DEBUG_LOG_PREFIX + "Dusts On Load: " + _pDusts );

		// Get gems
		_gems = PlayerPrefs.HasKey( SAVE_KEY_GEMS ) ? ulong.Parse( PlayerPrefs.GetString( SAVE_KEY_GEMS ) ) : ( (ulong)GEMS_DEFAULT ^ GEMS_SCRAMBLE );

		Debug.Log( DEBUG_LOG_PREFIX + "Gems On Load: " + _pGems );

		// Get gold
		if( PlayerPrefs.HasKey( SAVE_KEY_COINS ) )
		{
			// This goes through the setter, which is fine because the instance is set in Awake.
			// Without a saved key, coins keep the field's initial value.
			_pCoins = double.Parse( PlayerPrefs.GetString( SAVE_KEY_COINS ) );
		}

		Debug.Log( DEBUG_LOG_PREFIX + "Coins On Load: " + _pCoins );

		// Get whether we just bought hard
		_timeSinceHardCurrencyGain = PlayerPrefs.HasKey( SAVE_KEY_TIME_SINCE_HARD_GAIN ) ? PlayerPrefs.GetFloat( SAVE_KEY_TIME_SINCE_HARD_GAIN ) : 0;

		// This resets before reading so a missing key means "not just bought".
		_justBoughtHardCurrency = false;
		if( PlayerPrefs.HasKey( SAVE_KEY_JUST_BOUGHT_HARD ) )
		{
			_justBoughtHardCurrency = PlayerPrefs.GetInt( SAVE_KEY_JUST_BOUGHT_HARD ) == 1;
		}

		_showShopNewIcon = false;
		if( PlayerPrefs.HasKey( SAVE_KEY_SHOW_SHOP_NEW_ICON ) )
		{
			_showShopNewIcon = PlayerPrefs.GetInt( SAVE_KEY_SHOW_SHOP_NEW_ICON ) == 1;
		}


		// The debug menus are registered only after the currencies have loaded, so CLEAR ALL reads
		// real totals.
		AddDebugMenu();

		Debug.Log( DEBUG_LOG_PREFIX + "Currency Controller Init COMPLETE" );
	}

	InitialisationState InitialisationProxy.ITarget.OnUpdateInitialising()
	{
		return _initState;
	}

	//===========================================================
	//  DEBUG
	//===========================================================
	private void AddDebugMenu()
	{
		//Gold
		MirevexDebugMenu rootMenuGold = new MirevexDebugMenu( "GOLD CHEATS" );
		// Cheat grants are tagged DEBUG, so they reach analytics as gains of that type.
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "10", delegate() { CoinsAdd( 10, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "100", delegate() { CoinsAdd( 100, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "1k", delegate() { CoinsAdd( 1000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "10k", delegate() { CoinsAdd( 10000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "100k", delegate() { CoinsAdd( 100000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "1M", delegate() { CoinsAdd( 1000000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "10M", delegate() { CoinsAdd( 10000000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "100M", delegate() { CoinsAdd( 100000000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "1B", delegate() { CoinsAdd( 1000000000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "100B", delegate() { CoinsAdd( 100000000000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "100T", delegate() { CoinsAdd( 100000000000000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "100Q", delegate() { CoinsAdd( 100000000000000000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "1000Q", delegate() { CoinsAdd( 1000000000000000000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );

		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "1000aa", delegate() { CoinsAdd( 1000000000000000000 * 1e3, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "1000ab", delegate() { CoinsAdd( 1000000000000000000 * 1e6, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "1000ac", delegate() { CoinsAdd( 1000000000000000000 * 1e9, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "1000ad", delegate() { CoinsAdd( 1000000000000000000 * 1e12, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "1000ae", delegate() { CoinsAdd( 1000000000000000000 * 1e15, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );

		// CLEAR ALL goes through CoinsRemove, so it is still tracked as a spend, with reason
		// DEVELOPMENT_RESET.
		rootMenuGold.AddButton( new MirevexDebugMenuButton( rootMenuGold, "CLEAR ALL", delegate() { CoinsRemove( _pCoins, eEventReasonCurrencySoftSpend.DEVELOPMENT_RESET ); } ) );
		MirevexDebugMenuManager.RegisterRootDebugMenu( rootMenuGold );

		//Dust
		MirevexDebugMenu rootMenuDust = new MirevexDebugMenu( "DUST CHEATS" );
		rootMenuDust.AddButton( new MirevexDebugMenuButton( rootMenuDust, "1", delegate() { DustsAdd( 1, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuDust.AddButton( new MirevexDebugMenuButton( rootMenuDust, "10", delegate() { DustsAdd( 10, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuDust.AddButton( new MirevexDebugMenuButton( rootMenuDust, "100", delegate() { DustsAdd( 100, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuDust.AddButton( new MirevexDebugMenuButton( rootMenuDust, "1000", delegate() { DustsAdd( 1000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuDust.AddButton( new MirevexDebugMenuButton( rootMenuDust, "10000", delegate() { DustsAdd( 10000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuDust.AddButton( new MirevexDebugMenuButton( rootMenuDust, "100000", delegate() { DustsAdd( 100000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuDust.AddButton( new MirevexDebugMenuButton( rootMenuDust, "1000000", delegate() { DustsAdd( 1000000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuDust.AddButton( new MirevexDebugMenuButton( rootMenuDust, "10000000", delegate() { DustsAdd( 10000000, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.DEBUG ); } ) );
		rootMenuDust.AddButton( new MirevexDebugMenuButton( rootMenuDust, "CLEAR ALL", delegate() { DustsRemove( _pDusts, eEventReasonCurrencySoftSpend.DEVELOPMENT_RESET ); } ) );
		MirevexDebugMenuManager.RegisterRootDebugMenu( rootMenuDust );

		//Gems
		MirevexDebugMenu rootMenuGems = new MirevexDebugMenu( "GEM CHEATS" );
		rootMenuGems.AddButton( new MirevexDebugMenuButton( rootMenuGems, "1", delegate() { GemsAdd( 1, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGems.AddButton( new MirevexDebugMenuButton( rootMenuGems, "10", delegate() { GemsAdd( 10, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGems.AddButton( new MirevexDebugMenuButton( rootMenuGems, "100", delegate() { GemsAdd( 100, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGems.AddButton( new MirevexDebugMenuButton( rootMenuGems, "1000", delegate() { GemsAdd( 1000, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.DEBUG ); } ) );
		rootMenuGems.AddButton( new MirevexDebugMenuButton( rootMenuGems, "10000", delegate() { GemsAdd( 10000, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.DEBUG ); } ) );
		// Because of the DEVELOPMENT_RESET reason, this clear is kept out of purchase and spend
		// totals in GemsRemove.
		rootMenuGems.AddButton( new MirevexDebugMenuButton( rootMenuGems, "CLEAR ALL", delegate() { GemsRemove( _pGems, eEventReasonCurrencyHardSpend.DEVELOPMENT_RESET ); } ) );
		MirevexDebugMenuManager.RegisterRootDebugMenu( rootMenuGems );


		// Spells
		MirevexDebugMenu rootMenuSpells = new MirevexDebugMenu( "SPELLS" );
		rootMenuSpells.AddButton( new MirevexDebugMenuButton( rootMenuSpells, "COINS", delegate() { ControllerSpells.CastSpell( ControllerSpells.eSpells.DOUBLE_COINS, new object[] { Vector3.zero } ); } ) );
		rootMenuSpells.AddButton( new MirevexDebugMenuButton( rootMenuSpells, "BEZERKER", delegate() { ControllerSpells.CastSpell( ControllerSpells.eSpells.BEZERKER_MODE, new object[] { Vector3.zero } ); } ) );
		MirevexDebugMenuManager.RegisterRootDebugMenu( rootMenuSpells );

		// Nommies
		MirevexDebugMenu rootMenuNommies = new MirevexDebugMenu( "NOMMIES" );
		rootMenuNommies.AddButton( new MirevexDebugMenuButton( rootMenuSpells, "INCREASE LEVEL SEEN", delegate() { ControllerLevel._pHighestMonsterIndexSeen += 1; } ) );
		MirevexDebugMenuManager.RegisterRootDebugMenu( rootMenuNommies );

		//Currency Screen
		MirevexDebugMenu rootMenuScreen = new MirevexDebugMenu("CURRENCY SCREEN");
		rootMenuScreen.AddButton(new MirevexDebugMenuButton(rootMenuSpells, "SHOW", delegate() { 
			if(Screen_CurrencyTest._pInstance != null)
			{
				Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_CurrencyTest._pInstance, null, null);
			}
		}));
		MirevexDebugMenuManager.RegisterRootDebugMenu(rootMenuScreen);
	}
}
