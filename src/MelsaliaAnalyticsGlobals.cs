using UnityEngine;
using PrinoLix;
using PrinoLix.Analytics;
using PrinoLix.Ads;
using PrinoLix.BaaS;
using System.Collections.Generic;

#if UNITY_IOS || UNITY_TVOS
using UnityEngine.iOS;
#endif

public class MelsaliaAnalyticsGlobals : InitialisationObject
{
    /********************************************************************************
        Members
    ********************************************************************************/

    private const string LOG_TAG = "[MelsaliaAnalyticsGlobals] ";

    private const string SAVE_KEY_FIRST_LAUNCH = "ZAG_FRST";
    private const string SAVE_KEY_USER_UNIQUE_ID = "ZAG_UUID";
    private const string SAVE_KEY_FIRST_LAUNCH_APP_VERSION = "ZAG_FLVR";
    private const string SAVE_KEY_FIRST_LAUNCH_DATE = "ZAG_FLDT";
    private const string SAVE_KEY_FIRST_LAUNCH_DAY_OF_YEAR = "ZAG_FLDY";
    private const string SAVE_KEY_FIRST_LAUNCH_YEAR = "ZAG_FLYR";
    private const string SAVE_KEY_APPS_FLYER_CONVERSION_DATA = "ZAG_AFCD";
    private const string SAVE_KEY_SESSION_COUNT = "ZAG_SESS";
    private const string SAVE_KEY_DAY_COUNT = "ZAG_DAYS";
    private const string SAVE_KEY_LAST_LAUNCH_TIME_STAMP = "ZAG_LLTM";
    private const string SAVE_KEY_DEVICE_TYPE = "ZAG_DEVC";
    private const string SAVE_KEY_TOTAL_GAME_TIME = "ZAG_GMTM";
    private const string SAVE_KEY_TOTAL_GAMEPLAY_TIME = "ZAG_GPTM";
    private const string SAVE_KEY_USER_AGE = "ZAG_UA";
    private const string SAVE_KEY_ALLOW_DATA = "ZAG_AD";

    private const string DATE_FORMAT = "dd/MM/yyyy";

    private const string CONFIG_NUMBER_DEFAULT = "null";

    private static MelsaliaAnalyticsGlobals _instance;

    // in-memory
    private bool _isFirstLaunch;
    private string _userUniqueId;
    [SerializeField]
    private string _appName;
    private string _currAppVersion;
    private string _firstLaunchDate;
    private int _firstLaunchDayOfTheYear;
    private int _firstLaunchYear;
    private static int _playerAge;
    private static int _allowsData;

    // persistent
    private string _firstLaunchAppVersion;
    private string _appsFlyerConversionData;
    private Dictionary<string, object> _appsFlyerConversionDataDict;
    private string _configNumber;
    private int _sessionCount;
    private float _currentSessionTime;
    private int _dayCount;
    private string _deviceType;
    private string _lastLaunchTimeStamp;
    private float _totalGameTime;
    private float _totalGameplayTime;
    private bool _notificationsEnabled;

    private bool _isInitialised;
    private bool _isPausedForAd;
    private static bool _sIsInGameplay;

    /********************************************************************************
        Properties
    ********************************************************************************/

    public static bool _pIsFirstLaunch
    {
        get
        {
            if (_instance == null)
            {
                throw new System.Exception(LOG_TAG + "Can't check IsFirstLaunch before system initialised");
            }
            return _instance._isFirstLaunch;
        }
    }

    /********************************************************************************
        Init
    ********************************************************************************/

    protected override void Awake()
    {
        if (_instance != null)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;

        base.Awake();
    }

    /********************************************************************************
        MonoBehaviour Callbacks
    ********************************************************************************/

    void LateUpdate()
    {
        if (!_isInitialised)
        {
            return;
        }

        UpdateTimers(Time.deltaTime);
        UpdateAnalyticsFacade();
    }

    protected override void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }

        if (_isInitialised)
        {
            SaveTimers();
        }

        base.OnDestroy();
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            _isPausedForAd = AdFacade._pInstance != null && AdFacade._pInstance._pIsShowingFullScreenAd;
            if (!_isPausedForAd)
            {
                _isFirstLaunch = false;
            }
            SaveTimers();
            PlayerPrefsFacade._pInstance.Save();
        }
        else
        {
            if (!_isPausedForAd)
            {
                OnSessionStart();
                if (_isInitialised && !_isFirstLaunch)
                {
                    IncrementSessionCount();
                }
            }
        }
    }

    public override void startInitialising()
    {
        _currentState = InitialisationState.INITIALISING;

        Init();

        _currentState = InitialisationState.FINISHED;
    }

    public static void OnBeginGameplay()
    {
        _sIsInGameplay = true;
    }

    public static void OnEndGameplay()
    {
        _sIsInGameplay = false;
    }

    public static void OnUserAgeSet(int age)
    {
        _playerAge = age;
        PlayerPrefs.SetInt(SAVE_KEY_USER_AGE, age);
    }

    public static void OnUserChoseDataUsage(bool allowData)
    {
        _allowsData = allowData ? 1 : 0;
        PlayerPrefs.SetInt(SAVE_KEY_ALLOW_DATA, (allowData ? 1 : 0));
    }

    /********************************************************************************
        Private Functions
    ********************************************************************************/

    private void Init()
    {
        CheckFirstLaunch();
        InitUserUniqueId();
        InitAppVersion();
        InitDateTime();
        InitAppsFlyerConversionData();
        InitConfigNumber();
        InitSessionCount();
        InitDeviceType();
        InitTimers();
        InitAgeAndDataUsage();

        _isInitialised = true;
    }

    private void CheckFirstLaunch()
    {
        _isFirstLaunch = PlayerPrefsFacade._pInstance.GetInt(SAVE_KEY_FIRST_LAUNCH, 1) == 1;

        PlayerPrefsFacade._pInstance.SetInt(SAVE_KEY_FIRST_LAUNCH, 0);
    }

    private void InitUserUniqueId()
    {
        _userUniqueId = PlayerPrefsFacade._pInstance.GetString(SAVE_KEY_USER_UNIQUE_ID);
        if (string.IsNullOrEmpty(_userUniqueId))
        {
            _userUniqueId = SystemInfo.deviceUniqueIdentifier;
            // don't overwrite with invalid id
            if (!string.IsNullOrEmpty(_userUniqueId) && _userUniqueId != "n/a")
            {
                PlayerPrefsFacade._pInstance.SetString(SAVE_KEY_USER_UNIQUE_ID, _userUniqueId);
            }
        }
    }

    private void InitAppVersion()
    {
        _currAppVersion = AnvilBuildInfo._pBundleVersion;

        if (_isFirstLaunch)
        {
            _firstLaunchAppVersion = _currAppVersion;
            PlayerPrefsFacade._pInstance.SetString(SAVE_KEY_FIRST_LAUNCH_APP_VERSION, _firstLaunchAppVersion);
        }
        else
        {
            _firstLaunchAppVersion = PlayerPrefsFacade._pInstance.GetString(SAVE_KEY_FIRST_LAUNCH_APP_VERSION);

            if (string.IsNullOrEmpty(_firstLaunchAppVersion))
            {
                Debug.LogError(LOG_TAG + "No firstLaunchAppVersion data in player prefs");
            }
        }
    }

    private void InitDateTime()
    {
        System.DateTime currDateTime = InternetTime._pFallbackNow;

        if (_isFirstLaunch)
        {
            _firstLaunchDate = currDateTime.ToString(DATE_FORMAT);
            PlayerPrefsFacade._pInstance.SetString(SAVE_KEY_FIRST_LAUNCH_DATE, _firstLaunchDate);

            _firstLaunchDayOfTheYear = currDateTime.DayOfYear;
            PlayerPrefsFacade._pInstance.SetInt(SAVE_KEY_FIRST_LAUNCH_DAY_OF_YEAR, _firstLaunchDayOfTheYear);

            _firstLaunchYear = currDateTime.Year;
            PlayerPrefsFacade._pInstance.SetInt(SAVE_KEY_FIRST_LAUNCH_YEAR, _firstLaunchYear);

            _dayCount = 0;
            PlayerPrefsFacade._pInstance.SetInt(SAVE_KEY_DAY_COUNT, _dayCount);
        }
        else
        {
            _firstLaunchDate = PlayerPrefsFacade._pInstance.GetString(SAVE_KEY_FIRST_LAUNCH_DATE);
            if (string.IsNullOrEmpty(_firstLaunchDate))
            {
                Debug.LogError(LOG_TAG + "No firstLaunchDate data in player prefs");
            }

            _firstLaunchDayOfTheYear = PlayerPrefsFacade._pInstance.GetInt(SAVE_KEY_FIRST_LAUNCH_DAY_OF_YEAR, 0);
            if (_firstLaunchDayOfTheYear <= 0)
            {
                Debug.LogError(LOG_TAG + "No firstLaunchDayOfTheYear data in player prefs");
            }

            _firstLaunchYear = PlayerPrefsFacade._pInstance.GetInt(SAVE_KEY_FIRST_LAUNCH_YEAR, 0);
            if (_firstLaunchYear <= 0)
            {
                Debug.LogError(LOG_TAG + "No firstLaunchYear data in player prefs");
            }

            _dayCount = PlayerPrefsFacade._pInstance.GetInt(SAVE_KEY_DAY_COUNT, -1);
            if (_dayCount < 0)
            {
                Debug.LogError(LOG_TAG + "No dayCount data in player prefs");
                _dayCount = 0;
            }

            _lastLaunchTimeStamp = PlayerPrefsFacade._pInstance.GetString(SAVE_KEY_LAST_LAUNCH_TIME_STAMP);
            if (string.IsNullOrEmpty(_lastLaunchTimeStamp))
            {
                Debug.LogError(LOG_TAG + "No lastLaunchTimeStamp data in player prefs");
            }
            else
            {
                // parse lastLaunchTimeStamp
                System.DateTime lastLaunchDateTime;
                if (System.DateTime.TryParseExact(_lastLaunchTimeStamp, DATE_FORMAT, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out lastLaunchDateTime))
                {
                    System.DateTime currDate = new System.DateTime(currDateTime.Year, currDateTime.Month, currDateTime.Day);
                    System.DateTime lastLaunchDate = new System.DateTime(lastLaunchDateTime.Year, lastLaunchDateTime.Month, lastLaunchDateTime.Day);
                    if (currDate > lastLaunchDate)
                    {
                        _dayCount++;
                        PlayerPrefsFacade._pInstance.SetInt(SAVE_KEY_DAY_COUNT, _dayCount);
                    }
                }
                else
                {
                    Debug.LogError(LOG_TAG + "Failed to parse lastLaunchTimeStamp data: " + _lastLaunchTimeStamp);
                }
            }
        }

        _lastLaunchTimeStamp = currDateTime.ToString(DATE_FORMAT);
        PlayerPrefsFacade._pInstance.SetString(SAVE_KEY_LAST_LAUNCH_TIME_STAMP, _lastLaunchTimeStamp);
    }

    private void InitConfigNumber()
    {
        _configNumber = CONFIG_NUMBER_DEFAULT;

        if (RemoteConfigFacade._pInstance != null)
        {
            string[] numberComponents = new string[4];
            int numberComponentCount = 0;

            string streamId = RemoteConfigFacade._pInstance._pCurrentStreamId;
            if (!string.IsNullOrEmpty(streamId))
            {
                numberComponents[numberComponentCount++] = streamId;
            }

            int versionId = RemoteConfigFacade._pInstance._pCurrentVersionId;
            numberComponents[numberComponentCount++] = versionId.ToString();

            string segmentId = RemoteConfigFacade._pInstance._pCurrentSegmentId;
            if (!string.IsNullOrEmpty(segmentId))
            {
                numberComponents[numberComponentCount++] = segmentId;
            }

            string configVersion = RemoteConfigFacade._pInstance._pConfigVersion;
            if (!string.IsNullOrEmpty(configVersion))
            {
                numberComponents[numberComponentCount++] = configVersion;
            }

            if (numberComponentCount > 0)
            {
                _configNumber = string.Join("-", numberComponents, 0, numberComponentCount);
            }
        }

        Debug.Log(LOG_TAG + "_configNumber: " + _configNumber);
    }

    private void InitAppsFlyerConversionData()
    {
        _appsFlyerConversionData = PlayerPrefsFacade._pInstance.GetString(SAVE_KEY_APPS_FLYER_CONVERSION_DATA);

        if (string.IsNullOrEmpty(_appsFlyerConversionData))
        {
            Debug.Log(LOG_TAG + "Listen for receipt of AppsFlyer ConversionData");
            MirevexAppsFlyerTrackerCallbacks._pOnReceiveConversionData += (data) =>
            {
                Debug.Log(LOG_TAG + "AppsFlyer ConversionData received: " + data);
                _appsFlyerConversionData = data;
                _appsFlyerConversionDataDict = JsonDataToDict(data.LoadJson(), data);
                PlayerPrefsFacade._pInstance.SetString(SAVE_KEY_APPS_FLYER_CONVERSION_DATA, _appsFlyerConversionData);
            };
        }
        else
        {
            _appsFlyerConversionDataDict = JsonDataToDict(_appsFlyerConversionData.LoadJson(), _appsFlyerConversionData);
        }
    }

    private void InitSessionCount()
    {
        if (_isFirstLaunch)
        {
            _sessionCount = 1;
            PlayerPrefsFacade._pInstance.SetInt(SAVE_KEY_SESSION_COUNT, _sessionCount);
        }
        else
        {
            _sessionCount = PlayerPrefsFacade._pInstance.GetInt(SAVE_KEY_SESSION_COUNT, 0);
            if (_sessionCount <= 0)
            {
                Debug.LogError(LOG_TAG + "No sessionCount data in player prefs");
                _sessionCount = 0;
            }

            IncrementSessionCount();
        }
    }

    private void IncrementSessionCount()
    {
        Debug.Log(LOG_TAG + "IncrementSessionCount: " + _sessionCount + " --> " + (_sessionCount + 1));
        _sessionCount++;
        PlayerPrefsFacade._pInstance.SetInt(SAVE_KEY_SESSION_COUNT, _sessionCount);
    }

    private void InitDeviceType()
    {
        _deviceType = PlayerPrefsFacade._pInstance.GetString(SAVE_KEY_DEVICE_TYPE);

        if (string.IsNullOrEmpty(_deviceType))
        {
            if (DeviceInfoFacade._pIsTablet)
            {
                _deviceType = "tab";
            }
            else if (DeviceInfoFacade._pIsMobile)
            {
                _deviceType = "phone";
            }
            else
            {
                _deviceType = "unknown";
            }

            PlayerPrefsFacade._pInstance.SetString(SAVE_KEY_DEVICE_TYPE, _deviceType);
        }
    }

    private void InitTimers()
    {
        _totalGameTime = PlayerPrefsFacade._pInstance.GetFloat(SAVE_KEY_TOTAL_GAME_TIME, 0.0f);
        _totalGameplayTime = PlayerPrefsFacade._pInstance.GetFloat(SAVE_KEY_TOTAL_GAMEPLAY_TIME, 0.0f);

        Debug.Log(LOG_TAG + "InitTimers: " + _totalGameTime);
    }

    private void InitAgeAndDataUsage()
    {
        if (PlayerPrefs.HasKey(SAVE_KEY_USER_AGE))
        {
            _playerAge = PlayerPrefs.GetInt(SAVE_KEY_USER_AGE);
        }
        if (PlayerPrefs.HasKey(SAVE_KEY_ALLOW_DATA))
        {
            _allowsData = PlayerPrefs.GetInt(SAVE_KEY_ALLOW_DATA);
        }
    }

    private void UpdateTimers(float dt)
    {
        _totalGameTime += dt;
        if (_sIsInGameplay)
        {
            _totalGameplayTime += dt;
        }

        _currentSessionTime += dt;
    }

    private void SaveTimers()
    {
        Debug.Log(LOG_TAG + "SaveTimers: " + _totalGameTime);

        PlayerPrefsFacade._pInstance.SetFloat(SAVE_KEY_TOTAL_GAME_TIME, _totalGameTime);
        PlayerPrefsFacade._pInstance.SetFloat(SAVE_KEY_TOTAL_GAMEPLAY_TIME, _totalGameplayTime);
    }

    private void OnSessionStart()
    {
        Debug.Log(LOG_TAG + "OnSessionStart");
        _currentSessionTime = 0.0f;
    }

    private void UpdateAnalyticsFacade()
    {
        if (AnalyticsFacade._pInstance == null)
        {
            return;
        }

        AnalyticsFacade._pInstance.SetGlobalData("uuid", _userUniqueId);
        AnalyticsFacade._pInstance.SetGlobalData("app", _appName);
        AnalyticsFacade._pInstance.SetGlobalData("app_version", _currAppVersion);
        AnalyticsFacade._pInstance.SetGlobalData("dev_build", 1);
        AnalyticsFacade._pInstance.SetGlobalData("cohort_day", _firstLaunchDate);
        AnalyticsFacade._pInstance.SetGlobalData("cohort_day_number", _firstLaunchDayOfTheYear);
        AnalyticsFacade._pInstance.SetGlobalData("cohort_year_number", _firstLaunchYear);
        AnalyticsFacade._pInstance.SetGlobalData("start_version", _firstLaunchAppVersion);
        if (_appsFlyerConversionDataDict != null)
        {
            foreach (var item in _appsFlyerConversionDataDict)
            {
                AnalyticsFacade._pInstance.SetGlobalData(item.Key, item.Value);
            }
        }
        AnalyticsFacade._pInstance.SetGlobalData("config_number", _configNumber);
        AnalyticsFacade._pInstance.SetGlobalData("session", _sessionCount);
        AnalyticsFacade._pInstance.SetGlobalData("days_after_install", _dayCount);
        AnalyticsFacade._pInstance.SetGlobalData("device_type", _deviceType);
        AnalyticsFacade._pInstance.SetGlobalData("last_time_login", _lastLaunchTimeStamp);
        AnalyticsFacade._pInstance.SetGlobalData("time_spent_in_game", _totalGameTime);
        AnalyticsFacade._pInstance.SetGlobalData("current_session_time", _currentSessionTime);
        // limit ad tracking
        AnalyticsFacade._pInstance.SetGlobalData("idfa_permission", _allowsData);
        // age gate data
        AnalyticsFacade._pInstance.SetGlobalData("coppa_age", _playerAge);

        if (LocalPushNotificationFacade._pInstance != null)
        {
            AnalyticsFacade._pInstance.SetGlobalData("push_enabled", LocalPushNotificationFacade._pInstance._pAreLocalNotificationsEnabled ? 1 : 0);
        }
    }

    static Dictionary<string, object> JsonDataToDict(LitJson.JsonData jsonData, string dataStr)
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();

        if (jsonData == null || !jsonData.IsObject)
        {
            Debug.LogError(LOG_TAG + "Unexpected AppsFlyer conversion data: " + dataStr);
            return dict;
        }

        foreach (System.Collections.DictionaryEntry item in (System.Collections.IDictionary)jsonData)
        {
            string key = (string)item.Key;
            if (string.IsNullOrEmpty(key))
            {
                Debug.LogError(LOG_TAG + "Unexpected AppsFlyer conversion data: " + dataStr);
                continue;
            }

            LitJson.JsonData itemJsonData = (LitJson.JsonData)item.Value;
            switch (itemJsonData.GetJsonType())
            {
                case LitJson.JsonType.Boolean:
                    dict.Add(key, (bool)itemJsonData);
                    break;

                case LitJson.JsonType.Double:
                    dict.Add(key, (float)itemJsonData);
                    break;

                case LitJson.JsonType.Int:
                    dict.Add(key, (int)itemJsonData);
                    break;

                case LitJson.JsonType.Long:
                    dict.Add(key, (long)itemJsonData);
                    break;

                case LitJson.JsonType.String:
                    dict.Add(key, (string)itemJsonData);
                    break;

                case LitJson.JsonType.None:
                case LitJson.JsonType.Array:
                default:
                    Debug.LogError(LOG_TAG + "Unexpected AppsFlyer conversion data[ " + key + " ]: " + dataStr);
                    break;
            }
        }

        return dict;
    }
}
