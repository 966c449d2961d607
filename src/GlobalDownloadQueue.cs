using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>
/// Fetches DownloadRequests on worker threads, a few at a time in the order given, and delivers each one's
/// callback from Update, so the game's code is only ever called on the main thread. Created on first access as
/// its own object that survives scene loads.
/// </summary>
public class GlobalDownloadQueue : MonoBehaviour
{
	private const string LOG_TAG = "[GlobalDownloadQueue] ";

	private const int MAX_CONCURRENT_DOWNLOADS = 4;

	private static GlobalDownloadQueue _instance;

	public static GlobalDownloadQueue _pInstance
	{
		get
		{
			if (_instance == null)
			{
				GameObject queueObject = new GameObject("GlobalDownloadQueue");
				DontDestroyOnLoad(queueObject);
				_instance = queueObject.AddComponent<GlobalDownloadQueue>();
			}
			return _instance;
		}
	}

	private readonly Queue<DownloadRequest> _waiting = new Queue<DownloadRequest>();
	private readonly ConcurrentQueue<DownloadRequest> _finished = new ConcurrentQueue<DownloadRequest>();
	private int _runningCount = 0;

	private void Awake()
	{
		if (_instance != null && _instance != this)
		{
			Debug.LogError(LOG_TAG + "Instance already exists");
			Destroy(gameObject);
			return;
		}

		_instance = this;
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public void Download(DownloadRequest request)
	{
		if (request == null)
		{
			Debug.LogError(LOG_TAG + "Download: no request");
			return;
		}

		_waiting.Enqueue(request);
		StartWaitingDownloads();
	}

	private void Update()
	{
		DownloadRequest request;
		while (_finished.TryDequeue(out request))
		{
			_runningCount--;
			Debug.Log(LOG_TAG + request.Finish());
		}

		StartWaitingDownloads();
	}

	private void StartWaitingDownloads()
	{
		while (_runningCount < MAX_CONCURRENT_DOWNLOADS && _waiting.Count > 0)
		{
			DownloadRequest request = _waiting.Dequeue();
			string persistentDataPath = Application.persistentDataPath;
			_runningCount++;

			Task.Run(async () =>
			{
				await request.FetchAsync(persistentDataPath).ConfigureAwait(false);
				_finished.Enqueue(request);
			});
		}
	}
}
