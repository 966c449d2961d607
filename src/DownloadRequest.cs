using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using LitJson;
using UnityEngine;

/// <summary>
/// One file to fetch, handed to GlobalDownloadQueue, which fetches it on a worker thread and calls back exactly
/// once (onSuccessCallBack or onFailCallback) on the main thread. Where the file may come from:
/// - doRemoteDownload: the server (GET requestUrl, 5 s timeout; any status but 2xx or 304 fails).
/// - doCacheDownload: a good download is kept in the device's cache (persistentDataPath/downloads); when the
///   download fails, the cached copy is used instead.
/// - doCacheHeaderInfo: the response's ETag/Last-Modified are kept beside the cached copy and sent back as
///   If-None-Match/If-Modified-Since next time; a 304 answer means the cached copy is still good.
/// - doLocalDownload: when nothing above gave the file, the copy kept on the device (the cached copy, with
///   doLocalHeaderInfo only one whose kept header info names this URL), else a file of the URL's name shipped in
///   Resources, as a last fallback.
/// </summary>
public class DownloadRequest
{
	private const string CACHE_FOLDER_NAME = "downloads";
	private const int TIMEOUT_SECONDS = 5;

	private static readonly HttpClient _httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(TIMEOUT_SECONDS) };

	public string requestUrl;

	public bool doRemoteDownload = true;
	public bool doCacheDownload = false;
	public bool doCacheHeaderInfo = false;
	public bool doLocalDownload = false;
	public bool doLocalHeaderInfo = false;

	public Action<DownloadRequest> onSuccessCallBack;
	public Action<DownloadRequest> onFailCallback;

	private EDownloadAssetType _assetType = EDownloadAssetType.TEXT;

	// Set on the worker thread, read on the main thread after the worker has finished.
	private byte[] _responseBytes;
	private string _outcome;

	public string _pResponseString { get; private set; }

	public void SetAssetType(EDownloadAssetType assetType)
	{
		_assetType = assetType;
	}

	//
	// WORKER THREAD
	//

	// Never throws: whatever happens ends in _responseBytes (found) or _outcome (why not).
	internal async Task FetchAsync(string persistentDataPath)
	{
		string cacheFile = null, headerFile = null;
		try
		{
			string cacheFolder = Path.Combine(persistentDataPath, CACHE_FOLDER_NAME);
			string cacheKey = HashUrl(requestUrl ?? "");
			cacheFile = Path.Combine(cacheFolder, cacheKey + ".data");
			headerFile = Path.Combine(cacheFolder, cacheKey + ".header");

			if (doRemoteDownload)
			{
				await DownloadRemoteAsync(cacheFolder, cacheFile, headerFile).ConfigureAwait(false);
			}
		}
		catch (Exception e)
		{
			_outcome = "download failed (" + DescribeError(e) + ")";
		}

		try
		{
			if (_responseBytes == null && doCacheDownload && File.Exists(cacheFile))
			{
				_responseBytes = File.ReadAllBytes(cacheFile);
				_outcome = (_outcome != null ? _outcome + "; " : "") + "cached copy used";
			}

			if (_responseBytes == null && doLocalDownload && File.Exists(cacheFile) && (!doLocalHeaderInfo || ReadHeaderInfo(headerFile, out _, out _)))
			{
				_responseBytes = File.ReadAllBytes(cacheFile);
				_outcome = (_outcome != null ? _outcome + "; " : "") + "local copy used";
			}
		}
		catch (Exception e)
		{
			_outcome = (_outcome != null ? _outcome + "; " : "") + "cached copy unreadable (" + DescribeError(e) + ")";
		}
	}

	private async Task DownloadRemoteAsync(string cacheFolder, string cacheFile, string headerFile)
	{
		using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUrl))
		{
			string etag = null, lastModified = null;
			bool conditional = doCacheHeaderInfo && File.Exists(cacheFile) && ReadHeaderInfo(headerFile, out etag, out lastModified);
			if (conditional)
			{
				if (!string.IsNullOrEmpty(etag)) { request.Headers.TryAddWithoutValidation("If-None-Match", etag); }
				if (!string.IsNullOrEmpty(lastModified)) { request.Headers.TryAddWithoutValidation("If-Modified-Since", lastModified); }
			}

			using (HttpResponseMessage response = await _httpClient.SendAsync(request).ConfigureAwait(false))
			{
				if (response.StatusCode == HttpStatusCode.NotModified && conditional)
				{
					_responseBytes = File.ReadAllBytes(cacheFile);
					_outcome = "not modified, cached copy used";
					return;
				}

				if (!response.IsSuccessStatusCode)
				{
					_outcome = "download failed (HTTP " + (int)response.StatusCode + ")";
					return;
				}

				byte[] bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				_responseBytes = bytes;
				_outcome = "downloaded (HTTP " + (int)response.StatusCode + ", " + bytes.Length + " bytes)";

				if (doCacheDownload)
				{
					SaveToCache(cacheFolder, cacheFile, headerFile, bytes, response);
				}
			}
		}
	}

	// The header info is removed before the copy changes and written after it, so it never describes another copy.
	private void SaveToCache(string cacheFolder, string cacheFile, string headerFile, byte[] bytes, HttpResponseMessage response)
	{
		try
		{
			Directory.CreateDirectory(cacheFolder);
			if (File.Exists(headerFile)) { File.Delete(headerFile); }

			string tempFile = cacheFile + ".tmp";
			File.WriteAllBytes(tempFile, bytes);
			File.Move(tempFile, cacheFile, true);

			if (doCacheHeaderInfo)
			{
				Dictionary<string, string> info = new Dictionary<string, string>
				{
					{ "url", requestUrl },
					{ "etag", response.Headers.ETag != null ? response.Headers.ETag.ToString() : "" },
					{ "lastModified", response.Content.Headers.LastModified.HasValue ? response.Content.Headers.LastModified.Value.ToString("R") : "" },
				};
				File.WriteAllText(headerFile, JsonMapper.ToJson(info));
			}
		}
		catch (Exception e)
		{
			_outcome += "; not cached (" + DescribeError(e) + ")";
		}
	}

	// True when header info for this URL is kept.
	private bool ReadHeaderInfo(string headerFile, out string etag, out string lastModified)
	{
		etag = null;
		lastModified = null;
		try
		{
			if (!File.Exists(headerFile)) { return false; }

			JsonData info = JsonMapper.ToObject(File.ReadAllText(headerFile));
			if (!info.IsObject || !info.ContainsKey("url") || (string)info["url"] != requestUrl) { return false; }

			etag = info.ContainsKey("etag") ? (string)info["etag"] : null;
			lastModified = info.ContainsKey("lastModified") ? (string)info["lastModified"] : null;
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	//
	// MAIN THREAD
	//

	// Last fallback, then the one callback. Returns a line saying what happened.
	internal string Finish()
	{
		if (_responseBytes == null && doLocalDownload)
		{
			TextAsset shipped = LoadShippedFile();
			if (shipped != null)
			{
				_responseBytes = shipped.bytes;
				_outcome = (_outcome != null ? _outcome + "; " : "") + "shipped file used";
			}
		}

		bool success = _responseBytes != null;
		if (success && _assetType == EDownloadAssetType.TEXT)
		{
			using (StreamReader reader = new StreamReader(new MemoryStream(_responseBytes), Encoding.UTF8, true))
			{
				_pResponseString = reader.ReadToEnd();
			}
		}

		string report = requestUrl + ": " + (_outcome ?? (success ? "found" : "nothing found")) + (success ? "" : " -> failed");

		Action<DownloadRequest> callback = success ? onSuccessCallBack : onFailCallback;
		if (callback != null)
		{
			try { callback(this); }
			catch (Exception e) { Debug.LogException(e); }
		}

		return report;
	}

	// The file of the URL's name (without its extension) in Resources, e.g. .../balancing.json -> "balancing".
	private TextAsset LoadShippedFile()
	{
		if (string.IsNullOrEmpty(requestUrl)) { return null; }

		string path = requestUrl;
		int cut = path.IndexOfAny(new[] { '?', '#' });
		if (cut >= 0) { path = path.Substring(0, cut); }

		string name = Path.GetFileNameWithoutExtension(path.Substring(path.LastIndexOf('/') + 1));
		return string.IsNullOrEmpty(name) ? null : Resources.Load<TextAsset>(name);
	}

	private static string HashUrl(string url)
	{
		using (SHA256 sha = SHA256.Create())
		{
			byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(url));
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash) { sb.Append(b.ToString("x2")); }
			return sb.ToString();
		}
	}

	private static string DescribeError(Exception e)
	{
		if (e is TaskCanceledException) { return "timed out after " + TIMEOUT_SECONDS + " s"; }
		Exception inner = e;
		while (inner.InnerException != null) { inner = inner.InnerException; }
		return inner.GetType().Name + ": " + inner.Message;
	}
}
