/*
 * Loads game balancing JSON and localisation text, either from a bundled TextAsset or from a file
 * server, and hands them to a root IConfigurable and to the localisation facade. Remote loading
 * runs as a chain of steps. The stream list picks a stream folder, the version list picks a
 * version folder and the segment list picks a player segment. Only then are the config and text
 * URLs built, because each URL embeds the ids chosen by earlier steps. A JobCounter waits for the
 * outstanding downloads, after which the config is checked against API and minimum app versions
 * before it is applied, and a failed check shows a force-update popup. Choices are kept in
 * PlayerPrefs, and a debug menu lets testers change them.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

using LitJson;

namespace PrinoLix.BaaS
{
    /// <summary>
    /// Singleton driven through InitialisationProxy.ITarget: OnStartInitialising starts Init, and
    /// OnUpdateInitialising reports _initState until Init's completion callback sets it to
    /// FINISHED.
    /// </summary>
    public class RemoteConfigFacade : MonoBehaviour, InitialisationProxy.ITarget
    {
		//
		// CONFIG
		//

		private const string LOG_TAG = "[RemoteConfigFacade] ";

		private const string DEFAULT_STREAM_DATA_FILENAME = "streams.json";

		/// <summary>
		/// Placeholder in _streamFilesSubDir that GetRemoteFileUrl replaces with the current stream
		/// id.
		/// </summary>
		private const string STREAM_ID_WILDCARD = "%STR%";
		private const string DEFAULT_STREAM_FILES_SUB_DIR = "streams/" + STREAM_ID_WILDCARD;
		/// <summary>
		/// Stream id reported when none is chosen; GetRemoteFileUrl adds no stream folder for it.
		/// </summary>
		private const string DEFAULT_STREAM_ID = "LIVE";

		private const string DEFAULT_VERSION_DATA_FILENAME = "versions.json";

		private const string VERSION_ID_WILDCARD = "%VER%";
		/// <summary>
		/// With the defaults, version 3 gives the folder "versions/v3".
		/// </summary>
		private const string DEFAULT_VERSION_FILES_SUB_DIR = "versions/v" + VERSION_ID_WILDCARD;
		/// <summary>
		/// Version id reported when none is chosen or matched; GetRemoteFileUrl adds no version
		/// folder for it.
		/// </summary>
		private const int DEFAULT_VERSION_ID = 0;

		private const string DEFAULT_VERSION_NAME = "Zero";
		private const string MISSING_VERSION_NAME = "<unnamed version>";

		private const string DEFAULT_SEGMENT_DATA_FILENAME = "segments.json";

        private const string SEGMENT_ID_WILDCARD = "%SEG%";
		private const string DEFAULT_SEGMENT_FILES_SUB_DIR = "segments/" + SEGMENT_ID_WILDCARD;
		/// <summary>
		/// Segment id reported when segmentation is off or no segment is chosen; it adds no segment
		/// folder to URLs.
		/// </summary>
		private const string DEFAULT_SEGMENT_ID = "DEFAULT";

		private const string DEFAULT_CONFIG_FILENAME = "balancing.json";

		private const string DEFAULT_TEXT_FILENAME = "localisation.txt";

		/// <summary>
		/// Compared case-insensitively with each segment's optional "Platform" value in
		/// ProcessSegmentData.
		/// </summary>
		private const string CURRENT_PLATFORM = "android";


		//
		// INSTANCE
		//

		public static RemoteConfigFacade _pInstance { get; private set; }

		/// <summary>
		/// Must equal the config's "APIVersion" (1 when that key is absent) or the config is not
		/// applied; see CheckApiVersion.
		/// </summary>
		[SerializeField] private int _clientApiVersion = 0;

		/// <summary>
		/// The static config is parsed first in Init; a later remote config download replaces
		/// _configData whenever it returns non-empty text.
		/// </summary>
		[SerializeField] private bool _useStaticConfig = false;
		[SerializeField] private TextAsset _staticConfigJson = null;

		[SerializeField] private string _streamDataFileName = DEFAULT_STREAM_DATA_FILENAME;
		[SerializeField] private string _streamFilesSubDir = DEFAULT_STREAM_FILES_SUB_DIR;

		[SerializeField] private string _versionDataFileName = DEFAULT_VERSION_DATA_FILENAME;
		[SerializeField] private string _versionFilesSubDir = DEFAULT_VERSION_FILES_SUB_DIR;

		[SerializeField] private string _segmentDataFileName = DEFAULT_SEGMENT_DATA_FILENAME;
		[SerializeField] private string _segmentFilesSubDir = DEFAULT_SEGMENT_FILES_SUB_DIR;

		[SerializeField] private string _remoteConfigFileName = DEFAULT_CONFIG_FILENAME;
		[SerializeField] private string _remoteTextFileName = DEFAULT_TEXT_FILENAME;
		/// <summary>
		/// Base of every remote URL; GetRemoteFileUrl appends stream, version and segment folders
		/// and then the file name.
		/// </summary>
		[SerializeField] private string _remoteFilesServerRoot = null;

		private string _currentStreamId = null;
		/// <summary>
		/// The serialized values of this and the two remote-file flags are only defaults:
		/// InitUseRemoteFiles replaces them from PlayerPrefs at each Init.
		/// </summary>
		[SerializeField] private bool _useSegmentation = false;
		private string _currentSegmentId = null;
		[SerializeField] private bool _useRemoteConfig = false;
		[SerializeField] private bool _useRemoteText = false;

		private List<StreamData> _streams = null;
		private Dictionary<string, StreamData> _streamsDict = null;

		private List<VersionData> _versions = null;
		private Dictionary<int, VersionData> _versionsDict = null;
		/// <summary>
		/// -1 means no override; a value of 0 or more, set from the debug menu or restored from
		/// PlayerPrefs, wins over _currentVersionId.
		/// </summary>
		private int _overrideVersionId = -1;
		/// <summary>
		/// -1 until DetemineVersionId has picked a version from the downloaded list.
		/// </summary>
		private int _currentVersionId = -1;

		private JsonData _configData = null;
		private JsonData _textData = null;
		/// <summary>
		/// The lookup dictionaries stay null from the Init* reset until the matching Process*
		/// method parses a valid array, so these flags tell whether that download succeeded.
		/// </summary>
		private bool _hasValidStreamData { get { return _streamsDict != null; } }
		private bool _hasValidVersionData { get { return _versionsDict != null; } }
		private List<SegmentData> _segments = null;
		private Dictionary<string, SegmentData> _segmentsDict = null;

		private bool _hasValidSegmentData { get { return _segmentsDict != null; } }
		private int _segmentCount { get { return _segmentsDict == null ? 0 : _segmentsDict.Count; } }
		public string _pCurrentStreamId { get { return string.IsNullOrEmpty(_currentStreamId) ? DEFAULT_STREAM_ID : _currentStreamId; } }
		/// <summary>
		/// Resolution order: a non-negative override wins, then a determined current id, else 0.
		/// Example: override -1 and current 3 give 3; override 1 gives 1 whatever the current id
		/// is.
		/// </summary>
		public int _pCurrentVersionId { get { return _overrideVersionId >= 0 ? _overrideVersionId : (_currentVersionId < 0 ? DEFAULT_VERSION_ID : _currentVersionId); } }
		
		/// <summary>
		/// With segmentation off this is always DEFAULT_SEGMENT_ID, even if a segment id is stored.
		/// </summary>
		public string _pCurrentSegmentId { get { return _useSegmentation ? (string.IsNullOrEmpty(_currentSegmentId) ? DEFAULT_SEGMENT_ID : _currentSegmentId) : DEFAULT_SEGMENT_ID; } }
		
		private string _configVersion = null;
		public string _pConfigVersion { get { return _configVersion; } }
		/// <summary>
		/// Set by DoForceUpdate; while true, Init's completion callback leaves _initState at
		/// INITIALISING.
		/// </summary>
		private bool isBlockInitQueue = false;
		
		private InitialisationState _initState;

		/// <summary>
		/// The three flags passed are segmentable, streamable and versionable. The stream list sits
		/// at the server root, the version list can vary per stream, the segment list per stream
		/// and version, and config and text per all three.
		/// </summary>
		private string _streamDataUrl { get { return GetRemoteFileUrl(_streamDataFileName, false, false, false); } }
		private string _versionDataUrl { get { return GetRemoteFileUrl(_versionDataFileName, false, true, false); } }
		private string _segmentDataUrl { get { return GetRemoteFileUrl(_segmentDataFileName, false, true, true); } }
		private string _remoteConfigUrl { get { return GetRemoteFileUrl(_remoteConfigFileName, true, true, true); } }
		private string _remoteTextUrl { get { return GetRemoteFileUrl(_remoteTextFileName, true, true, true); } }

		private class StreamData
		{
			public string _streamId;
		}

		private class VersionData
		{
			public int _versionId;
			public string _versionName;
			public int _appVersionMin;
		}

		private class SegmentData
		{
			public string _segmentId;
			public float _chance;
		}

		/// <summary>
		/// Set from outside before initialisation; ProcessConfigData only logs a warning if it is
		/// still null when the config arrives.
		/// </summary>
		public static IConfigurable _pRootConfigurable { private get; set; }
		/// <summary>
		/// Shown by DoForceUpdate; closing it quits the application.
		/// </summary>
		public static ScreenBase _pForceUpdatePopup {private get; set; }


		//
		// CONTROL METHODS
		//

		private void Awake()
		{
			// A second instance destroys its whole GameObject, so the first instance keeps
			// _pInstance.
			if(_pInstance != null)
			{
				Debug.LogError(LOG_TAG + "Singleton instance already exists");
				Destroy(gameObject);
				return;
			}

			_pInstance = this;

			// Builds the menu before any data exists; each Build*Dict call rebuilds it to add the
			// loaded entries.
			CreateDebugMenu();
		}

		private void OnDestroy()
		{
			if(_pInstance == this)
			{
				_pInstance = null;
			}
		}
		
		/// <summary>
		/// Runs the static load and the remote step chain, then processes config and text once the
		/// JobCounter completes, and finally calls onInitComplete. Text is processed even when
		/// ProcessConfigData returns early after a failed version check.
		/// </summary>
		private void Init(Action onInitComplete)
		{
			JobCounter initJobs = new JobCounter(delegate
			{
				ProcessConfigData();
				ProcessTextData();

				if(onInitComplete != null) { onInitComplete(); }
			});
			// Paired with the EndJob at the end of Init, so the jobs begun by the step chain are
			// counted before this job is released.
			initJobs.BeginJob();

			Debug.Log("PXWD RemoteConfigFacade _useStaticConfig:" + _useStaticConfig +" _staticConfigJson:" + _staticConfigJson + " _staticConfigJson.text:" + (_staticConfigJson != null ? _staticConfigJson.text : null));
			// STATIC config
			if( _useStaticConfig && _staticConfigJson !=null && !string.IsNullOrEmpty(_staticConfigJson.text))
			{
				Debug.Log("PXWD RemoteConfigFacade  LOAD STATIC" );
				
				// Only used when the flag is set and the asset has text; otherwise _configData
				// stays as it was.
				_configData = _staticConfigJson.text.LoadJson();
			}

			// REMOTE config
			InitUseRemoteFiles();
			// Stream, version and segment data are fetched only when config or text is actually
			// wanted, because they serve only to build those two URLs.
			if(_useRemoteConfig || _useRemoteText)
			{
				Debug.Log("PXWD RemoteConfigFacade  LOAD REMOTE" );

				InitStreamStep(initJobs);
			}

	        initJobs.EndJob();
		}

		private void InitStreamStep(JobCounter initJobs)
		{
			// Each step passes the next step as nextAction, so the order stream, version, segment,
			// files is fixed by these delegates and not by the order of the calls in Init.
			InitDataStep(initJobs, _streamDataUrl, InitStreams, DownloadStreamData, InitCurrentStream, delegate { InitVersionStep(initJobs); });
		}

		private void InitVersionStep(JobCounter initJobs)
		{
			InitDataStep(initJobs, _versionDataUrl, InitVersions, DownloadVersionData, InitCurrentVersion, delegate { InitSegmentStep(initJobs); });
		}

		private void InitSegmentStep(JobCounter initJobs)
		{
			InitDataStep(initJobs, _segmentDataUrl, InitSegmentation, DownloadSegmentData, InitCurrentSegment, delegate { InitRemoteFilesStep(initJobs); });
		}

		/// <summary>
		/// Each download holds its own job, so the JobCounter completion waits for both files; a
		/// file whose URL is empty (empty file name) is skipped.
		/// </summary>
		private void InitRemoteFilesStep(JobCounter initJobs)
		{
			if(_useRemoteConfig)
			{
				string remoteConfigUrl = _remoteConfigUrl;
				if(!string.IsNullOrEmpty(remoteConfigUrl))
				{
					initJobs.BeginJob();
					DownloadRemoteConfig(remoteConfigUrl, delegate { initJobs.EndJob(); });
				}
			}

			if(_useRemoteText)
			{
				string remoteTextUrl = _remoteTextUrl;
				if(!string.IsNullOrEmpty(remoteTextUrl))
				{
					initJobs.BeginJob();
					DownloadRemoteText(remoteTextUrl, delegate { initJobs.EndJob(); });
				}
			}
		}

		/// <summary>
		/// With an empty URL, preDownload, the download and postDownload are skipped and the chain
		/// moves straight to nextAction. Otherwise the list is reset, a job is held for the
		/// download, and its callback applies the result and starts the next step before releasing
		/// the job. The next step may therefore begin its own job before this one ends.
		/// </summary>
		private static void InitDataStep(JobCounter initJobs, string dataUrl, Action preDownload, Action<string, Action> download, Action postDownload, Action nextAction)
		{
			if(string.IsNullOrEmpty(dataUrl))
			{
				nextAction();
				return;
			}

			// Resetting before the download means a failed or unparsable download leaves the
			// dictionary null, so the matching InitCurrent* method returns early.
			preDownload();
			initJobs.BeginJob();
			download(dataUrl, delegate
			{
				postDownload();
				nextAction();
				initJobs.EndJob();
			});
		}

		private void InitUseRemoteFiles()
		{
			// PlayerPrefs values override the serialized flags; the current flag value is the
			// fallback when a key was never written.
			_useRemoteConfig = (PlayerPrefs.GetInt("RCM_URC", (_useRemoteConfig ? 1 : 0)) != 0);
			_useRemoteText = (PlayerPrefs.GetInt("RCM_URT", (_useRemoteText ? 1 : 0)) != 0);
			_useSegmentation = (PlayerPrefs.GetInt("RCM_USG", (_useSegmentation ? 1 : 0)) != 0);
		}

		/// <summary>
		/// These setters change the flag and persist it; downloads already done are not redone, and
		/// the new value is read again at the next Init.
		/// </summary>
		private void SetUseRemoteConfig(bool value)
		{
			_useRemoteConfig = value;
			PlayerPrefs.SetInt("RCM_URC", (_useRemoteConfig ? 1 : 0));
		}

		private void SetUseRemoteText(bool value)
		{
			_useRemoteText = value;
			PlayerPrefs.SetInt("RCM_URT", (_useRemoteText ? 1 : 0));
		}

		private void SetUseSegmentation(bool value)
		{
			_useSegmentation = value;
			PlayerPrefs.SetInt("RCM_USG", (_useSegmentation ? 1 : 0));
		}

		private void InitStreams()
		{
			_streams = new List<StreamData>();
			_streamsDict = null;
		}

		private void ProcessStreamData(JsonData streamData)
		{
			Debug.Log(LOG_TAG + "ProcessStreamData");

			if(streamData == null)
			{
				Debug.LogError(LOG_TAG + "ProcessStreamData: Missing stream data");
				return;
			}

			// The payload must be an object with a "Streams" array; otherwise the method returns
			// before BuildStreamsDict, so stream data stays invalid.
			streamData = streamData.TryGet("Streams", JsonType.Array);
			if(streamData == null)
			{
				Debug.LogError(LOG_TAG + "ProcessStreamData: Missing streams array");
				return;
			}

			int i, len = streamData.Count;
			JsonData streamJson;
			StreamData stream;
			for(i = 0; i < len; i++)
			{
				streamJson = streamData[i];
				if(streamJson.GetJsonType() != JsonType.Object)
				{
					Debug.LogError(LOG_TAG + "ProcessStreamData: Unexpected stream data type: " + streamJson.GetJsonType());
					continue;
				}

				stream = new StreamData();

				// Entries that are not objects or lack StreamID are skipped; the remaining entries
				// are still added.
				if(!streamJson.TryGetStringChildValue("StreamID", out stream._streamId, false))
				{
					Debug.LogError(LOG_TAG + "ProcessStreamData: Missing StreamID");
					continue;
				}

				Debug.Log(LOG_TAG + "Adding stream: " + stream._streamId);
				_streams.Add(stream);
			}

			BuildStreamsDict();
		}

		private void BuildStreamsDict()
		{
			int size = _streams.Count;
			_streamsDict = new Dictionary<string, StreamData>(size);
			for(int i = 0; i < size; i++)
			{
				// Dictionary.Add throws on a repeated key, so two entries with the same StreamID
				// stop the build partway.
				_streamsDict.Add(_streams[i]._streamId, _streams[i]);
			}

			CreateDebugMenu();
		}

		private void InitCurrentStream()
		{
			Debug.Log(LOG_TAG + "InitCurrentStream");

			if(!_hasValidStreamData) { return; }

			// The stored choice from an earlier session has priority; the in-memory id is the
			// fallback when no key is stored.
			string streamId = PlayerPrefs.GetString("RCM_STID", _currentStreamId);
			// A stored id missing from the new list is dropped, so the stream falls back to
			// DEFAULT_STREAM_ID for this session.
			if(!string.IsNullOrEmpty(streamId) && !IsValidStreamId(streamId))
			{
				Debug.Log(LOG_TAG + "InitCurrentStream: Forgetting invalid stream: " + streamId);
				streamId = null;
			}

			SetCurrentStreamId(streamId);
		}
		
		private void SetCurrentStreamId(string newStreamId)
		{
			Debug.Log(LOG_TAG + "SetCurrentStreamId: " + newStreamId);

			// Only a real change touches PlayerPrefs; a null or empty id deletes the key instead
			// of storing it.
			if(_currentStreamId != newStreamId)
			{
				_currentStreamId = newStreamId;

				if(string.IsNullOrEmpty(_currentStreamId))
				{
					PlayerPrefs.DeleteKey("RCM_STID");
				}
				else
				{
					PlayerPrefs.SetString("RCM_STID", _currentStreamId);
				}
			}
		}

		private bool IsValidStreamId(string streamId)
		{
			// Assumes the dictionary is built; InitCurrentStream checks _hasValidStreamData before
			// calling.
			return _streamsDict.ContainsKey(streamId);
		}

		private string[] GetStreamIds()
		{
			// Slot 0 holds DEFAULT_STREAM_ID and the dictionary keys fill the rest, so three
			// streams give an array of four.
			string[] vals = new string[_streamsDict.Keys.Count + 1];
			vals[0] = DEFAULT_STREAM_ID;
			_streamsDict.Keys.CopyTo(vals, 1);
			return vals;
		}

		private void InitVersions()
		{
			_versions = new List<VersionData>();
			_versionsDict = null;
		}

		private void ProcessVersionData(JsonData versionData)
		{
			Debug.Log(LOG_TAG + "ProcessVersionData");

			if(versionData == null)
			{
				Debug.LogError(LOG_TAG + "ProcessVersionData: Missing version data");
				return;
			}

			versionData = versionData.TryGet("Versions", JsonType.Array);
			if(versionData == null)
			{
				Debug.LogError(LOG_TAG + "ProcessVersionData: Missing versions array");
				return;
			}

			int i, len = versionData.Count;
			JsonData versionJson;
			VersionData version;
			for(i = 0; i < len; i++)
			{
				versionJson = versionData[i];
				if(versionJson.GetJsonType() != JsonType.Object)
				{
					Debug.LogError(LOG_TAG + "ProcessVersionData: Unexpected version data type: " + versionJson.GetJsonType());
					continue;
				}

				version = new VersionData();

				// Entries without a usable VersionID are skipped; a missing name or minimum app
				// version is replaced by a default and the entry is kept.
				if(!versionJson.TryGetIntChildValue("VersionID", out version._versionId, true, false, false))
				{
					Debug.LogError(LOG_TAG + "ProcessVersionData: Missing VersionID");
					continue;
				}

				if(!versionJson.TryGetStringChildValue("VersionName", out version._versionName, false))
				{
					Debug.LogWarning(LOG_TAG + "ProcessVersionData: Missing VersionName");
					version._versionName = MISSING_VERSION_NAME;
				}

				if(!versionJson.TryGetIntChildValue("AndroidMinVersion", out version._appVersionMin, true, false, false))
				{
					Debug.LogWarning(LOG_TAG + "ProcessVersionData: Missing AndroidMinVersion");
					// With 0 as the minimum, every parsed app version passes the check in
					// DetemineVersionId.
					version._appVersionMin = 0;
				}
				
				Debug.Log(LOG_TAG + "Adding version: " + version._versionId);
				_versions.Add(version);
			}

			// Sorting by ascending VersionID is what lets DetemineVersionId scan from the end to
			// find the highest qualifying version.
			_versions.Sort(delegate(VersionData a, VersionData b)
			{
				return a._versionId - b._versionId;
			});

			BuildVersionsDict();
		}
		private void BuildVersionsDict()
		{
			int size = _versions.Count;
			_versionsDict = new Dictionary<int, VersionData>(size);
			for(int i = 0; i < size; i++)
			{
				_versionsDict.Add(_versions[i]._versionId, _versions[i]);
			}

			CreateDebugMenu();
		}
		private void InitCurrentVersion()
		{
			Debug.Log(LOG_TAG + "InitCurrentVersion");

			if(!_hasValidVersionData) { return; }

			// The override is restored from PlayerPrefs first; an id not in the new list is
			// cleared to -1, which also deletes the stored key.
			int overrideId = PlayerPrefs.GetInt("RCM_VRID", _overrideVersionId);
			if(overrideId >= 0 && !IsValidVersionId(overrideId))
			{
				Debug.Log(LOG_TAG + "InitCurrentVersion: Forgetting invalid version: " + overrideId);
				overrideId = -1;
			}

			SetOverrideVersionId(overrideId);

			// The matched version is always computed, even when an override exists, because
			// _pCurrentVersionId chooses between them.
			int versionId = DetemineVersionId();
			SetCurrentVersionId(versionId);
		}

		private void SetCurrentVersionId(int newVersionId)
		{
			Debug.Log(LOG_TAG + "SetCurrentVersionId: " + newVersionId);

			if(_currentVersionId != newVersionId)
			{
				_currentVersionId = newVersionId;
			}
		}

		private void SetOverrideVersionId(int newVersionId)
		{
			Debug.Log(LOG_TAG + "SetOverrideVersionId: " + newVersionId);

			if(_overrideVersionId != newVersionId)
			{
				_overrideVersionId = newVersionId;

				if(_overrideVersionId < 0)
				{
					PlayerPrefs.DeleteKey("RCM_VRID");
				}
				else
				{
					PlayerPrefs.SetInt("RCM_VRID", _overrideVersionId);
				}
			}
		}

		private bool IsValidVersionId(int versionId)
		{
			// A negative id never counts as valid, so -1 always means no override.
			return versionId >= 0 && _versionsDict.ContainsKey(versionId);
		}

		/// <summary>
		/// Scans the versions from the highest id down and returns the first one whose minimum app
		/// version is negative or at most the local app version. Example: versions 1, 2 and 3 with
		/// minimums 10, 20 and 30 and app version 25: version 3 is skipped, version 2 matches and
		/// is returned. With app version 5 every entry is skipped and DEFAULT_VERSION_ID is
		/// returned.
		/// </summary>
		private int DetemineVersionId()
		{
			Debug.Log(LOG_TAG + "DetemineVersionId");

			// Android local version is a string
			int appVersion;
			if(!int.TryParse(AnvilBuildInfo._pVersion, out appVersion))
			{
				// An app version that does not parse counts as 0, so only versions with a minimum
				// of 0 or below can match.
				appVersion = 0;
			}

			Debug.Log(LOG_TAG + "DetemineVersionId: appVersion: " + appVersion);

			int i;
			for(i = _versions.Count - 1; i >= 0; i--)
			{
				if(_versions[i]._appVersionMin >= 0 && appVersion < _versions[i]._appVersionMin)
				{
					continue;
				}

				break;
			}

			// The loop leaves i at -1 only when no entry qualified.
			return (i >= 0 ? _versions[i]._versionId : DEFAULT_VERSION_ID);
		}

		private int[] GetVersionIds()
		{
			// Slot 0 is DEFAULT_VERSION_ID, matching slot 0 of GetVersionNames, so the debug menu
			// can pair ids and names by index.
			int[] vals = new int[_versionsDict.Keys.Count + 1];
			vals[0] = DEFAULT_VERSION_ID;
			_versionsDict.Keys.CopyTo(vals, 1);
			return vals;
		}

		private string[] GetVersionNames()
		{
			int size = _versions.Count;
			string[] vals = new string[size + 1];
			vals[0] = DEFAULT_VERSION_NAME;
			for(int i = 0; i < size; i++)
			{
				vals[i + 1] = _versions[i]._versionName;
			}
			return vals;
		}

		private void InitSegmentation()
		{
			_segments = new List<SegmentData>();
			_segmentsDict = null;
		}

		private void ProcessSegmentData(JsonData segmentData)
		{
			Debug.Log(LOG_TAG + "ProcessSegmentData");

			if(segmentData == null)
			{
				Debug.LogError(LOG_TAG + "ProcessSegmentData: Missing Segments data");
				return;
			}

			segmentData = segmentData.TryGet("Segments", JsonType.Array);
			if(segmentData == null)
			{
				Debug.LogError(LOG_TAG + "ProcessSegmentData: Missing Segments array");
				return;
			}

			int i, len = segmentData.Count;

			JsonData segmentJson;
			string segmentId;
			string platform;
			for(i = 0; i < len; i++)
			{
				segmentJson = segmentData[i];
				if(segmentJson.GetJsonType() != JsonType.Object)
				{
					Debug.LogError(LOG_TAG + "ProcessSegmentData: Unexpected segment data type: " + segmentJson.GetJsonType());
					continue;
				}

				if(!segmentJson.TryGetStringChildValue("SegmentID", out segmentId, false))
				{
					Debug.LogError(LOG_TAG + "ProcessSegmentData: Missing SegmentID");
					continue;
				}

				// If we're on a platform which supports platform-specific data, then skip segments that don't match
				if(!string.IsNullOrEmpty(CURRENT_PLATFORM))
				{
					// A segment without a "Platform" key is kept on every platform; the names are
					// compared in lower case, so "Android" matches.
					if(segmentJson.TryGetStringChildValue("Platform", out platform, false) && (platform.ToLower() != CURRENT_PLATFORM.ToLower()))
					{
						Debug.Log(LOG_TAG + "Ignoring segment for other platform: " + segmentId + " [" + platform + "]");
						continue;
					}
				}

				float chance;
				// A missing, zero or negative Chance drops the segment, so every stored segment
				// has a positive weight.
				if(!segmentJson.TryGetFloatChildValue("Chance", out chance, false) || chance <= 0f)
				{
					Debug.Log(LOG_TAG + "Ignoring segment with zero chance: " + segmentId);
					continue;
				}

				Debug.Log(LOG_TAG + "Adding segment: " + segmentId + ", chance: " + chance);

				_segments.Add(new SegmentData() { _segmentId = segmentId, _chance = chance });
			}

			BuildSegmentsDict();
		}

		private void BuildSegmentsDict()
		{
			int size = _segments.Count;
			_segmentsDict = new Dictionary<string, SegmentData>(size);
			for(int i = 0; i < size; i++)
			{
				_segmentsDict.Add(_segments[i]._segmentId, _segments[i]);
			}

			CreateDebugMenu();
		}

		private void InitCurrentSegment()
		{
			Debug.Log(LOG_TAG + "InitCurrentSegment");

			if(!_hasValidSegmentData) { return; }

			// The stored segment persists across sessions so a player stays in one segment; it is
			// kept only if it is still in the new list.
			string segmentId = PlayerPrefs.GetString("RCM_SID", _currentSegmentId);
			if(!string.IsNullOrEmpty(segmentId) && !IsValidSegmentId(segmentId))
			{
				Debug.Log(LOG_TAG + "InitCurrentSegment: Forgetting invalid segment: " + segmentId);
				segmentId = null;
			}

			// A new weighted random segment is drawn only when no valid stored one exists and at
			// least one segment was loaded.
			if(string.IsNullOrEmpty(segmentId) && _segmentCount > 0)
			{
				Debug.Log(LOG_TAG + "InitCurrentSegment: Assigning new segment");
				segmentId = AssignSegmentId();
			}

			SetCurrentSegmentId(segmentId);
		}
				
		private void SetCurrentSegmentId(string newSegmentId)
		{
			Debug.Log(LOG_TAG + "SetCurrentSegmentId: " + newSegmentId);

			if(_currentSegmentId != newSegmentId)
			{
				_currentSegmentId = newSegmentId;

				if(string.IsNullOrEmpty(_currentSegmentId))
				{
					PlayerPrefs.DeleteKey("RCM_SID");
				}
				else
				{
					PlayerPrefs.SetString("RCM_SID", _currentSegmentId);
				}
			}
		}

		private bool IsValidSegmentId(string segmentId)
		{
			return _segmentsDict.ContainsKey(segmentId);
		}

		/// <summary>
		/// Picks a segment with probability proportional to its Chance. Example: A with 1 and B
		/// with 3 give a total of 4; a draw of 2.5 leaves 1.5 after A and -1.5 after B, so B is
		/// chosen. Draws up to 1 choose A, which is one quarter of the range.
		/// </summary>
		private string AssignSegmentId()
		{
			if(_segments.Count <= 0)
			{
				Debug.LogError(LOG_TAG + "AssignSegmentId: No segments");
				return null;
			}

			float totalChance = 0f;

			int i;
			for(i = 0; i < _segments.Count; i++)
			{
				totalChance += _segments[i]._chance;
			}

			// If the weights sum to zero or less, each segment gets an equal chance instead.
			if(totalChance <= 0f)
			{
				int idx = UnityEngine.Random.Range(0, _segments.Count);
				Debug.Log(LOG_TAG + "AssignSegmentId: Random idx: " + idx + " / " + _segments.Count);
				return _segments[idx]._segmentId;
			}

			float randVal = UnityEngine.Random.Range(0f, totalChance);

			Debug.Log(LOG_TAG + "AssignSegmentId: Random val: " + randVal + " / " + totalChance);

			for(i = 0; i < _segments.Count; i++)
			{
				if(_segments[i]._chance == 0f) { continue; }

				randVal -= _segments[i]._chance;
				if(randVal <= 0f)
				{
					return _segments[i]._segmentId;
				}
			}

			// Falls back to the last segment if the subtraction never reaches zero.
			Debug.LogWarning(LOG_TAG + "AssignSegmentId: Prob shouldn't have got here; randVal: " + randVal.ToString("F6"));
			return _segments[_segments.Count - 1]._segmentId;
		}

		private string[] GetSegmentIds()
		{
			// Unlike the stream and version lists, no default entry is added.
			string[] vals = new string[_segmentsDict.Keys.Count];
			_segmentsDict.Keys.CopyTo(vals, 0);
			return vals;
		}

        /// <summary>
        /// The steps run in a fixed order: the config version is recorded first, so _pConfigVersion
        /// is available even when a later check rejects the data. Config that fails the API or
        /// minimum-version check is never passed to the root configurable.
        /// </summary>
        private void ProcessConfigData()
        {
	        Debug.Log(LOG_TAG + "ProcessConfigData");

	        if (_configData == null)
	        {
                // No config JSON to give
                return;
	        }

			#region Config version

			InitConfigVersion();
			Debug.Log(LOG_TAG + "_configVersion: " + _configVersion);

			#endregion

			#region API version

			if(CheckApiVersion() == false) { return; }

			#endregion

			#region Min client version

			if(CheckMinVersion() == false) { return; }

			#endregion

			#region Receive config

			if(_pRootConfigurable != null)
			{
				_pRootConfigurable.Configure(_configData);
			}
			else
			{
				Debug.LogWarning(LOG_TAG + "No root configurable to receive config data");
			}

			#endregion
        }

		private void InitConfigVersion()
		{
			int major;
			if(!_configData.TryGetIntChildValue("ConfigMajorVersion", out major, true, false, false)) { major = 0; }

			int minor;
			if(!_configData.TryGetIntChildValue("ConfigMinorVersion", out minor, true, false, false)) { minor = 0; }
			
			// Missing keys count as 0, so ConfigMajorVersion 2 with no minor key gives "2.5" only
			// when ConfigMinorVersion is 5, and "2.0" without it.
			_configVersion = major + "." + minor;
		}

		private bool CheckApiVersion()
		{
			int dataApiVersion;
			// The API versions must match exactly. A newer data version forces an update, while an
			// older one only makes the config be skipped.
			if(!_configData.TryGetIntChildValue("APIVersion", out dataApiVersion, true, false, false)) { dataApiVersion = 1; }

			if(_clientApiVersion != dataApiVersion)
			{
				OnApiVersionMismatch(_clientApiVersion, dataApiVersion);
				return false;
			}

			return true;
		}

		private void OnApiVersionMismatch(int clientVersion, int dataVersion)
		{
			Debug.LogWarning(LOG_TAG + "OnApiVersionMismatch: client=" + clientVersion + ", data=" + dataVersion);

			// If the data is a later API version than the client supports, then warn and prompt for a force update
			if(clientVersion < dataVersion)
			{
				DoForceUpdate("API version mismatch");
			}
			// Else assume that we can safely ignore the data because we know that we'll have released a patch for compatibility if required
		}

		private bool CheckMinVersion()
		{
			int androidVersion;
			// A missing key is stored as -1, which disables that half of the check.
			if(!_configData.TryGetIntChildValue("AndroidMinVersion", out androidVersion, true, false, false)) { androidVersion = -1; }

			int androidBuild;
			if(!_configData.TryGetIntChildValue("AndroidMinBuild", out androidBuild, true, false, false)) { androidBuild = -1; }

			int androidVersionReal;
			if(!int.TryParse(AnvilBuildInfo._pVersion, out androidVersionReal)) { androidVersionReal = 0; }

			int androidBuildReal;
			if(!int.TryParse(AnvilBuildInfo._pBambooVersion, out androidBuildReal)) { androidBuildReal = 0; }

			// Both present limits must be met. Example: AndroidMinVersion 120 with a local version
			// of 118 fails even if the build number passes. A local value that does not parse
			// counts as 0 and fails any positive limit.
			bool valid = 
				((androidVersion < 0) || (androidVersionReal >= androidVersion))
				&&
				((androidBuild < 0) || (androidBuildReal >= androidBuild));

			if(!valid)
			{
				OnMinVersionViolation(androidVersionReal, androidVersion, androidBuildReal, androidBuild);
			}

			return valid;
		}

		private void OnMinVersionViolation(int version, int minVersion, int build, int minBuild)
		{
			Debug.LogWarning(LOG_TAG + "OnMinVersionViolation: version=" + version + ", minVersion=" + minVersion + ", build=" + build + ", minBuild=" + minBuild);

			DoForceUpdate("Min version violation");
		}

		private void DoForceUpdate(string reason)
		{
			Debug.Log(LOG_TAG + "DoForceUpdate: " + reason);

			if(_pForceUpdatePopup != null)
			{
				// Application.Quit runs when the popup is closed; without a popup only a warning
				// is logged.
				Facades<ScreenFacade>.Instance.ShowPopupOverlay(_pForceUpdatePopup, null, delegate { Application.Quit(); });
			}
			else
			{
				Debug.LogWarning(LOG_TAG + "No force update popup set");
			}

			// Set whether or not a popup was shown, so initialisation never reports FINISHED after
			// a forced update.
			isBlockInitQueue = true;
		}

		private void ProcessTextData()
		{
			Debug.Log(LOG_TAG + "ProcessTextData");

			if(_textData == null)
			{
				// No text JSON to give
				return;
			}

			// The downloaded localisation JSON is applied as a patch to LocalisationFacade.
			LocalisationFacade.Instance.ApplyPatch(_textData);
		}

		/// <summary>
		/// Supplied by callers of SetEnumHelper to turn a config string into an enum value,
		/// returning false when it cannot.
		/// </summary>
		public delegate bool DGetEnumFromString<EnumType>(string valueStr, out EnumType value) where EnumType : System.Enum;
		/// <summary>
		/// Called by ProcessArrayHelper for each element; return true when the element changed
		/// something.
		/// </summary>
		public delegate bool DOnProcessArrayElement<ElementIdType>(ElementIdType elementId, JsonData elementData);

		/// <summary>
		/// With a key given, valueData must be an object and is replaced by its child under that
		/// key. With no key the value itself is used, and null is rejected in either case.
		/// </summary>
		private static bool SetHelper_ValidateValueData(string varId, ref JsonData valueData, string valueKey)
		{
			if(valueData == null) { return false; }

            if(!string.IsNullOrEmpty(valueKey))
            {
				if(!valueData.IsObject)
				{
					Debug.LogError("[RemoteConfigFacade] Expected JsonData type '" + JsonType.Object + "'; got '" + valueData.GetJsonType() + "'");
					return false;
				}

                valueData = valueData.TryGet(valueKey);
                if(valueData == null) { return false; }
            }

			return true;
		}

		/// <summary>
		/// Each Set*Helper returns true only when it actually changed var. It returns false for
		/// missing data, wrong type, out-of-range values or an unchanged value, and var is then
		/// left untouched.
		/// </summary>
		public static bool SetBoolHelper(string varId, ref bool var, JsonData valueData, string valueKey = null)
		{
			if(!SetHelper_ValidateValueData(varId, ref valueData, valueKey)) { return false; }

			bool newValue;
			if(!valueData.TryGetBoolValue(out newValue, false, false)) { return false; }

			return SetHelper_CheckSetValue<bool>(varId, ref var, newValue);
		}

		public static bool SetIntHelper(string varId, ref int var, JsonData valueData, string valueKey = null, int minValue = int.MinValue, int maxValue = int.MaxValue)
		{
			if(!SetHelper_ValidateValueData(varId, ref valueData, valueKey)) { return false; }

			int newValue;
			if(!valueData.TryGetIntValue(out newValue, true, false, false)) { return false; }

			return SetHelper_CheckSetValue<int>(varId, ref var, newValue, minValue, maxValue);
		}

		public static bool SetLongHelper(string varId, ref long var, JsonData valueData, string valueKey = null, long minValue = long.MinValue, long maxValue = long.MaxValue)
		{
			if(!SetHelper_ValidateValueData(varId, ref valueData, valueKey)) { return false; }

			long newValue;
			if(!valueData.TryGetLongValue(out newValue, true, false, false)) { return false; }

			return SetHelper_CheckSetValue<long>(varId, ref var, newValue, minValue, maxValue);
		}

		public static bool SetULongHelper(string varId, ref ulong var, JsonData valueData, string valueKey = null, ulong minValue = ulong.MinValue, ulong maxValue = ulong.MaxValue)
		{
			if(!SetHelper_ValidateValueData(varId, ref valueData, valueKey)) { return false; }

            long newValueSigned;
			if(!valueData.TryGetLongValue(out newValueSigned, true, false, false)) { return false; }
			ulong newValue = (ulong)newValueSigned;

			return SetHelper_CheckSetValue<ulong>(varId, ref var, newValue, minValue, maxValue);
		}

		public static bool SetFloatHelper(string varId, ref float var, JsonData valueData, string valueKey = null, float minValue = float.MinValue, float maxValue = float.MaxValue)
		{
			if(!SetHelper_ValidateValueData(varId, ref valueData, valueKey)) { return false; }

			float newValue;
			if(!valueData.TryGetFloatValue(out newValue, false)) { return false; }

			return SetHelper_CheckSetValue<float>(varId, ref var, newValue, minValue, maxValue);
		}

		public static bool SetDoubleHelper(string varId, ref double var, JsonData valueData, string valueKey = null, double minValue = double.MinValue, double maxValue = double.MaxValue)
		{
			if(!SetHelper_ValidateValueData(varId, ref valueData, valueKey)) { return false; }

			double newValue;
			if(!valueData.TryGetDoubleValue(out newValue, false)) { return false; }

			return SetHelper_CheckSetValue<double>(varId, ref var, newValue, minValue, maxValue);
		}

		/// <summary>
		/// The value must be a non-empty JSON string and a converter must be given, so an enum
		/// cannot be set from a number.
		/// </summary>
		public static bool SetEnumHelper<EnumType>(string varId, ref EnumType var, JsonData valueData, string valueKey, DGetEnumFromString<EnumType> getEnumFromString) where EnumType : System.Enum
		{
			if(!SetHelper_ValidateValueData(varId, ref valueData, valueKey)) { return false; }
			if(!valueData.IsString) { return false; }

            string valueStr = (string)valueData;
			if(string.IsNullOrEmpty(valueStr)) { return false; }

            if(getEnumFromString == null) { return false; }

			EnumType newValue;
			if(!getEnumFromString(valueStr, out newValue)) { return false; }

			return SetHelper_CheckSetEnumValue<EnumType>(varId, ref var, newValue);
		}

		public static bool SetStringHelper(string varId, ref string var, JsonData valueData, string valueKey = null, bool allowNonString = false)
		{
			if(!SetHelper_ValidateValueData(varId, ref valueData, valueKey)) { return false; }

			string newValue;
			if(!valueData.TryGetStringValue(out newValue, allowNonString)) { return false; }

			return SetHelper_CheckSetStringValue(varId, ref var, newValue);
		}

		private static bool SetHelper_CheckSetEnumValue<T>(string varId, ref T var, T newValue) where T : System.Enum
		{
			if(var.Equals(newValue)) { return false; }

			Debug.Log("[RemoteConfigFacade] Change '" + varId + "': " + var + " --> " + newValue);
			var = newValue;
			return true;
		}

		private static bool SetHelper_CheckSetStringValue(string varId, ref string var, string newValue)
		{
			// string.Compare treats two nulls as equal, so null to null is no change, while null
			// to "" counts as a change.
			if(string.Compare(var, newValue) == 0) { return false; }

			Debug.Log("[RemoteConfigFacade] Change '" + varId + "': " + var + " --> " + newValue);
			var = newValue;
			return true;
		}

		private static bool SetHelper_CheckSetValue<T>(string varId, ref T var, T newValue) where T : IEquatable<T>
		{
			if(var.Equals(newValue)) { return false; }

			Debug.Log("[RemoteConfigFacade] Change '" + varId + "': " + var + " --> " + newValue);
			var = newValue;
			return true;
		}

		/// <summary>
		/// Both bounds are inclusive: with min 0 and max 10, a value of 10 is accepted and 11 is
		/// logged and rejected. An out-of-range value never reaches var.
		/// </summary>
		private static bool SetHelper_CheckSetValue<T>(string varId, ref T var, T newValue, T minValue, T maxValue) where T : IEquatable<T>, IComparable<T>
		{
			if(newValue.CompareTo(minValue) < 0)
			{
				Debug.LogError("[RemoteConfigFacade] Invalid value: var='" + varId + "', min=" + minValue + ", new=" + newValue);
				return false;
			}

			if(newValue.CompareTo(maxValue) > 0)
			{
				Debug.LogError("[RemoteConfigFacade] Invalid value: var='" + varId + "', max=" + maxValue + ", new=" + newValue);
				return false;
			}

			if(var.Equals(newValue)) { return false; }

			Debug.Log("[RemoteConfigFacade] Change '" + varId + "': " + var + " --> " + newValue);
			var = newValue;
			return true;
		}

        /// <summary>
        /// Calls onProcessElement for each object element with a non-empty id at elementIdKey. It
        /// passes the child at elementDataKey when that key is given, or else the whole element. It
        /// returns true if any call reported a change, and false when the arguments are unusable.
        /// </summary>
        public static bool ProcessArrayHelper(JsonData arrayData, string elementIdKey, string elementDataKey, DOnProcessArrayElement<string> onProcessElement)
        {
			if(arrayData == null) { return false; }
			if(!arrayData.IsArray) { return false; }

			if(string.IsNullOrEmpty(elementIdKey)) { return false; }
			if(onProcessElement == null) { return false; }

			int i, len = arrayData.Count;

			JsonData element, elementData;
			string elementId;

			bool useElementData = !string.IsNullOrEmpty(elementDataKey);

			bool hasChanged = false;
			for(i = 0; i < len; i++)
			{
				element = arrayData[i];
				if(element == null || !element.IsObject) { continue; }

				elementId = element.TryGetString(elementIdKey);
				if(string.IsNullOrEmpty(elementId))
				{
					Debug.LogError("[RemoteConfigFacade] [IterateArrayHelper] Null or empty elementId");
					continue;
				}

				if(useElementData)
				{
					elementData = element.TryGet(elementDataKey);
					if(elementData == null)
					{
						Debug.LogError("[RemoteConfigFacade] [IterateArrayHelper] Failed to find elementDataKey: " + elementDataKey);
						continue;
					}
				}
				else
				{
					elementData = element;
				}

				// |= always evaluates the callback, so every element is processed even after an
				// earlier one reported a change.
				hasChanged |= onProcessElement(elementId, elementData);
			}

			return hasChanged;
        }

        /// <summary>
        /// Each Download* wrapper parses non-empty text and then always calls onComplete, so a
        /// failed download still lets the step chain and the job count move on.
        /// </summary>
        private void DownloadStreamData(string streamDataUrl, Action onComplete)
		{
			Debug.Log(LOG_TAG + "DownloadStreamData '" + streamDataUrl + "'");

			DownloadTextFile(streamDataUrl, delegate(string text)
			{
				if(!string.IsNullOrEmpty(text))
				{
					JsonData streamData = text.LoadJson();
					ProcessStreamData(streamData);
				}
				
				if(onComplete != null) { onComplete(); }
			});
		}

		private void DownloadVersionData(string versionDataUrl, Action onComplete)
		{
			Debug.Log(LOG_TAG + "DownloadVersionData '" + versionDataUrl + "'");

			DownloadTextFile(versionDataUrl, delegate(string text)
			{
				if(!string.IsNullOrEmpty(text))
				{
					JsonData versionData = text.LoadJson();
					ProcessVersionData(versionData);
				}
				
				if(onComplete != null) { onComplete(); }
			});
		}

		private void DownloadSegmentData(string segmentDataUrl, Action onComplete)
		{
			Debug.Log(LOG_TAG + "DownloadSegmentData '" + segmentDataUrl + "'");
			DownloadTextFile(segmentDataUrl, delegate(string text)
			{
				if(!string.IsNullOrEmpty(text))
				{
					JsonData segmentationData = text.LoadJson();
					ProcessSegmentData(segmentationData);
				}
				
				if(onComplete != null) { onComplete(); }
			});
		}

		private void DownloadRemoteConfig(string configUrl, Action onComplete)
		{
			Debug.Log(LOG_TAG + "DownloadRemoteConfig '" + configUrl + "'");
			DownloadTextFile(configUrl, delegate(string text)
			{
				if(!string.IsNullOrEmpty(text))
				{
					// Empty or failed downloads leave _configData unchanged, so a previously
					// loaded static config is still applied.
					_configData = text.LoadJson();
				}
				
				if(onComplete != null) { onComplete(); }
			});
		}

		private void DownloadRemoteText(string localisationUrl, Action onComplete)
		{
			DownloadTextFile(localisationUrl, delegate(string text)
			{
				if(!string.IsNullOrEmpty(text))
				{
					_textData = text.LoadJson();
				}
				
				if(onComplete != null) { onComplete(); }
			});
		}

		/// <summary>
		/// Every download starts with a remote fetch; the cached copy is only tried through the
		/// fail callback.
		/// </summary>
		private void DownloadTextFile(string fileUrl, Action<string> onComplete)
		{
			Debug.Log(LOG_TAG + "DownloadTextFile: " + fileUrl);

			bool useCachedFile = false;

			DownloadTextFile(fileUrl, useCachedFile, onComplete);
		}

		/// <summary>
		/// The first attempt fetches remotely and caches the result; on failure it calls itself
		/// once with useCachedFile set to true. A second failure reports null, so at most two
		/// requests are made per file.
		/// </summary>
		private void DownloadTextFile(string fileUrl, bool useCachedFile, Action<string> onComplete)
		{
			DownloadRequest dlr = new DownloadRequest();
			SetUseCachedFile(dlr, useCachedFile);

			dlr.requestUrl = fileUrl;
			dlr.SetAssetType(EDownloadAssetType.TEXT);

			dlr.onFailCallback += delegate(DownloadRequest r)
			{
				Debug.LogWarning(LOG_TAG + "Failed to download file: " + fileUrl);
				if(useCachedFile)
				{
					Debug.LogWarning(LOG_TAG + "...And failed to load cached file");
					if(onComplete != null) { onComplete(null); }
					return;
				}

				Debug.LogWarning(LOG_TAG + "...Trying cached file");
				DownloadTextFile(fileUrl, true, onComplete);
			};

			dlr.onSuccessCallBack += delegate(DownloadRequest r)
			{
				if(useCachedFile)
				{
					Debug.Log(LOG_TAG + "Cached file loaded:\n" + r._pResponseString);
				}
				else
				{
					Debug.Log(LOG_TAG + "File downloaded:\n" + r._pResponseString);
				}

				if(onComplete != null) { onComplete(r._pResponseString); }
			};

			GlobalDownloadQueue._pInstance.Download(dlr);
        }

        /// <summary>
        /// Builds the URL by appending folders only for non-default ids. Example: root R, stream
        /// "QA", version 3 and segment "B" give
        /// "R/streams/QA/versions/v3/segments/B/balancing.json", and all-default ids give
        /// "R/balancing.json". Backslashes from Path.Combine are turned into forward slashes so the
        /// result stays a URL.
        /// </summary>
        private string GetRemoteFileUrl(string fileName, bool isSegmentable, bool isStreamable, bool isVersionable)
        {
            // An empty file name yields null, which InitDataStep and InitRemoteFilesStep treat as
            // "skip this file".
            if(string.IsNullOrEmpty(fileName)) { return null; }

            string url = _remoteFilesServerRoot;

            if(isStreamable && (_pCurrentStreamId != DEFAULT_STREAM_ID))
            {
                url = Path.Combine(url, _streamFilesSubDir.Replace(STREAM_ID_WILDCARD, _pCurrentStreamId)).Replace('\\', '/');
            }

            if(isVersionable && (_pCurrentVersionId != DEFAULT_VERSION_ID))
            {
                url = Path.Combine(url, _versionFilesSubDir.Replace(VERSION_ID_WILDCARD, _pCurrentVersionId.ToString())).Replace('\\', '/');
            }

			// The segment folder is checked against _useSegmentation here as well as inside
			// _pCurrentSegmentId.
			if(_useSegmentation && isSegmentable && (_pCurrentSegmentId != DEFAULT_SEGMENT_ID))
			{
				return Path.Combine(url, _segmentFilesSubDir.Replace(SEGMENT_ID_WILDCARD, _pCurrentSegmentId), fileName).Replace('\\', '/');
			}

			return Path.Combine(url, fileName).Replace('\\', '/');
		}

		/// <summary>
		/// The remote and local flags are always opposite: a normal request downloads and caches,
		/// while a cached request reads only the local copy.
		/// </summary>
		private static void SetUseCachedFile(DownloadRequest request, bool useCachedConfig)
		{
			request.doRemoteDownload = !useCachedConfig;
			request.doCacheDownload = !useCachedConfig;
			request.doCacheHeaderInfo = !useCachedConfig;

			request.doLocalDownload = useCachedConfig;
			request.doLocalHeaderInfo = useCachedConfig;
		}

		/// <summary>
		/// Re-registering under the same name replaces the earlier menu. This lets each Build*Dict
		/// call rebuild it with buttons for the newly loaded streams, versions and segments.
		/// </summary>
		private void CreateDebugMenu()
		{
			MirevexDebugMenuManager.UnregisterRootDebugMenu("REMOTE CONFIG");

			MirevexDebugMenu debugMenu = new MirevexDebugMenu("REMOTE CONFIG");
			debugMenu._pIsSingleColumn = true;

			// Shows both the raw and the resolved ids, such as version -1 (0) before any version
			// data loads, or -1 (2) while an override of 2 is active.
			debugMenu.AddInfoTextFunction(delegate { return string.Format(
				"Current stream ID: '{0}'\n" +
				"Current version ID: {1} ({2})\n" +
				"Current segment ID: '{3}' ('{4}')",
				_pCurrentStreamId,
				_currentVersionId, _pCurrentVersionId,
				_currentSegmentId, _pCurrentSegmentId);
			}, true);

			debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "ForceUpdate", delegate { DoForceUpdate("Debug"); }));

			debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, delegate { return _useRemoteConfig ? "Disable config download" : "Enable config download"; }, delegate
			{
				SetUseRemoteConfig(!_useRemoteConfig);
			}));

			debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, delegate { return _useRemoteText ? "Disable text download" : "Enable text download"; }, delegate
			{
				SetUseRemoteText(!_useRemoteText);
			}));

			debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, delegate { return _useSegmentation ? "Disable segmentation" : "Enable segmentation"; }, delegate
			{
				SetUseSegmentation(!_useSegmentation);
			}));

			debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "Forget segment", delegate
			{
				SetCurrentSegmentId(null);
			}));

			if(_hasValidSegmentData)
			{
				string[] segmentIds = GetSegmentIds();
				for(int i = 0; i < segmentIds.Length; i++)
				{
					// Each button captures its own copy of the index; capturing the loop variable
					// directly would leave every button with the final value.
					int iCap = i;
					debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "Set segment: " + segmentIds[i], delegate
					{
						SetCurrentSegmentId(segmentIds[iCap]);
					}));
				}
			}

			debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "Reset version", delegate
			{
				// The override changes _pCurrentVersionId at once, but already downloaded files
				// are not fetched again.
				SetOverrideVersionId(-1);
			}));

			if(_hasValidVersionData)
			{
				int[] versionIds = GetVersionIds();
				string[] versionNames = GetVersionNames();
				for(int i = 0; i < versionIds.Length; i++)
				{
					int iCap = i;
					debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "Set version: " + versionNames[i], delegate
					{
						SetOverrideVersionId(versionIds[iCap]);
					}));
				}
			}

			if(_hasValidStreamData)
			{
				string[] streamIds = GetStreamIds();
				for(int i = 0; i < streamIds.Length; i++)
				{
					int iCap = i;
					debugMenu.AddButton(new MirevexDebugMenuButton(debugMenu, "Set stream: " + streamIds[i], delegate
					{
						SetCurrentStreamId(streamIds[iCap]);
					}));
				}
			}

			MirevexDebugMenuManager.RegisterRootDebugMenu(debugMenu);
		}

		InitialisationState InitialisationProxy.ITarget._pInitialisationState
		{
			get { return _initState; }
			set { _initState = value; }
		}

		void InitialisationProxy.ITarget.OnStartInitialising()
		{
			_initState = InitialisationState.INITIALISING;

			Init(delegate
			{
				// After a forced update the state stays INITIALISING, so the proxy never moves
				// past this target.
				if(!isBlockInitQueue){
					_initState = InitialisationState.FINISHED;
				}
			});
		}

		InitialisationState InitialisationProxy.ITarget.OnUpdateInitialising()
		{
			return _initState;
		}

		/// <summary>
		/// Implemented by whatever is assigned to _pRootConfigurable; it receives the whole config
		/// object only after the API and minimum-version checks pass.
		/// </summary>
		public interface IConfigurable
		{
			void Configure(JsonData configData);
		}
	}
}
