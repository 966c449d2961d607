/*
 * Unity Analytics backend: begin and end events use the shared payload helpers, and every custom
 * event is forwarded to UnityEngine.Analytics.Analytics.CustomEvent.
 */
using System.Collections.Generic;

namespace PrinoLix.Analytics
{
	public class AnalyticsSystem_UnityAnalytics : AnalyticsSystemBase, IAnalyticsSystem
	{		
		private const string LOG_TAG = "[AnalyticsSystem_UnityAnalytics] ";

		/// <summary>
		/// Returns true whatever result the Unity call gives, since that result is not checked.
		/// </summary>
		protected override bool CustomEvent(string eventId, Dictionary<string, object> eventData)
		{
			UnityEngine.Debug.Log(LOG_TAG + "CustomEvent: " + eventId);
			UnityEngine.Analytics.Analytics.CustomEvent(eventId, eventData);
			return true;
		}

		#region IAnalyticsSystem

		AnalyticsFacade.ESystemActiveLevel IAnalyticsSystem._pWantActiveLevel
		{
			get
			{
				// Passes on the inspector-set level from the base class.
				return _pWantActiveLevel;
			}
		}

		EGlobalDataHandling IAnalyticsSystem._pGlobalDataHandling
		{
			get
			{
				return EGlobalDataHandling.NONE; // not supported
			}
		}

		/// <summary>
		/// Enables analytics and resumes initialization when it was not set to start on startup. It
		/// then calls onComplete synchronously and returns true.
		/// </summary>
		bool IAnalyticsSystem.Initialise(System.Action onComplete)
		{
			UnityEngine.Analytics.Analytics.enabled = true;
			
			if ( !UnityEngine.Analytics.Analytics.initializeOnStartup )
			{
				UnityEngine.Analytics.Analytics.ResumeInitialization();
			}
			
			if ( onComplete != null )
			{
				onComplete.Invoke();
			}
			
			return true;
		}

		/// <summary>
		/// Global data is not supported here, so these calls do nothing.
		/// </summary>
		void IAnalyticsSystem.SetGlobalData(string key, object value)
		{
		}

		void IAnalyticsSystem.SetAllGlobalData(IDictionary<string, object> dict)
		{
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
