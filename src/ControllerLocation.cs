using System;
using UnityEngine;

/// <summary>
///  This is the singleton class for controlling the main gameplay locations of the program.
///  It loads the scenes, and where needed the screens, that belong to each location.
/// </summary>
	
public class ControllerLocation : MonoBehaviour {

	//---------------------DEBUG---------------------
	private const string DEBUG_LOG_PREFIX = "ControllerLocation - "; // preficx used before all debug logs, useful for filtering;

	/// <summary>
	/// The game location/mode, types.
	/// </summary>
	public enum eLocation  {
		MERGE_GAME = 0,
		VILLAGE,
		HATCHERY,
		EGG_MAKER,
		NURSERY,
		INTRO_VIDEO,
		NUM_LOCATIONS,
		// Other names callers use for the merge game's room (the swamp of the shop steps, the player's home): aliases,
		// not locations of their own.
		IN_ROOM = MERGE_GAME,
		SWAMP = MERGE_GAME,
		HOME = MERGE_GAME,
	};

	/// <summary>
	/// Indexed by (int)eLocation, so entries must stay in enum order. An empty scene name (as for
	/// VILLAGE) means no scene is loaded and the location is set up at once.
	/// </summary>
	public readonly string[] SCENE_LOCATION_LOOKUPTABLE = new string[(int)eLocation.NUM_LOCATIONS] {"Game","", //village
																											"EggHatchery",
																											"EggMaker",
																											"Nursery",
																											"IntroVideo",};

	/// <summary>
	/// Same indexing as the scene table. An empty entry means the scene is loaded without opening a
	/// screen.
	/// </summary>
	public readonly string[] SCREEN_LOCATION_LOOKUPTABLE = new string[(int)eLocation.NUM_LOCATIONS] {"", "",
																											"ScreenHatchery",
																											"ScreenEggMaker",
																											"ScreenNursery",
																											""};


	//------------------SINGLETON REF------------------
	private const string NAME_GAME_OBJECT = "ControllerLocation";	// name for instantiation. 

	private static ControllerLocation _instance;
	/// <summary>
	/// Singleton reference member
	/// </summary>
	/// <value>The p instance.</value>
	public static ControllerLocation _pInstance {
		// Created lazily on first access, on its own GameObject that survives scene loads. Any
		// static getter below can trigger this creation.
		get {
			if (_instance == null ) {
				Debug.Log (DEBUG_LOG_PREFIX + "First reference, creating instance");
				GameObject go = new GameObject(NAME_GAME_OBJECT);
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<ControllerLocation>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Hidden from the Inspector.
	/// </summary>
	[HideInInspector]
	public bool _renderDebugInfo = false;

	/// <summary>
	/// Stamped with Time.frameCount when a change is accepted, so callers can skip a second action
	/// in the same frame.
	/// </summary>
	private int _frameOfLastLocationChange = 0;
	/// <summary>
	/// Gets the frame of last location change. - Used to prevent multiple actions happening on a single frame
	/// </summary>
	/// <value>The p frame of last location change.</value>
	public static int _pFrameOfLastLocationChange {
		get {
			return _pInstance._frameOfLastLocationChange;
		}
	}

	private float _timerLocation = 0.0f;
	/// <summary>
	/// Gets the amount of time (seconds) in the current location. (reset to 0.0 on location change)
	/// </summary>
	/// <value>The amount of time in location.</value>
	public static float _pTimeInLocation {
		get {
			return  _pInstance._timerLocation;
			}
	}

	bool _activeChange = false;
	/// <summary>
	/// The current location of the process. (can be changed)
	/// </summary>
	eLocation _locationCurrent;
	/// <summary>
	/// Gets the local location. (the current location).
	/// </summary>
	/// <value>The current location.</value>
	public static eLocation _pLocationCurrent {
		get {
			return _pInstance._locationCurrent;
		}
	}

	// simple unity events forwarded to methods
	private void Awake() {
		// The controller starts in INTRO_VIDEO, so a request to change to INTRO_VIDEO is ignored
		// until another location has been entered.
		_locationCurrent = eLocation.INTRO_VIDEO;
		_timerLocation = Time.realtimeSinceStartup;
	}

	// Use this for initialization
	void Start () {
		AddDebugMenu();
	}
	
	// Update is called once per frame
	void Update () {
		// Keypad cheats are polled only inside the editor.
		if(Application.isEditor == true) {
			UpdateCheatControls();
		}

		// track
		_timerLocation += Time.deltaTime;
		switch(_locationCurrent) {
		default: break;
		}
	}

	private void OnDestroy() {
	}
	#region LOCATION CHANGING

	/// <summary>
	/// Typical request method. Ask this game location controlelr to change locations to another. 
	/// Will be ignored if:
	/// A change location request is cuurently in progress, 
	/// The new location is the same as the current location
	/// Other criteria are met which prevent the current location from being left. (these criteria can be defined)
	/// </summary>
	/// <param name="newLocation">New location.</param>
	/// <param name="OnChangeComplete">On change complete.</param>
	public bool RequestChangeToLocation(eLocation newLocation, Action OnChangeComplete = null) {
		Debug.Log(DEBUG_LOG_PREFIX + "Request to change to new location: " + newLocation);
		// The flag stays set until SetUpNewLocation runs. If the loader never calls it back, every
		// later request is refused.
		if(_activeChange == true) {
			Debug.Log(DEBUG_LOG_PREFIX + "Already Changing Location, can not interrupt process, request Ignored");
			return false;
		}
		if(newLocation == _locationCurrent) {
			Debug.Log(DEBUG_LOG_PREFIX + "requested location already active, request ignored. ");
			return false;
		}
		if(CanCurrentLocationBeLeft(newLocation) == false) {
			Debug.Log(DEBUG_LOG_PREFIX + "current location can not be left, request ignored: " + _locationCurrent);
			return false;
		}
		// If location change request is accepted

		// shut down current location 
		ShutDownCurrentLocation();
		// set new location
		_locationCurrent = newLocation;
		// Setup for new loction
		_timerLocation = 0.0f;
		// Set before loading starts, so requests made while the scene loads are rejected.
		_activeChange = true;
		_frameOfLastLocationChange = Time.frameCount;

		// load relevant screens and scenes for new location
		switch (_locationCurrent) {
		default:
			// With no scene this path calls setup synchronously, so the change completes before
			// returning, but OnChangeComplete is not invoked here.
			if (string.IsNullOrEmpty (SCENE_LOCATION_LOOKUPTABLE [(int)_locationCurrent])) {
				SetUpNewLocation ();
			} else if (string.IsNullOrEmpty (SCREEN_LOCATION_LOOKUPTABLE [(int)_locationCurrent])) {
				// SetUpNewLocation is passed as a callback, so the change stays active until the
				// loading helper calls it.
				ScreenHelper.ShowLoadingScreenAndLoadScene (SCENE_LOCATION_LOOKUPTABLE [(int)_locationCurrent], new Action (SetUpNewLocation), OnChangeComplete);
			} else {
				ScreenHelper.ShowLoadingScreenLoadSceneAndShowScreen (SCENE_LOCATION_LOOKUPTABLE [(int)_locationCurrent], SCREEN_LOCATION_LOOKUPTABLE [(int)_locationCurrent], new Action (SetUpNewLocation), OnChangeComplete);
			}
			break;
		}
		return true;
	}

	/// <summary>
	/// Can the current location (local instance) be left for the purposed new location.
	/// Validate - used by local controller to block a location change if exit criteria are not met.
	/// </summary>
	/// <returns><c>true</c>, if current location can be left, <c>false</c> otherwise.</returns>
	/// <param name="proporsedNewLocation">Proporsed new location.</param>
	public bool CanCurrentLocationBeLeft(eLocation proporsedNewLocation) {
		// Only MERGE_GAME can block leaving. During FTUE it may be left only at the HATCHERY or
		// NURSERY stage. Outside FTUE it may be left only while the HUD is on top.
		switch(_locationCurrent) {
		case eLocation.MERGE_GAME: // meant to block when deep within mergeGame (or prevent out of sequence location changes)
			if(ControllerFtue._pFtueActive == true) {
				if(ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.HATCHERY) {
					return true;
				}
				if(ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.NURSERY) {
					return true;
				}
				else { // all other FTUE stages
					return false;
				}
			}
			else { // not FTUE
				if(ScreenHelper._pHudOnTop == false) { // exploring board
					return false;
				}
			}
			break;
		default: // current location can be left.
			return true;
		}
		return true;// default, if no special criteria are met
	}

	// handle closing down current location 
	private void ShutDownCurrentLocation() {
		Debug.Log(DEBUG_LOG_PREFIX + "Shutting Down current locaiton " + _locationCurrent);
		switch(_locationCurrent) {
		// Leaving the nursery returns the camera to eCameraMods.NONE.
		case eLocation.NURSERY:	// rest the camera to its starting default
			ControllerCamera.SwitchToMod(eCameraMods.NONE);
			break;
		default:
			break;
		}
		
	}

	// handle setting up a new location
	private void SetUpNewLocation() {
		Debug.Log(DEBUG_LOG_PREFIX + "Setting up new locaiton " + _locationCurrent);
		switch(_locationCurrent) {
		default:
			break;
		}
		// This is the only place the change flag is cleared.
		_activeChange = false;
	}

	#endregion

	#region DEBUG

	// place holders, invented controls for location changes.
	void UpdateCheatControls() {
		if(Application.isEditor == false) { return; } // should really be caught by #if Development in calling method.
		if(Input.GetKeyDown(KeyCode.Keypad1)) {
			RequestChangeToLocation(eLocation.MERGE_GAME);
		}
		else if(Input.GetKeyDown(KeyCode.Keypad2)) {
			RequestChangeToLocation(eLocation.VILLAGE);
		}
		else if(Input.GetKeyDown(KeyCode.Keypad3)) {
			RequestChangeToLocation(eLocation.HATCHERY);
		}
		else if(Input.GetKeyDown(KeyCode.Keypad4)) {
			RequestChangeToLocation(eLocation.EGG_MAKER);
		}
		else if(Input.GetKeyDown(KeyCode.Keypad5)) {
			RequestChangeToLocation(eLocation.NURSERY);
		}
		else if(Input.GetKeyDown(KeyCode.Keypad6)) {
			RequestChangeToLocation(eLocation.INTRO_VIDEO);
		}
	}
	
	/// <summary>
	/// Debug menu buttons. Village has no button and is reachable only through keypad 2.
	/// </summary>
	void AddDebugMenu() {
		MirevexDebugMenu locationsControl = new MirevexDebugMenu("LOCATION CONTROL");
		locationsControl.AddButton(new MirevexDebugMenuButton(locationsControl, "Merge Game", () => {RequestChangeToLocation(eLocation.MERGE_GAME);}));
		locationsControl.AddButton(new MirevexDebugMenuButton(locationsControl, "Intro Vid", () => {RequestChangeToLocation(eLocation.INTRO_VIDEO);}));
		locationsControl.AddButton(new MirevexDebugMenuButton(locationsControl, "Hatchery", () => {RequestChangeToLocation(eLocation.HATCHERY);}));
		locationsControl.AddButton(new MirevexDebugMenuButton(locationsControl, "Egg Maker", () => {RequestChangeToLocation(eLocation.EGG_MAKER);}));
		locationsControl.AddButton(new MirevexDebugMenuButton(locationsControl, "Nursery", () => {RequestChangeToLocation(eLocation.NURSERY);}));
		
		MirevexDebugMenuManager.RegisterRootDebugMenu(locationsControl);
	}

	#endregion
}
