/*
 * Analytics backend that maps continuous event types to a short parameter name and rejects any
 * other type. Begin and end events log an error for unmapped types and report false in every case.
 * Custom events only log a warning, and global data calls are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PrinoLix.Analytics
{
	public class AnalyticsSystem_GameAnalytics : MonoBehaviour, IAnalyticsSystem
	{
		private const string LOG_TAG = "[AnalyticsSystem_GameAnalytics] ";
		
		void Awake()
		{
		}

		/// <summary>
		/// Maps SESSION to "session", LEVEL to "level" and ADVERT to "ad"; any other type yields
		/// null and false.
		/// </summary>
		bool GetParameterFromEventType(EContinuousEventType eventType, out string param)
		{
			switch( eventType )
			{
				case EContinuousEventType.SESSION:
					param = "session";
					break;
				case EContinuousEventType.LEVEL:
					param = "level";
					break;
				case EContinuousEventType.ADVERT:
					param = "ad";
					break;
				default:
					param = null;
					break;
			}

			return (!string.IsNullOrEmpty(param));
		}

		#region IAnalyticsSystem

		/// <summary>
		/// Reports the NULL active level, and NONE for global data handling.
		/// </summary>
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
				return EGlobalDataHandling.NONE;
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
		}

		void IAnalyticsSystem.SetAllGlobalData(IDictionary<string, object> dict)
		{
		}

		bool IAnalyticsSystem.BeginEvent(EContinuousEventType eventType, object eventData, Dictionary<string, object> customEventData)
		{
			string statusStr;
			// For example, LEVEL passes this check with statusStr "level", but the method still
			// returns false.
			if ( !GetParameterFromEventType(eventType, out statusStr) )
			{
				Debug.LogError(LOG_TAG + "Unexpected event type: " + eventType);
				return false;
			}
			return false;
		}

		bool IAnalyticsSystem.EndEvent(EContinuousEventType eventType, object eventData, object resultData, Dictionary<string, object> customEventData)
		{
			string statusStr;
			if ( !GetParameterFromEventType(eventType, out statusStr) )
			{
				Debug.LogError(LOG_TAG + "Unexpected event type: " + eventType);
				return false;
			}
			return false;
		}

		bool IAnalyticsSystem.CustomEvent(string eventId, Dictionary<string, object> eventData)
		{
			Debug.LogWarning(LOG_TAG + "CustomEvent is not supported");
			return false;
		}

		#endregion IAnalyticsSystem
	}
}
