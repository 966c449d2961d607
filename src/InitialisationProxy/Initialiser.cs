using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace InitialisationProxy
{
	/// <summary>
	/// The initialisation proxy: on Start it takes every ITarget and InitialisationObject of the scene, in
	/// scene order, and starts them one after another, polling each every frame until it reports FINISHED.
	/// The scene's order is the dependency order (remote config before the users of its data, the
	/// analytics globals before the analytics manager).
	/// </summary>
	public class Initialiser : MonoBehaviour
	{
		private const string LOG_TAG = "[Initialisation] ";

		private readonly Queue<MonoBehaviour> _pending = new Queue<MonoBehaviour>();
		private MonoBehaviour _current;

		public bool _pIsFinished { get; private set; }

		void Start()
		{
			foreach (var target in FindObjectsOfType<MonoBehaviour>().Where(b => b is ITarget || b is InitialisationObject))
			{
				_pending.Enqueue(target);
			}

			Poll();
		}

		void Update()
		{
			Poll();
		}

		private void Poll()
		{
			while (!_pIsFinished)
			{
				if (_current == null)
				{
					if (_pending.Count == 0)
					{
						_pIsFinished = true;
						Debug.Log(LOG_TAG + "all targets FINISHED");
						return;
					}

					_current = _pending.Dequeue();
					if (_current == null)
					{
						continue;
					}

					Debug.Log(LOG_TAG + _current.GetType().Name + " started");
					if (_current is ITarget target)
					{
						target.OnStartInitialising();
					}
					else
					{
						((InitialisationObject)_current).startInitialising();
					}
				}

				InitialisationState state = _current is ITarget polled ? polled.OnUpdateInitialising() : ((InitialisationObject)_current)._pInitialisationState;
				if (state != InitialisationState.FINISHED)
				{
					return;
				}

				Debug.Log(LOG_TAG + _current.GetType().Name + " FINISHED");
				_current = null;
			}
		}
	}
}
