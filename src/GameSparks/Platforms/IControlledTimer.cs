using GameSparks.Core;
using Zeptolab.Bms;

namespace GameSparks.Platforms
{
	/// <summary>
	/// Interface for allowing a service to be informed of update rate
	/// </summary>
	public interface IControlledTimer : IGameSparksTimer
	{
		/// <summary>
		/// Receives elapsed time in ticks from whatever service drives the update rate.
		/// </summary>
		void Update(long ticks);
	}
}
