/*
 * Sends analytics calls out to every child component that implements IAnalyticsSystem, filtered by
 * the active level each system asks for. Initialisation runs through InitialisationProxy.ITarget
 * in two steps. OnStartInitialising collects the systems, initialises them, pushes global data and
 * sends the session start event. It then sends any custom events queued through
 * SendOrQueueCustomEvent before the state reaches FINISHED. Until then, level, advert and custom
 * events are refused with an error. Global key/value data is kept in one dictionary and reaches
 * each system the way its _pGlobalDataHandling asks: pushed per key, pushed whole before each
 * event, or merged into custom event data.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace PrinoLix.Analytics
{
	/// <summary>
	/// Provides an interface for sending events to all active analytics systems.
	/// </summary>
	public class AnalyticsFacade : MonoBehaviour, InitialisationProxy.ITarget
	{
		
		#region Public nested enums & classes
		
		/// <summary>
		/// The extension methods treat only INITIALISE and SEND_EVENTS as active, so NULL and
		/// IGNORE both leave a system out.
		/// </summary>
		public enum ESystemActiveLevel
		{
			NULL = 0,				// Not specified; the system is not activated.
			IGNORE,					// Do not activate the system.
			INITIALISE,				// Activate and initialise the system.
			SEND_EVENTS				// Activate, initialise and send events to the system.
		}
		
		#endregion
		
		
		#region Private members
		
		private const string
			LOG_TAG = "[AnalyticsFacade] ";
		
		// Configuration
		private const bool
			DISABLE_ANALYTICS_DEFAULT = false;
		
		// Components
		[SerializeField]
		private
			bool _suppressSessionEvents;
		
		/// <summary>
		/// Filled by FindActiveSystems during Init and null until then, which is how SetGlobalData
		/// and CustomEvent tell that Init has not run.
		/// </summary>
		private List<IAnalyticsSystem>
			_activeSystems;
		
		// Instance data
		private float
			_clock;
		private bool
			_disableAnalytics;
		/// <summary>
		/// Read and written through the ITarget property; only FINISHED counts as initialised.
		/// </summary>
		private InitialisationState
			_initState;
		/// <summary>
		/// True from the end of Init until the queue empties, so CustomEvent can run while
		/// _initState is still INITIALISING and queued events can go out.
		/// </summary>
		private bool
			_isSendingQueuedEvents;
		/// <summary>
		/// Seconds between queued events while they drain; with 0, one event goes out on each
		/// OnUpdateInitialising call.
		/// </summary>
		[SerializeField]
		private float
			_queuedEventSpacingSecs;
		private float
			_queuedEventTimer;
		
		/// <summary>
		/// One custom event held until the facade can send it; its data is a shallow copy taken
		/// when it is queued.
		/// </summary>
		private class QueuedCustomEventData
		{
			public string
				_eventId;
			public Dictionary<string, object>
				_eventData;
		}
		/// <summary>
		/// Static, so events sent before any instance exists or before it finishes initialising are
		/// kept, then sent in first-in, first-out order.
		/// </summary>
		private static Queue<QueuedCustomEventData>
			_sCustomEventQueue = new Queue<QueuedCustomEventData>();
		
		/// <summary>
		/// Never holds null values, because SetDictData removes a key instead of storing null.
		/// </summary>
		private Dictionary<string, object>
			_globalData = new Dictionary<string, object>();
		
		#endregion
		
		
		#region Public members
		
		/// <summary>
		/// Set in Awake by the first instance and cleared in OnDestroy.
		/// </summary>
		public static AnalyticsFacade
			_pInstance
		{ get; private set; }
		public bool
			_pIsInitialized
		{ get { return this._initState == InitialisationState.FINISHED; } }
		
		private static int
			_pQueuedEventCount
		{ get { return _sCustomEventQueue.Count; } }
		
		#endregion
		
		
		#region Unity API
		
		/// <summary>
		/// A second facade logs an error and destroys its whole GameObject, leaving the first one
		/// as _pInstance.
		/// </summary>
		private void Awake()
		{
			if (_pInstance != null)
			{
				Debug.LogError(LOG_TAG+"Instance already exists");
				Destroy(this.gameObject);
				return;
			}
			_pInstance = this;
		}
		
		private void Start()
		{
		}
		
		private void Update()
		{
			// Sums scaled frame time since this component began updating; it is sent as the
			// session end result, so time spent at a timeScale of zero is not counted.
			this._clock += Time.deltaTime;
		}
		
		private void OnDestroy()
		{
			// Only the registered instance clears _pInstance, so destroying a rejected duplicate
			// leaves the original in place.
			if (AnalyticsFacade._pInstance == this)
			{
				AnalyticsFacade._pInstance = null;
			}
		}
		
		private void OnApplicationQuit()
		{
			// Sends the session end event carrying _clock; it is skipped when analytics is
			// disabled or session events are suppressed.
			this.OnEndSession();
		}
		
		#endregion
		
		
		#region Public static utils
		
		/// <summary>
		/// Joins a type part and a stage part with an underscore: LEVEL with END gives "Level_End",
		/// and ADVERT with BEGIN gives "Ad_Start". An unhandled value logs an error, sets eventName
		/// to null and returns false.
		/// </summary>
		public static bool GetEventName(EContinuousEventType eventType, EContinuousEventStage eventStage, out string eventName)
		{
			string eventTypeString = null;
			switch (eventType)
			{
				case EContinuousEventType.SESSION:		eventTypeString = "Session";	break;
				case EContinuousEventType.LEVEL:		eventTypeString = "Level";		break;
				case EContinuousEventType.ADVERT:		eventTypeString = "Ad";			break;
				default:
					Debug.LogError(LOG_TAG + "Unexpected event type: " + eventType);
					eventName = null;
					return false;
			}
			
			string eventStageString = null;
			switch (eventStage)
			{
				case EContinuousEventStage.BEGIN:		eventStageString = "Start";		break;
				case EContinuousEventStage.UPDATE:		eventStageString = "Update";	break;
				case EContinuousEventStage.END:			eventStageString = "End";		break;
				default:
					Debug.LogError(LOG_TAG + "Unexpected event stage: " + eventStage);
					eventName = null;
					return false;
			}
			
			eventName = eventTypeString+"_"+eventStageString;
			return true;
		}
		
		#endregion
		
		
		#region Private methods
		
		private void Init(Action onComplete)
		{
			// If analytics is disabled, skip this step.
			if (this._disableAnalytics)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}
			
			// Systems must be collected before the loop; each call replaces _activeSystems with a
			// new list.
			this.FindActiveSystems();
			
			// The completion action sends the session start and then calls onComplete, so the
			// session begin event reaches the systems only after every initialisation has
			// finished.
			JobCounter
				jobCounter = new JobCounter(() => {
					this.OnBeginSession();
					if (onComplete != null)
					{
						onComplete();
					}
				});
			// Every BeginJob is paired with one EndJob. This one pairs with the EndJob after the
			// loop. Each system's pairs with its Initialise callback or, when Initialise returns
			// false, with the direct EndJob below.
			jobCounter.BeginJob();
			for (int i = 0; i < this._activeSystems.Count; i++)
			{
				if (this._activeSystems[i] != null && this._activeSystems[i].WantInitialise())
				{
					jobCounter.BeginJob();
					// A system that returns true owns the EndJob call and may make it later, as
					// AppsFlyer does while it waits for conversion data. A false return ends its
					// job here, so such a system must not also call the callback.
					if (!this._activeSystems[i].Initialise(jobCounter.EndJob))
					{
						jobCounter.EndJob();
					}
				}
			}
			// Pushes the stored global data, so systems receive values that were set before
			// initialisation.
			this.SetGlobalDataInActiveSystems();
			jobCounter.EndJob();
		}
		
		/// <summary>
		/// Searches this object and its active children, since includeInactive is false. Systems
		/// whose level is neither INITIALISE nor SEND_EVENTS have their GameObject deactivated.
		/// </summary>
		private void FindActiveSystems()
		{
			Debug.Log(LOG_TAG+"FindActiveSystems");
			Component[]
				systems = this.GetComponentsInChildren(typeof(IAnalyticsSystem), false);
			this._activeSystems = new List<IAnalyticsSystem>();
			for (int i = 0; i < systems.Length; i++)
			{
				IAnalyticsSystem
					s = (IAnalyticsSystem)systems[i];
				if (s.WantActive())
				{
					this._activeSystems.Add(s);
				}
				else
				{
					systems[i].gameObject.SetActive(false);
				}
			}
			Debug.Log(LOG_TAG+"FindActiveSystems: Found "+this._activeSystems.Count+" systems");
		}
		
		/// <summary>
		/// Removes and sends the oldest queued event; the caller must check that the queue is not
		/// empty, because Dequeue throws on an empty queue.
		/// </summary>
		private void SendQueuedEvent()
		{
			QueuedCustomEventData
				eventData = _sCustomEventQueue.Dequeue();
			Debug.Log(LOG_TAG+"SendQueuedEvent: "+eventData._eventId);
			this.CustomEvent(eventData._eventId, eventData._eventData);
		}
		
		/// <summary>
		/// SET_ONE systems get each pair and SET_ALL systems get the whole dictionary. NONE systems
		/// get nothing here, since their globals travel inside custom event data.
		/// </summary>
		private void SetGlobalDataInActiveSystems()
		{
			// Set the global data.
			for (int i = 0; i < this._activeSystems.Count; i++)
			{
				if (this._activeSystems[i] != null)
				{
					switch (this._activeSystems[i]._pGlobalDataHandling)
					{
						case EGlobalDataHandling.SET_ONE:
							foreach (KeyValuePair<string, object> kvp in this._globalData)
							{
								this._activeSystems[i].SetGlobalData(kvp.Key, kvp.Value);
							}
							break;
							
						case EGlobalDataHandling.SET_ALL:
							this._activeSystems[i].SetAllGlobalData(this._globalData);
							break;
					}
				}
			}
		}
		
		/// <summary>
		/// Chooses the dictionary a system receives. NONE gets eventAndGlobalData. SET_ALL gets the
		/// bare eventData after its globals are replaced with globalData. SET_ONE, and any other
		/// value, gets the bare eventData, because its globals were already pushed key by key.
		/// </summary>
		private void PreEvent(
			IAnalyticsSystem system,
			Dictionary<string, object> eventData,
			Dictionary<string, object> globalData,
			Dictionary<string, object> eventAndGlobalData,
			out Dictionary<string, object> eventDataForSystem
		)
		{
			switch (system._pGlobalDataHandling)
			{
				case EGlobalDataHandling.NONE:	eventDataForSystem = eventAndGlobalData;			break;
				default:						eventDataForSystem = eventData;						break;
				case EGlobalDataHandling.SET_ALL:
					eventDataForSystem = eventData;
					system.SetAllGlobalData(globalData);
					break;
			}
		}
		
		private void OnBeginEvent(EContinuousEventType eventType, object eventData)
		{
			if (this._disableAnalytics)
			{
				return;
			}
			
			// A copy, so a system that keeps or changes the dictionary does not alter _globalData.
			Dictionary<string, object>
				globalData = new Dictionary<string, object>(this._globalData);
			Dictionary<string, object>
				finalData;
			int
				failCount = 0;
			
			for (int i = 0; i < this._activeSystems.Count; i++)
			{
				if (this._activeSystems[i] != null && this._activeSystems[i].WantSendEvents())
				{
					// Begin events carry no dictionary of their own, so NONE systems receive the
					// globals copy and every other system receives null.
					this.PreEvent(this._activeSystems[i], null, globalData, globalData, out finalData);
					if (!this._activeSystems[i].BeginEvent(eventType, eventData, finalData))
					{
						++failCount;
					}
				}
			}
			
			// A false return counts as a failure; failures are only logged.
			if (failCount > 0)
			{
				Debug.LogWarning(LOG_TAG+failCount+" analytics systems did not process the "+eventType+" begin event: "+eventData);
			}
		}
		
		private void OnEndEvent(EContinuousEventType eventType, object eventData, object resultData)
		{
			if (this._disableAnalytics)
			{
				return;
			}
			
			Dictionary<string, object>
				globalData = new Dictionary<string, object>(this._globalData);
			Dictionary<string, object>
				finalData;
			int
				failCount = 0;
			
			for (int i = 0; i < this._activeSystems.Count; i++)
			{
				if (this._activeSystems[i] != null && this._activeSystems[i].WantSendEvents())
				{
					// As with begin events, NONE systems get the globals copy and the others get
					// null; resultData is passed separately.
					this.PreEvent(this._activeSystems[i], null, globalData, globalData, out finalData);
					if (!this._activeSystems[i].EndEvent(eventType, eventData, resultData, finalData))
					{
						++failCount;
					}
				}
			}
			
			if (failCount > 0)
			{
				Debug.LogWarning(LOG_TAG+failCount+" analytics systems did not process the "+eventType+" end event: "+eventData+", "+resultData);
			}
		}
		
		private void OnBeginSession()
		{
			if (this._disableAnalytics)
			{
				return;
			}
			
			// Suppression stops only the session start and end; level, advert and custom events
			// still go out.
			if (this._suppressSessionEvents)
			{
				return;
			}
			
			this.OnBeginEvent(EContinuousEventType.SESSION, null);
		}
		
		private void OnEndSession()
		{
			if (this._disableAnalytics)
			{
				return;
			}
			
			if (this._suppressSessionEvents)
			{
				return;
			}
			
			this.OnEndEvent(EContinuousEventType.SESSION, null, this._clock);
		}
		
		#endregion
		
		
		#region Public methods
		
		public void OnBeginLevel(object levelId)
		{
			if (this._disableAnalytics)
			{
				return;
			}
			// Level and advert events need the FINISHED state; they are not queued and get no
			// exception while queued events drain.
			if (!this._pIsInitialized)
			{
				Debug.LogError(LOG_TAG+"OnBeginLevel: AnalyticsFacade is not initialized");
				return;
			}
			this.OnBeginEvent(EContinuousEventType.LEVEL, levelId);
		}
		
		public void OnEndLevel(object levelId, object score)
		{
			if (this._disableAnalytics)
			{
				return;
			}
			if (!this._pIsInitialized)
			{
				Debug.LogError(LOG_TAG+"OnEndLevel: AnalyticsFacade is not initialized");
				return;
			}
			this.OnEndEvent(EContinuousEventType.LEVEL, levelId, score);
		}
		
		public void OnBeginAd(object placementId)
		{
			if (this._disableAnalytics)
			{
				return;
			}
			if (!this._pIsInitialized)
			{
				Debug.LogError(LOG_TAG+"OnBeginAd: AnalyticsFacade is not initialized");
				return;
			}
			this.OnBeginEvent(EContinuousEventType.ADVERT, placementId);
		}
		
		public void OnEndAd(object placementId)
		{
			if (this._disableAnalytics)
			{
				return;
			}
			if (!this._pIsInitialized)
			{
				Debug.LogError(LOG_TAG+"OnEndAd: AnalyticsFacade is not initialized");
				return;
			}
			// Adverts carry no result, so null is passed as resultData.
			this.OnEndEvent(EContinuousEventType.ADVERT, placementId, null);
		}
		
		public void CustomEvent(string eventId, Dictionary<string, object> eventData)
		{
			if (this._disableAnalytics)
			{
				return;
			}
			if (!this._pIsInitialized && !this._isSendingQueuedEvents)
			{
				Debug.LogError(LOG_TAG+"CustomEvent: AnalyticsFacade is not initialized: "+eventId);
				return;
			}
			if (this._activeSystems == null)
			{
				return;
			}
			
			Dictionary<string, object>
				eventAndGlobalData;
			if (eventData != null)
			{
				// The event data is copied before the globals are merged, so the caller's
				// dictionary is left unchanged.
				eventAndGlobalData = new Dictionary<string, object>(eventData);
			}
			else
			{
				eventAndGlobalData = new Dictionary<string, object>();
			}
			// When a key clashes the global value wins: event {"score": 5} with globals {"score":
			// 7, "tier": 2} gives {"score": 7, "tier": 2}. A null value in the event data stays
			// unless a global has the same key.
			AppendDictData(eventAndGlobalData, this._globalData);
			
			Dictionary<string, object>
				finalData;
			int
				failCount = 0;
			
			for (int i = 0; i < this._activeSystems.Count; i++)
			{
				if (this._activeSystems[i] != null && this._activeSystems[i].WantSendEvents())
				{
					// Unlike begin and end events, the live _globalData is passed here rather than
					// a copy.
					this.PreEvent(this._activeSystems[i], eventData, this._globalData, eventAndGlobalData, out finalData);
					if (!this._activeSystems[i].CustomEvent(eventId, finalData))
					{
						++failCount;
					}
				}
			}
			
			if (failCount > 0)
			{
				Debug.LogWarning(LOG_TAG+failCount+" analytics systems did not process the event: "+eventId);
			}
		}
		
		public static void SendOrQueueCustomEvent(string eventId, Dictionary<string, object> eventData)
		{
			// Sends at once only when the instance is FINISHED. Otherwise the event is queued,
			// even while queued events are draining, and the drain picks it up because it checks
			// the count on each update.
			if (_pInstance != null && _pInstance._pIsInitialized)
			{
				_pInstance.CustomEvent(eventId, eventData);
			}
			else
			{
				Debug.Log(LOG_TAG+"SendOrQueueCustomEvent: Queueing event: "+eventId);
				_sCustomEventQueue.Enqueue(new QueuedCustomEventData(){
					_eventId	= eventId,
					_eventData	= eventData != null ? new Dictionary<string, object>(eventData) : null
				});
			}
		}
		
		/// <summary>
		/// Stores the pair and pushes it at once only to SET_ONE systems. SET_ALL systems get it
		/// through PreEvent with their next event, and NONE systems with their next custom event.
		/// An unchanged value stops here with no push, and before Init the value simply waits in
		/// _globalData.
		/// </summary>
		public void SetGlobalData(string key, object value)
		{
			if (!SetDictData(this._globalData, key, value))
			{
				return;
			}
			if (this._activeSystems != null)
			{
				for (int i = 0; i < this._activeSystems.Count; i++)
				{
					if (this._activeSystems[i] != null && this._activeSystems[i]._pGlobalDataHandling == EGlobalDataHandling.SET_ONE)
					{
						this._activeSystems[i].SetGlobalData(key, value);
					}
				}
			}
		}
		
		#endregion
		
		
		#region Private static utils
		
		/// <summary>
		/// Copies each pair through SetDictData, so appended values overwrite existing ones and a
		/// null in appendDict removes that key.
		/// </summary>
		private static void AppendDictData(Dictionary<string, object> dict, Dictionary<string, object> appendDict)
		{
			if (appendDict == null)
			{
				return;
			}
			foreach (KeyValuePair<string, object> kvp in appendDict)
			{
				SetDictData(dict, kvp.Key, kvp.Value);
			}
		}
		
		/// <summary>
		/// Returns whether dict changed. Null removes an existing key, a new non-null key is added,
		/// and an existing key is replaced only when Equals finds the value differs. With {"tier":
		/// 2}, setting 2 returns false, 3 returns true, null removes the key and returns true, and
		/// null for an absent key returns false.
		/// </summary>
		private static bool SetDictData(Dictionary<string, object> dict, string key, object value)
		{
			bool
				modified;
			if (dict.ContainsKey(key))
			{
				if (value != null)
				{
					if (!value.Equals(dict[key]))
					{
						dict[key] = value;
						modified = true;
					}
					else
					{
						modified = false;
					}
				}
				else
				{
					dict.Remove(key);
					modified = true;
				}
			}
			else
			{
				if (value != null)
				{
					dict.Add(key, value);
					modified = true;
				}
				else
				{
					modified = false;
				}
			}
			return modified;
		}
		
		#endregion
		
		
		#region InitialisationProxy.ITarget
		
		InitialisationState InitialisationProxy.ITarget._pInitialisationState
		{
			get { return this._initState; }
			set { this._initState = value; }
		}
		
		void InitialisationProxy.ITarget.OnStartInitialising()
		{
			this._initState = InitialisationState.INITIALISING;
			// Reset so that draining starts only after Init completes. When Init completes
			// synchronously, as it does when analytics is disabled, the callback below runs before
			// this method returns.
			this._isSendingQueuedEvents = false;
			this.Init(delegate(){
				// With an empty queue the state goes straight to FINISHED; otherwise
				// OnUpdateInitialising sends the events.
				if (_pQueuedEventCount == 0)
				{
					this._initState = InitialisationState.FINISHED;
				}
				else
				{
					this._isSendingQueuedEvents = true;
				}
			});
		}
		
		/// <summary>
		/// Returns the state unchanged while Init is still waiting. Example: spacing 0.5 with three
		/// queued events and a zero timer. The first event goes out on the first call, the next two
		/// about 0.5 s apart, and the call that sends the last one returns FINISHED.
		/// </summary>
		InitialisationState InitialisationProxy.ITarget.OnUpdateInitialising()
		{
			// Send queued events.
			if (this._isSendingQueuedEvents)
			{
				if (this._queuedEventTimer > 0)
				{
					this._queuedEventTimer -= Time.deltaTime;
				}
				if (this._queuedEventTimer <= 0 && _pQueuedEventCount > 0)
				{
					this.SendQueuedEvent();
					this._queuedEventTimer = this._queuedEventSpacingSecs;
				}
				if (_pQueuedEventCount == 0)
				{
					this._initState = InitialisationState.FINISHED;
				}
			}
			return this._initState;
		}
		
		#endregion
	}
}
