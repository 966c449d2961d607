using System;

namespace PrinoLix
{
	/// <summary>
	/// Counts jobs that are running; when the last begun job ends, the completion action runs once.
	/// </summary>
	public class JobCounter
	{
		private readonly Action _onAllJobsEnded;
		private int _jobsRunning;
		private bool _hasCompleted;

		public JobCounter(Action onAllJobsEnded)
		{
			_onAllJobsEnded = onAllJobsEnded;
		}

		public void BeginJob()
		{
			++_jobsRunning;
		}

		public void EndJob()
		{
			if (_jobsRunning <= 0 || _hasCompleted)
			{
				return;
			}

			if (--_jobsRunning == 0)
			{
				_hasCompleted = true;
				_onAllJobsEnded?.Invoke();
			}
		}
	}
}
