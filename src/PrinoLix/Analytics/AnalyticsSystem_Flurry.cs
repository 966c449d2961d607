/*
 * Analytics backend that routes begin and end events through the shared payload helpers into a
 * CustomEvent that logs the event id and returns false, so every event call reports false. Global
 * data goes to a static SetGlobalData one entry at a time. The interface reports the NULL active
 * level and SET_ONE global data handling.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PrinoLix.Analytics
{
	public class AnalyticsSystem_Flurry : AnalyticsSystemBase, IAnalyticsSystem
	{
		private const string LOG_TAG = "[AnalyticsSystem_Flurry] ";

		[SerializeField]
		private string _androidApiKey;

		[SerializeField] 
		private string _iOSApiKey;

		[SerializeField]
		private bool _crashReporting;

		[SerializeField]
		private bool _logEnabled;

		[SerializeField]
		private int _logLevel;

		protected override bool CustomEvent(string eventId, Dictionary<string, object> eventData)
		{
			Debug.Log(LOG_TAG + "CustomEvent: " + eventId);
			return false;
		}

		/// <summary>
		/// Builds a string-valued copy of the payload, turning null values into empty strings;
		/// eventData itself must not be null, since Count is read first.
		/// </summary>
		static Dictionary<string, string> CopyEventDataFrom(Dictionary<string, object> eventData)
		{
			Dictionary<string, string> newDict = new Dictionary<string, string>(eventData.Count);
			foreach( var kvp in eventData )
			{
				newDict.Add(kvp.Key, (kvp.Value != null) ? kvp.Value.ToString() : "");
			}
			return newDict;
		}

		static void SetGlobalData(string key, object value)
		{
		}

		#region IAnalyticsSystem

		AnalyticsFacade.ESystemActiveLevel IAnalyticsSystem._pWantActiveLevel
		{
			get
			{
				return AnalyticsFacade.ESystemActiveLevel.NULL;
			}
		}

		EGlobalDataHandling IAnalyticsSystem._pGlobalDataHandling
		{
			get
			{
				return EGlobalDataHandling.SET_ONE;
			}
		}

		/// <summary>
		/// Returns false without invoking onComplete.
		/// </summary>
		bool IAnalyticsSystem.Initialise(System.Action onComplete)
		{
			return false;
		}

		void IAnalyticsSystem.SetGlobalData(string key, object value)
		{
			SetGlobalData(key, value);
		}

		/// <summary>
		/// Each entry goes to SetGlobalData in enumeration order; a null dict throws in the
		/// foreach.
		/// </summary>
		void IAnalyticsSystem.SetAllGlobalData(IDictionary<string, object> dict)
		{
			foreach( var kvp in dict )
			{
				SetGlobalData(kvp.Key, kvp.Value);
			}
		}

		bool IAnalyticsSystem.BeginEvent(EContinuousEventType eventType, object eventData, Dictionary<string, object> customEventData)
		{
			return DefaultBeginEvent(eventType, eventData, customEventData);
		}

		bool IAnalyticsSystem.EndEvent(EContinuousEventType eventType, object eventData, object resultData, Dictionary<string, object> customEventData)
		{
			return DefaultEndEvent(eventType, eventData, resultData, customEventData);
		}

		bool IAnalyticsSystem.CustomEvent(string eventId, Dictionary<string, object> eventData)
		{
			return CustomEvent(eventId, eventData);
		}

		#endregion IAnalyticsSystem
	}
}
