/*
 * Turns gameplay, shop, ad, popup and tutorial callbacks into analytics events. Some are sent at
 * once through AnalyticsFacade, and others are tallied in static per-session dictionaries and
 * counters. OnSessionStarted clears those tallies and OnSessionCompleted flushes them as one event
 * per entry; the app pause cycle drives both, except when the pause came from a full-screen ad.
 * Separately, Update samples frame rate and scene load every _fpsSamplePeriod seconds, and every
 * _fpsEventPeriod seconds it packs the collected samples into one JSON string with averages.
 * Purchase, ad-count and chosen tutorial-stage milestones also go to the AppsFlyer analytics
 * system found in the scene.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PrinoLix;
using UnityEngine;
using PrinoLix.Ads;
using PrinoLix.Analytics;
using LitJson;
using UnityEngine.Purchasing;

public class AnalyticsManager : MonoBehaviour, InitialisationProxy.ITarget
{
	private const string LOG_TAG = "[AnalyticsManager] ";
	/// <summary>
	/// FPS_MEASURE_PERIOD is handed to FrameRateTracker. The sample and event periods are defaults
	/// for the serialized fields below, in seconds of realtimeSinceStartup.
	/// </summary>
	private const float FPS_MEASURE_PERIOD = 0.5f;
	private const float FPS_SAMPLE_PERIOD_DEFAULT = 2.0f;
	private const float FPS_EVENT_PERIOD_DEFAULT = 60.0f;

	/// <summary>
	/// Session tallies are static so the static On... hooks can add to them without an instance.
	/// Keys are enum names, joined with '|' where two enums make up a key, and OnSessionCompleted
	/// splits them back apart.
	/// </summary>
	private static Dictionary<string,int> _nomsGainedInSession = new Dictionary<string,int>();
	private static Dictionary<string,int> _nomMovesInSession = new Dictionary<string,int>();
	private static Dictionary<string, double> _coinsSpentInSession = new Dictionary<string, double>();
	private static Dictionary<string, double> _coinsGainedInSession = new Dictionary<string, double>();
	private static Dictionary<string, CoinLackData> _coinsLackingInSession = new Dictionary<string, CoinLackData>();
	private static Dictionary<ControllerSpells.eSpells, int> _spellsUsedInSession = new Dictionary<ControllerSpells.eSpells, int>();
	private static int _mergesMadeInSession = 0;
	private static int _nomsDiscoveredInSession = 0;
	private static IAnalyticsSystem _appsFlyerAnalyticsSystem;
	/// <summary>
	/// Looks up the AppsFlyer component and caches it once found. While the lookup returns null it
	/// is retried on every access, so SendAppsFlyerEvent starts working once the object exists.
	/// </summary>
	private static IAnalyticsSystem _pAppsFlyer
	{
		get
		{
			if(_appsFlyerAnalyticsSystem == null)
			{
				_appsFlyerAnalyticsSystem = SceneObjectReference.FindComponent<AnalyticsSystem_AppsFlyer>("AppsFlyerAnalyticsSystem");
			}
			return _appsFlyerAnalyticsSystem;
		}
	}

	private FrameRateTracker _fpsTracker = new FrameRateTracker(FPS_MEASURE_PERIOD);
	[SerializeField] private float _fpsSamplePeriod = FPS_SAMPLE_PERIOD_DEFAULT;
	[SerializeField] private float _fpsEventPeriod = FPS_EVENT_PERIOD_DEFAULT;
	/// <summary>
	/// Preallocated sample buffer, sized in InitFps. Only the first _fpsSampleCount entries hold
	/// data for the current event period, and entry 0 is overwritten with the averages when the
	/// event is sent.
	/// </summary>
	private FrameRateSample[] _fpsSamples;
	private int _fpsSampleCount;
	/// <summary>
	/// Reused across events: SendFrameRateEvent clears the builder and resets the writer rather
	/// than allocating new ones each period.
	/// </summary>
	private StringBuilder _fpsEventParamStrBuilder;
	private JsonWriter _fpsEventParamJsonWriter;
	private float _fpsNextSampleTime;
	private float _fpsNextEventTime;

	/// <summary>
	/// Measured with realtimeSinceStartup so time scale changes do not affect session_time.
	/// </summary>
	private float _sessionStartTime;
	private int _levelsCompletedCount;
	/// <summary>
	/// Copied every LateUpdate so session-end events can still report a level if ControllerLevel
	/// has gone by then.
	/// </summary>
	private int _levelLast;
	/// <summary>
	/// Set on each pause and read on the following resume, so a resume after an ad pause neither
	/// restarts the session nor sends a second start event.
	/// </summary>
	private bool _isPausedForAd;

	/// <summary>
	/// Keys are the running ADS_WATCHED total. OnAdWatched_AppsFlyer sends the matching milestone
	/// event only when the total lands exactly on a key, e.g. on the 10th ad but not the 11th.
	/// </summary>
	private static Dictionary<int,string> _sAppsFlyerAdsWatchedEvents = new Dictionary<int, string>()
	{
		{ 5	,	"ADS_FIVE_WATCHED" },
		{ 10, 	"ADS_TEN_WATCHED" },
		{ 15, 	"ADS_FIFTEEN_WATCHED" },
		{ 20, 	"ADS_TWENTY_WATCHED" },
		{ 25, 	"ADS_TWENTYFIFE_WATCHED" },
		{ 50, 	"ADS_FIFTY_WATCHED" }
	};

	[SerializeField] private ControllerFtue.eFtueStage _appsFlyerFirstFtueStage;
	/// <summary>
	/// Static copy of the serialized stage, set in Awake, because the AppsFlyer tutorial check runs
	/// from a static method.
	/// </summary>
	private static ControllerFtue.eFtueStage _sAppsFlyerFirstFtueStage;



	private InitialisationState _initState = InitialisationState.NONE;
	InitialisationState InitialisationProxy.ITarget._pInitialisationState { get => _initState; set => _initState = value; }

	/// <summary>
	/// Init runs synchronously, so by the time OnUpdateInitialising is polled the state is already
	/// FINISHED. The resume branch of OnApplicationPause relies on FINISHED to avoid starting a
	/// session before Init has.
	/// </summary>
	void InitialisationProxy.ITarget.OnStartInitialising()
	{
		_initState = InitialisationState.INITIALISING;
		Init();
		_initState = InitialisationState.FINISHED;
	}

	InitialisationState InitialisationProxy.ITarget.OnUpdateInitialising()
	{
		return _initState;
	}


	void Awake()
	{
		// Both subscriptions are to static events. Levels completed are counted on this instance
		// and reset by OnSessionStarted, while spell uses go into the static dictionary.
		ControllerLevel._OnLeveledUp += (int newLevel) => _levelsCompletedCount++;
		ControllerSpells._OnSpellCastAny += OnSpellUsed;
		_sAppsFlyerFirstFtueStage = _appsFlyerFirstFtueStage;
	}

	void Start()
	{
		InitFps();
	}

	void Update()
	{
		UpdateFps();
	}

	void LateUpdate()
	{
		if(ControllerLevel._pInstance != null)
		{
			_levelLast = ControllerLevel._pLevelCurrent;
		}
	}

	void OnApplicationPause(bool pause)
	{
		if(pause)
		{
			// Only a pause taken while a full-screen ad is up is exempt; any other pause ends the
			// session and sends its summary events.
			_isPausedForAd = (AdFacade._pInstance != null) && AdFacade._pInstance._pIsShowingFullScreenAd;
			if(!(_isPausedForAd))
			{
				OnSessionCompleted();
			}
		}
		else if(_initState == InitialisationState.FINISHED && !(_isPausedForAd))
		{
			// Resumes before Init has run are ignored because Init starts the first session
			// itself. Resumes following an ad pause continue the existing session, keeping its
			// start time and tallies.
			OnSessionStarted();
		}
	}

	public static void OnMergeMade()
	{
		// Both the per-session counter and the persistent tracked parameter advance; only the
		// former is reset at session start.
		_mergesMadeInSession++;
		ProjectAnalyticsGlobals.IncrementTrackedParam(eProjectParamsTracked.MERGES_MADE,1);
	}

	public static void OnNomDiscovered(int nomLevel, int nomsPurchased)
	{
		_nomsDiscoveredInSession++;
		// NOMS_DISCOVERED is set to the discovered level rather than incremented, so it holds the
		// level of the latest discovery.
		ProjectAnalyticsGlobals.SetTrackedParam(eProjectParamsTracked.NOMS_DISCOVERED,nomLevel);
		if(AnalyticsFacade._pInstance != null && GameData._pInstance != null)
		{
			Dictionary<string,object> eventData = new Dictionary<string, object>
			{
				{"level",nomLevel},
				{"nommie_id",nomLevel.ToString()},
				{"nommies_purchased",nomsPurchased}
			};
			AnalyticsFacade._pInstance.CustomEvent("GAME_NOMMIE_DISCOVERED",eventData);
		}
	}

	public static void OnNomAttained(eEventReasonNomCreate reason, eEventPlacementNewNom placement)
	{
		// Invalid enums are logged but still tallied, under a key starting or ending with NONE
		// that is reported like any other.
		if(reason == eEventReasonNomCreate.NONE) Debug.LogError(LOG_TAG + "OnNomAttained: Invalid reason: " + reason);
		if(placement == eEventPlacementNewNom.NONE) Debug.LogError(LOG_TAG + "OnNomAttained: Invalid placement: " + placement);

		// Example: two calls with the same reason and placement produce one key with count 2,
		// later sent as a single GAME_NOMMIES_GAINED event with amount 2.
		string key = reason.ToString() + "|" + placement.ToString();
		if(!_nomsGainedInSession.ContainsKey(key))
		{
			_nomsGainedInSession.Add(key,1);
		}
		else
		{
			_nomsGainedInSession[key]++;
		}
	}

	public static void OnNomMoved(eEventDirectionNomMove direction)
	{
		string key = direction.ToString();
		if(!_nomMovesInSession.ContainsKey(key))
		{
			_nomMovesInSession.Add(key,1);
		}
		else
		{
			_nomMovesInSession[key]++;
		}
	}

	public static void OnCoinsSpent(double amount, eEventReasonCurrencySoftSpend reason)
	{
		string key = reason.ToString();
		if (!_coinsSpentInSession.ContainsKey(key))
		{
			_coinsSpentInSession.Add(key, amount);
		}
		else
		{
			// Amounts add up per reason; e.g. spending 50 then 25 for the same reason reports one
			// CURRENCY_SOFT_SPENT with value 75 at session end.
			_coinsSpentInSession[key] += amount;
		}
	}

	public static void OnCoinsGained(double amount, eEventReasonCurrencySoftGain reason, eEventCurrencyType type) 
	{
		// Same keying as nom gains: reason and currency type are joined with '|' and split back in
		// OnSessionCompleted.
		string key = reason.ToString() + "|" + type.ToString();
		if (!_coinsGainedInSession.ContainsKey(key))
		{
			_coinsGainedInSession.Add(key, amount);
		}
		else
		{
			_coinsGainedInSession[key] += amount;
		}
	}

	public static void OnCoinsLacking(double amount, eEventReasonCurrencySoftSpend reason)
	{
		Debug.Log(LOG_TAG + "OnCoinsLacking: " + amount + ", " + reason);
		string key = reason.ToString();
		if (!_coinsLackingInSession.ContainsKey(key))
		{
			_coinsLackingInSession.Add(key, new CoinLackData(amount, 1));
		}
		else
		{
			// CoinLackData is a class, so the indexer returns the stored object and these in-place
			// updates persist without writing it back.
			_coinsLackingInSession[key]._amount += amount;
			_coinsLackingInSession[key]._numTimes++;
		}
	}

	public static void OnGemsLacking(int amount, eEventReasonCurrencyHardSpend reason)
	{
		Debug.Log(LOG_TAG + "OnGemsLacking: " + amount + ", " + reason);
		// Unlike soft-currency lack, hard-currency lack is sent immediately with the current level
		// instead of being tallied.
		if (AnalyticsFacade._pInstance != null)
		{
			AnalyticsFacade._pInstance.CustomEvent("CURRENCY_HARD_LACK",
			new Dictionary<string, object>()
			{
				{"value", amount},
				{"reason", reason.ToString().ToLower()},
				{"level", ControllerLevel._pLevelCurrent},
			});
		}
	}

	public static void OnInterstitialWatched(string placement, string location)
	{
		// Both ad kinds share OnAdWatched, which also bumps ADS_WATCHED and fires the AppsFlyer ad
		// events.
		OnAdWatched(placement,"interstitial",location);
	}

	public static void OnRewardVideoWatched(string placement, string location,string subplacement=null)
	{
		OnAdWatched(placement,"video",location,subplacement);
	}

	public static void OnRewardVideoRewarded(string placement, string location,string subplacement=null)
	{
		// Rewards are reported separately from watches and do not change ADS_WATCHED or notify
		// AppsFlyer.
		if(AnalyticsFacade._pInstance != null)
		{
			Dictionary<string,object> eventData = new Dictionary<string, object>
			{
				{"placement",placement},
				{"type","video"},
				{"location",location}
			};
			// The subplacement key is added only for a non-empty value, so events without one
			// carry no such field at all.
			if(!(string.IsNullOrEmpty(subplacement)))
			{
				eventData.Add("subplacement",subplacement);
			}
			AnalyticsFacade._pInstance.CustomEvent("ADS_REWARD_RECIEVED",eventData);
		}
	}

	public static void OnAdPopupShown(string placement,string subplacement=null)
	{
		if(AnalyticsFacade._pInstance != null)
		{
			Dictionary<string,object> eventData = new Dictionary<string, object>
			{
				{"placement",placement}
			};
			if(!(string.IsNullOrEmpty(subplacement)))
			{
				eventData.Add("subplacement",subplacement);
			}
			AnalyticsFacade._pInstance.CustomEvent("ADS_POPUP_SHOWN",eventData);
		}
	}

	public static void OnAdPopupClicked(string placement,string reason,string subplacement=null)
	{
		if(AnalyticsFacade._pInstance != null)
		{
			Dictionary<string,object> eventData = new Dictionary<string, object>
			{
				{"placement",placement},
				{"reason",reason}
			};
			if(!(string.IsNullOrEmpty(subplacement)))
			{
				eventData.Add("subplacement",subplacement);
			}
			AnalyticsFacade._pInstance.CustomEvent("ADS_POPUP_PRESSED",eventData);
		}
	}

	public static void OnRateMeShown()
	{
		if(AnalyticsFacade._pInstance != null)
		{
			Dictionary<string,object> eventData = new Dictionary<string, object>
			{
				{"type","rate_me"}
			};
			AnalyticsFacade._pInstance.CustomEvent("POPUP_POPUP_SHOWN",eventData);
		}
	}

	public static void OnRateMeClosed(bool wasRated)
	{
		if(AnalyticsFacade._pInstance != null)
		{
			Dictionary<string,object> eventData = new Dictionary<string, object>
			{
				{"type","rate_me"},
				{"result",wasRated ? "rate" : "close"}
			};
			AnalyticsFacade._pInstance.CustomEvent("POPUP_POPUP_PRESSED",eventData);
		}
	}

	public static void OnTermsOfServiceRead()
    {
		Debug.Log(LOG_TAG + "OnTermsOfServiceRead");
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{"type", "age_gate"},
			{"result", "read_terms_of_service"}
		};
		// Unlike the other popup handlers, the age gate and GDPR ones make no _pInstance check and
		// pass through the static AnalyticsFacade.SendOrQueueCustomEvent instead.
		SendOrQueueCustomEvent("POPUP_POPUP_PRESSED", eventData);
	}

	public static void OnPrivacyPolicyRead()
	{
		Debug.Log(LOG_TAG + "OnPrivacyPolicyRead");
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{"type", "age_gate"},
			{"result", "read_privacy_policy"}
		};
		SendOrQueueCustomEvent("POPUP_POPUP_PRESSED", eventData);
	}

	public static void OnAgeGateShown()
	{
		Debug.Log(LOG_TAG + "OnAgeGateShown");
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{"type", "age_gate"}
		};
		SendOrQueueCustomEvent("POPUP_POPUP_SHOWN", eventData);
	}

	public static void OnAgeGateChosen(int age)
    {
		Debug.Log(LOG_TAG + "OnAgeGateChosen: " + age);
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{"type", "age_gate"},
			{"result", age}
		};
		SendOrQueueCustomEvent("POPUP_POPUP_PRESSED", eventData);
	}

	public static void OnGdprShown()
	{
		Debug.Log(LOG_TAG + "OnGdprShown");
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{"type", "GDPR"}
		};
		SendOrQueueCustomEvent("POPUP_POPUP_SHOWN", eventData);
	}
	
	public static void OnGdprClosed(bool accepted)
	{
		Debug.Log(LOG_TAG + "OnGdprClosed: " + accepted);
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{"type", "GDPR"},
			{"result", accepted ? "accepted" : "deny"}
		};
		SendOrQueueCustomEvent("POPUP_POPUP_PRESSED", eventData);
	}

	public static void OnCrossPromoShown(string bannerId, string type, string campaign, string targetGame, int timesShown)
	{
		if(AnalyticsFacade._pInstance != null)
		{
			Dictionary<string,object> eventData = new Dictionary<string, object>
			{
				{"banner_id",bannerId},
				{"type",type},
				{"campaign",campaign},
				{"target_game",targetGame},
				{"times_shown",timesShown}
			};
			AnalyticsFacade._pInstance.CustomEvent("CROSSPROMO_CROSSPROMO_SHOWN",eventData);
		}
		
	}

	public static void OnCrossPromoPressed(string bannerId, string type, string campaign, string targetGame, int timesShown,string reason)
	{
		if(AnalyticsFacade._pInstance != null)
		{
			Dictionary<string,object> eventData = new Dictionary<string, object>
			{
				{"banner_id",bannerId},
				{"type",type},
				{"campaign",campaign},
				{"target_game",targetGame},
				{"times_shown",timesShown},
				{"reason",reason}
			};
			AnalyticsFacade._pInstance.CustomEvent("CROSSPROMO_CROSSPROMO_PRESSED",eventData);
		}
	}

	public static void OnPremiumShopShown()
	{
		if(AnalyticsFacade._pInstance != null)
		{
            // The event is sent with null data instead of an empty dictionary.
            AnalyticsFacade._pInstance.CustomEvent("SHOP_SCREEN_SHOWN", null);
		}
	}


	public static void OnPremiumShopPurchaseAdded(string productId)
	{
		string localPriceCode;
		// ControllerIAP supplies the local price with its currency code, plus a USD value used for
		// the tracked total and AppsFlyer.
		float localPrice = ControllerIAP.GetPrice(productId, out localPriceCode);
		float usdPrice = ControllerIAP.GetUsdPrice(productId);
		Debug.Log(LOG_TAG + "OnPremiumShopPurchaseAdded: " + productId + ", " + localPrice + " " + localPriceCode + ", " + usdPrice + " USD");

		// These increments must precede OnPurchaseAdded_AppsFlyer, which reads NUMBER_OF_PURCHASES
		// and treats a value of 1 as the first purchase.
		ProjectAnalyticsGlobals.IncrementTrackedParam(eProjectParamsTracked.MONEY_SPENT,usdPrice);
		ProjectAnalyticsGlobals.IncrementTrackedParam(eProjectParamsTracked.NUMBER_OF_PURCHASES, 1);

		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{"pack_id", productId},
			{"price", usdPrice},
			{"price_local", localPrice},
			{"price_local_code", localPriceCode}
		};
		AnalyticsFacade._pInstance.CustomEvent("SHOP_PURCHASE_ADDED", eventData);

		OnPurchaseAdded_AppsFlyer(usdPrice);
	}

	/// <summary>
	/// Called once whenever a new bundle offer becomes available.
	/// </summary>
	public static void OnBundleAvailable(Bundle bundle)
	{
		// A null bundle is logged and dropped; no event is sent.
		if(bundle == null)
        {
			Debug.LogError(LOG_TAG + "OnBundleAvailable: null bundle");
			return;
        }

		OnOfferAvailable(bundle._pProductId);
	}

	/// <summary>
	/// Called once whenever a new offer becomes available.
	/// </summary>
	public static void OnOfferAvailable(string productId)
	{
		string currencyCode;
		// Builds the same pack_id and price fields as a purchase but sends SHOP_OFFER_AVAILABLE
		// and leaves the tracked totals alone.
		float localPrice = ControllerIAP.GetPrice(productId, out currencyCode);
		float usdPrice = ControllerIAP.GetUsdPrice(productId);
		Debug.Log(LOG_TAG + "OnOfferAvailable: " + productId + ", " + localPrice + " " + currencyCode + ", " + usdPrice + " USD");
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{"pack_id", productId},
			{"price", usdPrice},
			{"price_local", localPrice},
			{"price_local_code", currencyCode}
		};
		AnalyticsFacade._pInstance.CustomEvent("SHOP_OFFER_AVAILABLE", eventData);
	}

	/// <summary>
	/// Called everytime the user is shown a new bundle offer.
	/// </summary>
	public static void OnBundleOfferShown(Bundle bundle)
	{
		if(bundle == null)
        {
			Debug.LogError(LOG_TAG + "OnBundleOfferShown: null bundle");
			return;
        }

		OnOfferShown(bundle._pProductId);
	}

	/// <summary>
	/// Called everytime the user is shown a new offer.
	/// </summary>
	public static void OnOfferShown(string productId)
	{
		string currencyCode;
		// Identical fields to OnOfferAvailable; only the event name differs.
		float localPrice = ControllerIAP.GetPrice(productId, out currencyCode);
		float usdPrice = ControllerIAP.GetUsdPrice(productId);
		Debug.Log(LOG_TAG + "OnOfferShown: " + productId + ", " + localPrice + " " + currencyCode + ", " + usdPrice + " USD");
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{"pack_id", productId},
			{"price", usdPrice},
			{"price_local", localPrice},
			{"price_local_code", currencyCode}
		};
		AnalyticsFacade._pInstance.CustomEvent("SHOP_OFFER_SHOWN", eventData);
	}

	public static void OnSpendHardCurrencyAfterBundlePurchase(int secondsElaspsed, eEventReasonCurrencyHardSpend reason)
	{
		// The reason enum is lower-cased, matching how the other currency reasons are reported.
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{ "reason", reason.ToString().ToLower() },
			{ "time_passed", secondsElaspsed },
		};
		AnalyticsFacade._pInstance.CustomEvent("SHOP_PURCHASE_REASON", eventData);
	}

	public static void OnUnlockSpell(ControllerSpells.eSpells spell)
	{
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{ "superpower_id", spell.ToString() }
		};
		AnalyticsFacade._pInstance.CustomEvent("GAME_SUPERPOWER_UNLOCKED", eventData);
	}

	public static void OnShowLeaderboardScreen(string type, int place)
    {
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{ "type", type },
			{ "place", place },
		};
		AnalyticsFacade._pInstance.CustomEvent("LEADERBOARD_SCREEN_SHOWN", eventData);
	}

	public static void OnPermanentUpgrade(string upgradeId, int level)
	{
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{ "upgrade_id", upgradeId },
			{ "upgrade_level", level },
		};
		AnalyticsFacade._pInstance.CustomEvent("GAME_PERMANENT_UPGRADE", eventData);
	}

	public static void OnBoosterActivated(string boosterId)
	{
		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{ "booster_id", boosterId },
		};
		AnalyticsFacade._pInstance.CustomEvent("GAME_BOOST_ACTIVATED", eventData);
	}

	public static void OnFtueStageStarted(ControllerFtue.eFtueStage ftueStage)
	{
		// Stage start and completion both go out as TUTORIAL_STEP_COMPLETED, told apart by the
		// step value START or STOP.
		OnFtueStepComplete(ftueStage, "START");
	}

	public static void OnFtueStageComplete(ControllerFtue.eFtueStage ftueStage)
	{
		OnFtueStepComplete(ftueStage, "STOP");
	
		// AppsFlyer is told only when the completed stage equals the configured one.
		OnFtueStageComplete_AppsFlyer(ftueStage);
	}

	public static void OnPlayerLevelUp(int newPlayerLevel)
	{
		// CURRENT_PLAYER_LEVEL is set before the event, so it already holds the new level.
		ProjectAnalyticsGlobals.SetTrackedParam(eProjectParamsTracked.CURRENT_PLAYER_LEVEL, newPlayerLevel);

		Debug.Log(LOG_TAG + "OnPlayerLevelUp: " + newPlayerLevel);

		AnalyticsFacade._pInstance.CustomEvent("GAME_LEVEL_UP", new Dictionary<string, object>()
		{
			{ "player_level", newPlayerLevel}
		});
	}

	public static void OnNomballEggCreated(Nomball nomball)
	{
		// The tracked total is incremented before the null check, so a null nomball still counts
		// as a crafted egg, though no event is sent.
		ProjectAnalyticsGlobals.IncrementTrackedParam(eProjectParamsTracked.TOTAL_EGGS_CRAFTED, 1);

		if (nomball == null)
		{
			Debug.LogError(LOG_TAG + "OnNomballEggCreated: Null nomball");
			return;
		}
		Debug.Log(LOG_TAG + "OnNomballEggCreated: " + nomball._pAnalyticsID);
		AnalyticsFacade._pInstance.CustomEvent("NOMBALL_EGG_CREATED", new Dictionary<string, object>()
		{
			{ "id", nomball._pAnalyticsID }
		});
	}

	public static void OnNomballEggHatched(Nomball nomball)
	{
		if (nomball == null)
		{
			Debug.LogError(LOG_TAG + "OnNomballEggHatched: Null nomball");
			return;
		}
		Debug.Log(LOG_TAG + "OnNomballEggHatched: " + nomball._pAnalyticsID);
		AnalyticsFacade._pInstance.CustomEvent("NOMBALL_EGG_HATCHED", new Dictionary<string, object>()
		{
			{ "id", nomball._pAnalyticsID }
		});
	}

	public static void OnNomballLevelUp(Nomball nomball, int newNomballLevel)
	{
		if (nomball == null)
		{
			Debug.LogError(LOG_TAG + "OnNomballLevelUp: Null nomball");
			return;
		}
		Debug.Log(LOG_TAG + "OnNomballLevelUp: " + nomball._pAnalyticsID + ", " + newNomballLevel);
		AnalyticsFacade._pInstance.CustomEvent("NOMBALL_LEVEL_UP", new Dictionary<string, object>()
		{
			{ "id", nomball._pAnalyticsID },
			{ "nomball_level", newNomballLevel}
		});
	}

	private void Init()
	{
		// The first-launch event is sent before the first session start event.
		if(MelsaliaAnalyticsGlobals._pIsFirstLaunch)
		{
			AnalyticsFacade._pInstance.CustomEvent("LAUNCH_FIRST_TIME", null);
		}
		OnSessionStarted();
	}

	private void OnSessionStarted()
	{
		// Resets the session clock and the level count held on this instance; the static tallies
		// are reset further down.
		_sessionStartTime = Time.realtimeSinceStartup;
		_levelsCompletedCount = 0;
		
		Dictionary<string,object> eventData = new Dictionary<string, object>();
		string notificationId;
		// The push field always exists: the notification id when the launch came from one,
		// otherwise "none".
		if(ProjectNotifications.WasLaunchedViaNotification(out notificationId))
		{
			Debug.Log(LOG_TAG + "Launched via notification: " + notificationId);
			eventData.Add("push",notificationId);
		}
		else
		{
			eventData.Add("push","none");
		}
		AnalyticsFacade._pInstance.CustomEvent("LAUNCH_SESSION_STARTED",eventData);
		Debug.Log("[AnalyticsManager] OnSessionStarted: LAUNCH_SESSION_STARTED sent at " + InternetTime._pFallbackNow);

		// Reset session trackers
		if(_nomMovesInSession == null)
		{
			// Recreated only when null; otherwise it is cleared in place, as are the other tallies
			// below.
			_nomMovesInSession = new Dictionary<string, int>();
		}
		else
		{
			_nomMovesInSession.Clear();
		}
		if(_nomsGainedInSession == null)
		{
			_nomsGainedInSession = new Dictionary<string, int>();
		}
		else
		{
			_nomsGainedInSession.Clear();
		}
		if(_coinsSpentInSession == null)
		{
			_coinsSpentInSession = new Dictionary<string, double>();
		}
		else
		{
			_coinsSpentInSession.Clear();
		}
		if (_coinsGainedInSession == null)
		{
			_coinsGainedInSession = new Dictionary<string, double>();
		}
		else
		{
			_coinsGainedInSession.Clear();
		}
		if (_coinsLackingInSession == null)
		{
			_coinsLackingInSession = new Dictionary<string, CoinLackData>();
		}
		else
		{
			_coinsLackingInSession.Clear();
		}
		if (_spellsUsedInSession == null)
		{
			_spellsUsedInSession = new Dictionary<ControllerSpells.eSpells, int>();
		}
		else
		{
			_spellsUsedInSession.Clear();
		}
		_mergesMadeInSession = 0;
		_nomsDiscoveredInSession = 0;
	}

	private void OnSessionCompleted()
	{
		// With no facade the method returns before sending anything, and the tallies stay as they
		// are until the next OnSessionStarted clears them.
		if(AnalyticsFacade._pInstance == null)
		{
			return;
		}

		// Example: a session started at 100.0 s and completed at 345.7 s reports session_time 245,
		// as the cast truncates.
		float sessionTime = Time.realtimeSinceStartup - _sessionStartTime;
		AnalyticsFacade._pInstance.CustomEvent("LAUNCH_SESSION_COMPLETED",new Dictionary<string, object>()
		{
			{"session_time",(int)sessionTime},
			{"levels_completed_this_session",_levelsCompletedCount},
			{"merges_made_this_session",_mergesMadeInSession},
			{"nommies_discovered_this_session",_nomsDiscoveredInSession},
		});
		Debug.Log("[AnalyticsManager] OnSessionCompleted: LAUNCH_SESSION_COMPLETED sent at " + InternetTime._pFallbackNow);

		//-- Nommie moves
		foreach(KeyValuePair<string,int> entry in _nomMovesInSession)
		{
			// One event per move direction, all stamped with the level cached in LateUpdate.
			AnalyticsFacade._pInstance.CustomEvent("GAME_NOMMIE_MOVED",new Dictionary<string, object>
			{
				{"level",_levelLast},
				{"amount",entry.Value},
				{"to",entry.Key.ToLower()}
			});
		}

		//-- Nommies gained
		foreach(KeyValuePair<string,int> entry in _nomsGainedInSession)
		{
			// Keys that do not split into exactly two parts are skipped instead of sent.
			string[] reasonAndPlacement = entry.Key.Split('|');
			if (reasonAndPlacement.Length == 2)
			{
				AnalyticsFacade._pInstance.CustomEvent("GAME_NOMMIES_GAINED",new Dictionary<string, object>
				{
					{"level",_levelLast},
					{"reason",reasonAndPlacement[0].ToLower()},
					{"placement",reasonAndPlacement[1].ToLower()},
					{"amount",entry.Value}
				});
			}
		}

		//-- Coins spent
		foreach (KeyValuePair<string, double> entry in _coinsSpentInSession)
		{
			AnalyticsFacade._pInstance.CustomEvent("CURRENCY_SOFT_SPENT", new Dictionary<string, object>()
			{
				{ "value", entry.Value },
				{ "reason", entry.Key.ToLower() },
			});
		}

		//-- Coins gained
		foreach (KeyValuePair<string, double> entry in _coinsGainedInSession)
		{
			string[] reasonAndType = entry.Key.Split('|');
			if (reasonAndType.Length == 2)
			{
				AnalyticsFacade._pInstance.CustomEvent("CURRENCY_SOFT_GAINED", new Dictionary<string, object>()
				{
					{ "value", entry.Value },
					{ "reason", reasonAndType[0].ToLower() },
					{ "type", reasonAndType[1].ToLower() },
				});
			}
		}

		//-- Coins lacking
		foreach (KeyValuePair<string, CoinLackData> entry in _coinsLackingInSession)
		{
			// Sends the summed shortfall and how many times coins were lacking for that reason.
			AnalyticsFacade._pInstance.CustomEvent("CURRENCY_SOFT_LACK", new Dictionary<string, object>()
			{
				{ "value", entry.Value._amount },
				{ "reason", entry.Key.ToLower() },
				{ "number_of_times", entry.Value._numTimes },
			});
		}

		//-- Spells used
		foreach (KeyValuePair<ControllerSpells.eSpells, int> entry in _spellsUsedInSession)
		{
			AnalyticsFacade._pInstance.CustomEvent("GAME_SUPERPOWER_USED", new Dictionary<string, object>()
			{
				{ "superpower_id", entry.Key.ToString() },
				{ "amount", entry.Value },
			});
		}
	}

	private static void SendOrQueueCustomEvent(string eventId, Dictionary<string, object> eventData)
    {
		// Thin wrapper giving the popup handlers one call site for the queued path.
		AnalyticsFacade.SendOrQueueCustomEvent(eventId, eventData);
	}

	private static void OnSpellUsed(ControllerSpells.eSpells spellType)
	{
		// Counts per spell type; fed by the ControllerSpells._OnSpellCastAny subscription made in
		// Awake.
		if (!_spellsUsedInSession.ContainsKey(spellType))
		{
			_spellsUsedInSession.Add(spellType, 1);
		}
		else
		{
			_spellsUsedInSession[spellType]++;
		}
	}

	private static void OnAdWatched(string placement,string type,string location,string subplacement=null)
	{
		// The tracked total goes up even when no facade exists. OnAdWatched_AppsFlyer runs
		// afterwards, so its milestone check already includes this ad.
		ProjectAnalyticsGlobals.IncrementTrackedParam(eProjectParamsTracked.ADS_WATCHED,1);
		if(AnalyticsFacade._pInstance != null)
		{
			Dictionary<string,object> eventData = new Dictionary<string, object>
			{
				{"placement",placement},
				{"type",type},
				{"location",location},
				{"level",ControllerLevel._pLevelCurrent}
			};
			if(!(string.IsNullOrEmpty(subplacement)))
			{
				eventData.Add("subplacement",subplacement);
			}
			AnalyticsFacade._pInstance.CustomEvent("ADS_AD_WATCHED",eventData);
		}
		OnAdWatched_AppsFlyer();
	}


	private void InitFps()
	{
		_fpsTracker.Reset();
		// One more slot than the number of sample periods that fit in an event period; with the
		// defaults, 60 / 2 + 1 = 31. Samples beyond the last slot are dropped until the next event
		// resets the count.
		int frameSampleCount = (int)(_fpsEventPeriod/_fpsSamplePeriod) + 1;
		_fpsSamples = new FrameRateSample[frameSampleCount];
		for(int i = 0; i < _fpsSamples.Length; i++)
		{
			_fpsSamples[i] = new FrameRateSample();
		}
		_fpsSampleCount = 0;
		_fpsEventParamStrBuilder = new StringBuilder();
		_fpsEventParamJsonWriter = new JsonWriter(_fpsEventParamStrBuilder);
		
		// Both deadlines start one full period after Start, so with the defaults the first event
		// comes about a minute in.
		_fpsNextSampleTime = Time.realtimeSinceStartup + _fpsSamplePeriod;
		_fpsNextEventTime = Time.realtimeSinceStartup + _fpsEventPeriod;
	}

	private void UpdateFps()
	{
		_fpsTracker.Update();

		float time = Time.realtimeSinceStartup;
		// Deadlines are rescheduled from the current time, not from the old deadline, so a long
		// frame delays later ticks instead of triggering catch-up samples.
		if(time > _fpsNextSampleTime)
		{
			SampleFrameRate();
			_fpsNextSampleTime = time + _fpsSamplePeriod;
		}
		if(time > _fpsNextEventTime)
		{
			SendFrameRateEvent();
			_fpsNextEventTime = time + _fpsEventPeriod;
		}
	}

	private void SampleFrameRate()
	{
		float frameRate = _fpsTracker._pCurrentFps;
		// Once the buffer is full, further samples are discarded until SendFrameRateEvent resets
		// the count.
		if(_fpsSampleCount < _fpsSamples.Length)
		{
			FrameRateSample sample = _fpsSamples[_fpsSampleCount];
			sample._frameRate = frameRate;
			// Every count falls back to 0 when its source object is missing, so samples can be
			// taken on any screen.
			sample._activeNommieCount = (MergeManager._pInstance != null) ? MergeManager._pInstance.GetInPlayCountAny() : 0;
			sample._activeFruitCount = (SquadController._pSquadEnemy != null) ? SquadController._pSquadEnemy._pNumMembers : 0;
			sample._activeCoinCount = (ObjectPoolProject._pInstance != null) ? ObjectPoolProject.GetActiveObjectCount(ePooledObjects.UI_COIN) : 0;
			sample._activeGemCount = (ObjectPoolProject._pInstance != null) ? ObjectPoolProject.GetActiveObjectCount(ePooledObjects.UI_GEM) : 0;
			sample._activeSpellCount = ControllerSpells.GetActiveSpellCount();
			sample._currentScreen = GetCurrentScreen();
			_fpsSampleCount++;
		}
	}

	private string GetCurrentScreen()
	{
		// A current screen that is not a ScreenBaseProject, or a missing screen facade, is
		// reported as "no_screen".
		ScreenBaseProject screen = Facades<ScreenFacade>.Instance?._pCurrentScreen as ScreenBaseProject;
		if(screen == null)
		{
			return "no_screen";
		}
		else
		{
			return screen._pNameForAnalytics;
		}
	}

	private string GetAverageScreen()
	{
		if(_fpsSampleCount <= 0)
		{
			return "no_screen";
		}

		// Polling algorithm
		string bestString = null;
		// Walks runs of consecutive equal screens: a run of the current leader adds to its total,
		// and any other run replaces the leader only when it is longer than that total. Example
		// A,A,B,A: A takes the lead with 2, the B run of 1 loses, and the final A run lifts A to
		// 3.
		int bestCount = 0;
		string currentString = null;
		int currentCount = 0;
		for(int iSample = 0; iSample < _fpsSampleCount; iSample++)
		{
			if(_fpsSamples[iSample]._currentScreen == currentString)
			{
				currentCount++;
			}
			else
			{
				// The initial empty run of null matches the initial null leader, so the first
				// comparison adds nothing.
				if(currentString == bestString)
				{
					bestCount += currentCount;
				}
				else if(currentCount > bestCount)
				{
					bestString = currentString;
					bestCount = currentCount;
				}
				currentString = _fpsSamples[iSample]._currentScreen;
				currentCount = 1;
			}
		}
		// Settles the last run, which the loop leaves pending.
		if(currentString == bestString)
		{
			bestCount += currentCount;
		}
		else if(currentCount > bestCount)
		{
			bestString = currentString;
			bestCount = currentCount;
		}

		// Falls back to "no_screen" if the winning value is null.
		return bestString ?? "no_screen";
	}

	private void SendFrameRateEvent()
	{
		// Serialise samples to JSON
		_fpsEventParamStrBuilder.Length = 0;
		// Clearing the builder and resetting the writer together let the same objects produce a
		// fresh JSON array for each event.
		_fpsEventParamJsonWriter.Reset();

		if(_fpsSampleCount > 0)
		{
			string averageScreen = GetAverageScreen();

			_fpsEventParamJsonWriter.WriteArrayStart();
			// Each sample is written to JSON before it is added into entry 0, so the array holds
			// raw values while entry 0 becomes the running sum.
			_fpsSamples[0].WriteJson(_fpsEventParamJsonWriter);
			for(int i = 1; i < _fpsSampleCount; i++)
			{
				_fpsSamples[i].WriteJson(_fpsEventParamJsonWriter);
				_fpsSamples[0].AddSample(_fpsSamples[i]);
			}
			_fpsEventParamJsonWriter.WriteArrayEnd();
			// Example: three samples at 30, 60 and 60 fps sum to 150 in entry 0 and scale to 50,
			// reported as "50.00".
			_fpsSamples[0].ScaleSample(1.0f / _fpsSampleCount);

			if(AnalyticsFacade._pInstance != null)
			{
				AnalyticsFacade._pInstance.CustomEvent("FRAMERATE_STATS_LOGGED",new Dictionary<string, object>
				{
					{"samples",_fpsEventParamStrBuilder.ToString()},
					{"average_fps",_fpsSamples[0]._frameRate.ToString("F2")},
					{"average_nommies",_fpsSamples[0]._activeNommieCount.ToString("F2")},
					{"average_fruits",_fpsSamples[0]._activeFruitCount.ToString("F2")},
					{"average_coins",_fpsSamples[0]._activeCoinCount.ToString("F2")},
					{"average_gems",_fpsSamples[0]._activeGemCount.ToString("F2")},
					{"average_spells",_fpsSamples[0]._activeSpellCount.ToString("F2")},
					{"average_screen",averageScreen},
				});
			}
			// The count resets even if no facade was there to send the event, so those samples are
			// discarded. With zero samples nothing is sent at all.
			_fpsSampleCount = 0;
		}
	}

	private class FrameRateSample
	{
		/// <summary>
		/// Counts are stored as floats so the same type can hold per-sample values, their sum and
		/// their average.
		/// </summary>
		public float _frameRate;
		public float _activeNommieCount;
		public float _activeFruitCount;
		public float _activeCoinCount;
		public float _activeGemCount;
		public float _activeSpellCount;
		public string _currentScreen;

		public void WriteJson(JsonWriter jw)
		{
			jw.WriteObjectStart();
			jw.WritePropertyName("fps");
			// Values are written as two-decimal strings, not JSON numbers.
			jw.Write(_frameRate.ToString("F2"));

			jw.WritePropertyName("nommies");
			jw.Write(_activeNommieCount.ToString("F2"));

			jw.WritePropertyName("fruits");
			jw.Write(_activeFruitCount.ToString("F2"));

			jw.WritePropertyName("coins");
			jw.Write(_activeCoinCount.ToString("F2"));

			jw.WritePropertyName("gems");
			jw.Write(_activeGemCount.ToString("F2"));

			jw.WritePropertyName("spells");
			jw.Write(_activeSpellCount.ToString("F2"));

			jw.WritePropertyName("screen");
			jw.Write(_currentScreen);

			jw.WriteObjectEnd();
		}

		/// <summary>
		/// Adds only the numeric fields and leaves _currentScreen as is; the averaged screen comes
		/// from GetAverageScreen instead.
		/// </summary>
		public void AddSample(FrameRateSample other)
		{
			_frameRate += other._frameRate;
			_activeNommieCount += other._activeNommieCount;
			_activeFruitCount += other._activeFruitCount;
			_activeCoinCount += other._activeCoinCount;
			_activeGemCount += other._activeGemCount;
			_activeSpellCount += other._activeSpellCount;
		}

		public void ScaleSample(float scale)
		{
			_frameRate *= scale;
			_activeNommieCount *= scale;
			_activeFruitCount *= scale;
			_activeCoinCount *= scale;
			_activeGemCount *= scale;
			_activeSpellCount *= scale;
		}
	}

	/// <summary>
	/// Mutable holder so OnCoinsLacking can update totals in place through the dictionary.
	/// </summary>
	private class CoinLackData
    {
		public double _amount;
		public int _numTimes;
		public CoinLackData(double amount, int numTimes)
        {
			_amount = amount;
			_numTimes = numTimes;
        }

		private CoinLackData()
		{
		}
    }

	//==========================================================
	// FTUE Analytics
	//==========================================================

	private static void OnFtueStepComplete(ControllerFtue.eFtueStage ftueStage, string step)
    {
		Debug.Log(LOG_TAG + "OnFtueStepComplete: " + ftueStage + ", " + step);
		// Sends through AnalyticsFacade only; AppsFlyer gets its own tutorial event from
		// OnFtueStageComplete_AppsFlyer.
		AnalyticsFacade._pInstance.CustomEvent("TUTORIAL_STEP_COMPLETED", new Dictionary<string, object>()
		{
			{"stage", ftueStage.ToString()},
			{"step", step},
		});
	}



	//==========================================================
	// AppsFlyer
	//==========================================================

	private static void SendAppsFlyerEvent(string eventID, Dictionary<string, object> eventData = null)
	{
		Debug.Log(LOG_TAG + "SendAppsFlyerEvent: " + eventID);
		// A missing AppsFlyer system logs an error and drops the event; the lookup is retried on
		// the next call.
		if (_pAppsFlyer == null)
		{
			Debug.LogError(LOG_TAG + "SendAppsFlyerEvent: AppsFlyer system not found");
			return;
		}
		if(eventData == null)
        {
			// A null payload becomes an empty dictionary before being handed on.
			eventData = new Dictionary<string, object>();
		}
		_pAppsFlyer.CustomEvent(eventID, eventData);
	}

	private static void OnPurchaseAdded_AppsFlyer(float usdValue)
	{
		//Remove 30% from values to remove appstore cuts
		usdValue *= 0.7f;

		// Example: a purchase priced at 9.99 USD is reported as about 6.99 USD revenue.
		SendAppsFlyerEvent("NET_PURCHASE_ADDED", new Dictionary<string, object>()
			{
				{AFInAppEvents.REVENUE, usdValue},
				{AFInAppEvents.CURRENCY, "USD"}
			});

		// The tracked value is truncated to int, and a total of exactly 1 marks the first
		// purchase. This relies on OnPremiumShopPurchaseAdded having incremented it first.
		if((int)ProjectAnalyticsGlobals.GetTrackedParam(eProjectParamsTracked.NUMBER_OF_PURCHASES) == 1)
        {
			SendAppsFlyerEvent("UNIQUE_FIRST_PURCHASE");
		}
	}

	private static void OnAdWatched_AppsFlyer()
    {
		SendAppsFlyerEvent("ADS_AD_WATCHED");
		// Read after OnAdWatched incremented the total, so it already counts the current ad.
		var count = (int)ProjectAnalyticsGlobals.GetTrackedParam(eProjectParamsTracked.ADS_WATCHED);
		if (_sAppsFlyerAdsWatchedEvents.ContainsKey(count))
        {
			SendAppsFlyerEvent(_sAppsFlyerAdsWatchedEvents[count]);
		}
	}

	private static void OnFtueStageComplete_AppsFlyer(ControllerFtue.eFtueStage stage)
	{
		// Compares against the static copy made in Awake; before any Awake runs it holds the
		// enum's default value.
		if(stage == _sAppsFlyerFirstFtueStage)
        {
			SendAppsFlyerEvent("TUTORIAL_STEP_COMPLETED");
		}
	}
}
