using System;
using System.Collections.Generic;

namespace PrinoLix.Analytics
{
	/// <summary>
	/// Types of Continuous events
	/// </summary>
	public enum EContinuousEventType
	{
		/// <summary>
		/// NULL is zero so an unset event type is never taken as a real session, level or advert.
		/// </summary>
		NULL = 0,
		SESSION,
		LEVEL,
		ADVERT,
	}

	/// <summary>
	/// Stage of continuous event
	/// </summary>
	public enum EContinuousEventStage
	{
		/// <summary>
		/// Continuous events run BEGIN, then any number of UPDATE, then END.
		/// </summary>
		NULL = 0,
		BEGIN,
		UPDATE,
		END,
	}

	/// <summary>
	/// Deescribes an analytics system
	/// </summary>
	public enum EGlobalDataHandling
	{
		/// <summary>
		/// The facade picks the call per system from this value, so a system should implement only
		/// the path it declares.
		/// </summary>
		NONE,		// Analytics system handles sending global data in its own ways (Ex. Swrve)
		SET_ONE,	// Calls SetGlobalData() for each key/value pair
		SET_ALL,	// Calls SetAllGlobalData() with the dict
	}

	/// <summary>
	/// Each analytics back-end implements this; the facade drives it by active level and global
	/// data strategy.
	/// </summary>
	public interface IAnalyticsSystem
	{
		/// <summary>
		/// Does analytics system want to be activated by the AnalyticsFacade
		/// </summary>
		AnalyticsFacade.ESystemActiveLevel _pWantActiveLevel { get; }

		/// <summary>
		/// Describes the strategy of using this analytics system for global params
		/// </summary>
		EGlobalDataHandling _pGlobalDataHandling { get; }

		/// <summary>
		/// Initialise the Analytics System
		/// </summary>
		/// <param name="onComplete">Called when intialisation is complete</param>
		/// <returns>True if async (onComplete() will be called), False otherwise</returns>
		bool Initialise( Action onComplete );

		/// <summary>
		/// Set a global data value sent with all events to this IAnalyticsSystem
		/// </summary>
		/// <param name="key"> Data Key </param>
		/// <param name="value"> Data Value </param>
		void SetGlobalData( string key, object value );

		/// <summary>
		/// Sets all global data default values to be set for future events
		/// </summary>
		/// <param name="dict"> Dictionary of global data </param>
		void SetAllGlobalData( IDictionary<string, object>dict );

		/// <summary>
		/// Begin an event
		/// </summary>
		/// <param name="eventType"> Type of event </param>
		/// <param name="eventData"> Event data as a type matching the event type specification, or null if no data</param>
		/// <param name="customEventData"> Custom event data dictionary - or null if none</param>
		/// <returns>True if analytics system handled the event</returns>
		bool BeginEvent(
			EContinuousEventType eventType,
			object eventData,
			Dictionary<string,object> customEventData );

		/// <summary>
		/// End an event
		/// </summary>
		/// <param name="eventType">Type of event</param>
		/// <param name="eventData"> Event data matching the event type specification, or null if no data</param>
		/// <param name="resultData"> Type of data representing the result, or null if there was no result.</param>
		/// <param name="customEventData"> Custom event data dictionary - or null if none</param>
		/// <returns>True if analytics system handled the event</returns>
		bool EndEvent(
			EContinuousEventType eventType,
			object eventData,
			object resultData,
			Dictionary<string,object> customEventData );

		/// <summary>
		/// An single custom event
		/// </summary>
		/// <param name="eventId"> Id of the event</param>
		/// <param name="eventData"> Event data matching the event type specification, or null if no data</param>
		/// <returns>True if analytics system handled the event</returns>
		bool CustomEvent( string eventId, Dictionary<string,object> eventData );
	}
}
