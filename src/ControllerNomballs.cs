using System.Collections.Generic;
using System;
using System.Globalization;
using UnityEngine;
using LitJson;

/// <summary>
/// This class centralises the logic for checking and managing nomballs
/// </summary>
public class ControllerNomballs : MonoBehaviour {
	//---------------------DEBUG---------------------
	const string DEBUG_LOG_PREFIX = "ControllerNomballs - "; // Used before all debug statements
	/// <summary>
	/// Uses the invariant culture so the stored string does not depend on device locale. Load uses
	/// ParseExact with this same format, so changing it makes existing saves unreadable.
	/// </summary>
	const string FORMAT_SAVE_LOAD = "MM/dd/yyyy HH:mm:ss";

	/// <summary>
	/// PlayerPrefs keys. Renaming either key orphans data already saved on the device.
	/// </summary>
	const string SAVEKEY_DATA_VERSION = "cnb_dv";
	const string SAVEKEY_DATA = "cnb_d";
	
	/// <summary>
	/// Short JSON node names keep the saved string small. Changing any of them stops existing saves
	/// from loading that field.
	/// </summary>
	const string JSON_NODE_NOMBALLS = "nbs";
	const string JSON_NODE_INDEX = "i";
	const string JSON_NODE_SHARDS = "sh";
	const string JSON_NODE_BIRTHDAY = "bd";
	const string JSON_NODE_LEVEL = "l";
	const string JSON_NODE_SEEN = "se";
	
	/// <summary>
	/// publc reference
	/// </summary>
	static ControllerNomballs _instance;
	/// <summary>
	/// No lazy creation. This stays null until a ControllerNomballs Awake has run, so callers must
	/// check for null.
	/// </summary>
	public static ControllerNomballs _pInstance {
		get { return _instance; }
	}

	/// <summary>
	/// Built from flags recomputed in Update, so it can lag one frame behind inventory changes.
	/// </summary>
	public static bool _pHasNewContent {
		get {
			if(_instance == null) { return false; }

			return _instance._hasNewBornNomballs || _instance._hasNomballsReadyToEvolve;
		}
	}

	/// <summary>
	/// DATA
	/// </summary>
	bool _hasNewBornNomballs = false;
	bool _hasNomballsReadyToEvolve = false;

	/// <summary>
	/// Controller control flags (this is needed because twice there has been bugs for having having two parallel data systems, one for the controller and one for the actors
	/// so sync has broken in the past.
	/// </summary>
	bool _isPausingForAd = false;
	bool _isPausingForStore = false;

	Dictionary<int, NomballInventory> _inventory; // all nomballs being stored. 

	/// <summary>
	/// returns the number of Nomballs the player 
	/// has not unlocked yet.
	/// </summary>
	public int _pNumLockedNomballs {
		get {
			if(_inventory == null) { return 0; }
			if(GameData._pInstance == null) { return 0; }
			// Assumes every owned index is a distinct entry in game data.
			return GameData._pInstance.GetNumberOfNomballs() - _inventory.Count;
			
		}
	}

	/// <summary>
	/// returns the number of Nomballs the player 
	/// has unlocked. 
	/// </summary>
	public int _pNumUnLockedNomballs{
		get {
			if(_inventory == null) { return 0; }
			return _inventory.Count;
		}
	}


	#region UNITY
	void Awake() {
		// Only the duplicate component is destroyed, not its GameObject.
		if(_instance != null) {
			Debug.LogWarning(DEBUG_LOG_PREFIX + "instance already exists, destroying this duplicate.");
			Destroy(this);
			return;
		}
		Debug.Log(DEBUG_LOG_PREFIX + "Setting Nomball controller instance.");
		_instance = this;
		DontDestroyOnLoad(this.gameObject);
		
		// Loaded in Awake so the inventory is filled before other objects' Start methods query it.
		LoadData();
	}

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		if(_inventory != null) {
			// Both flags are cleared and rebuilt every frame from the whole inventory.
			_hasNewBornNomballs = false;
			_hasNomballsReadyToEvolve = false;
			foreach(KeyValuePair<int, NomballInventory> kvp in _inventory) {
				if(kvp.Value != null) {
					if(kvp.Value._seenInNursery == false) {
						_hasNewBornNomballs = true;
					}
					if(kvp.Value._pReadyForUpgrade == true) {
						_hasNomballsReadyToEvolve = true;
					}
				}
			}
		}
	}

	private void OnDestroy() {
		if(_instance == this) {
			_instance = null;
		}
	}
	#endregion

	#region APPLICATION LIFE CYCLE
	private void OnApplicationPause(bool pause) {
		if(pause == true) {
			// Showing a full-screen ad or a store purchase also pauses the app. Saving is skipped
			// in those cases.
			_isPausingForAd = PrinoLix.Ads.AdFacade._pInstance != null && PrinoLix.Ads.AdFacade._pInstance._pIsShowingFullScreenAd;
			_isPausingForStore = PrinoLix.Purchasing.PurchaseFacade._pInstance != null && PrinoLix.Purchasing.PurchaseFacade._pInstance._pIsMakingPurchase;
			// both of these will cause an app pause
			// you dont want to bank data on these things, becuse they can cause wrong data to be basked, if quit in this state.
			if(_isPausingForAd == false && _isPausingForStore == false) {
				SaveData();
			}
		}
	}
	
	public void OnApplicationQuit() {
		SaveData();
	}
	#endregion

	#region INVENTORY MANAGEMENT
	/// <summary>
	/// returns true only if index is valid and inventory contains that index
	/// </summary>
	/// <param name="indexNomball"></param>
	/// <returns></returns>
	public bool HasNomball(int indexNomball) {
		if(_inventory == null) { return false; }
		return _inventory.ContainsKey(indexNomball);
	}

	/// <summary>
	/// returns an instance of Nomball inventory for the given instance.
	/// </summary>
	/// <returns>The nomball inventroy instance.</returns>
	/// <param name="indexNomball">Index nomball.</param>
	public NomballInventory GetNomballInventroyInstance(int indexNomball) {
		if(_inventory == null) { return null; }
		if(HasNomball(indexNomball) == false) { return null; }
		
		return _inventory[indexNomball];
	}
	/// <summary>
	/// adds a nomball to the inventory
	/// </summary>
	/// <param name="indexNomball"></param>
	public void AddNomball(int indexNomball) {
		Debug.Log(DEBUG_LOG_PREFIX + "request to add new nomBall to inventory, index: " + indexNomball);
		if(_inventory == null) {
			_inventory = new Dictionary<int, NomballInventory>();
		}
		if(GameData._pInstance == null) {
			Debug.LogWarning(DEBUG_LOG_PREFIX + "no game data, cant add, ignoring request.");
			return;
		}
		if(GameData._pInstance.ValidateNomball(indexNomball) == false) {
			Debug.LogWarning(DEBUG_LOG_PREFIX + "index validatio failed, ignoring request.");
			return;
		}
		
		// The index is the dictionary key, so duplicate adds are ignored rather than stacking.
		if(_inventory.ContainsKey(indexNomball) == true) {
			Debug.LogWarning(DEBUG_LOG_PREFIX +"index already in inventroy, ignoring request.");
			return;
		}
		
		NomballInventory newNomball = new NomballInventory();
		newNomball._indexNomBall = indexNomball;
		// The hatch timer for level 0 counts from this birth time.
		newNomball._dateTimeBirth = PrinoLix.InternetTime._pFallbackNow;
		// _shardsForNextLevel is not set here and stays 0 until the first Upgrade or the next
		// load.
		newNomball._level = 0;
		newNomball._data = GameData._pInstance.GetNomballData( indexNomball);
		
		_inventory.Add(indexNomball, newNomball);
		
		ProjectAnalyticsGlobals.SetTrackedParam(eProjectParamsTracked.TOTAL_NOMBALLS_UNLOCKED, _pNumUnLockedNomballs);

		Debug.Log(DEBUG_LOG_PREFIX +"success");
	}
	
	/// <summary>
	/// Method for adding shards to the shard score for a given nomball
	/// </summary>
	/// <param name="indexNomball"></param>
	/// <param name="amount"></param>
	public void AddShards(int indexNomball, int amount) {
		if(HasNomball(indexNomball) == false) {
			Debug.LogWarning(DEBUG_LOG_PREFIX +"request to add shards for Nomball not in inventory, index: " + indexNomball);
			return;
		}
		
		// The amount is not checked, so a negative value lowers the total. The change is persisted
		// only at the next save.
		_inventory[indexNomball]._shards += amount;
	}

	/// <summary>
	/// // Get lists for managing the screen items.
	/// </summary>
	/// <param name="list">List.</param>
	public void GetInstantiationList(ref List<NomballInventory> list) {
		// Passing the list by ref lets callers reuse one list. A null list is replaced with a new
		// one.
		if(list == null) { list = new List<NomballInventory>(); }
		else { list.Clear(); }
		if(_inventory == null) { return; }

		list.AddRange(_inventory.Values);
	}

	/// <summary>
	/// Lists every game-data nomball not owned. Ownership and duplicates are matched by display
	/// name rather than by index, so entries sharing a name are treated as one.
	/// </summary>
	public void GetLockedList(ref List<Nomball> list) {
		if(list == null) { list = new List<Nomball>(); }
		else { list.Clear(); }
		if(_inventory == null) { return; }

		for(int i = 0; i < GameData._pInstance._nomballData._pNomballs.Length; ++i)
		{
			bool nomballIsUnlocked = false;
			foreach(NomballInventory nomball in _inventory.Values)
			{
				if(GameData._pInstance.GetNomballData(i)._pDisplayName == nomball._data._pDisplayName)
				{
					nomballIsUnlocked = true;
					break;
				}
			}

			if(nomballIsUnlocked == false)
			{
				if(list.Count > 0)
				{
					bool alreadyInList = false;
					foreach(Nomball nomballInList in list)
					{
						if(nomballInList._pDisplayName == GameData._pInstance.GetNomballData(i)._pDisplayName)
						{
							alreadyInList = true;
							break;
						}
					}

					if(alreadyInList == false)
					{
						list.Add(GameData._pInstance.GetNomballData(i));
					}
				}
				else
				{
					list.Add(GameData._pInstance.GetNomballData(i));
				}
			}
		}
	}
	#endregion

	#region NOMBALL EVOLUTION

	/// <summary>
	/// Method for upgrading the level of the given nomball
	/// </summary>
	/// <param name="indexNomball"></param>
	public void UpgradeNomballData(int indexNomball) {
		if(_inventory == null) { return; }
		
		if(HasNomball(indexNomball) == false) {
			Debug.LogWarning(DEBUG_LOG_PREFIX +"request to upgrade Nomball not in inventory, index: " + indexNomball);
			return;
		}
		Debug.Log(DEBUG_LOG_PREFIX +"upgrading level for nombal index: " + indexNomball);
		
		// this function also checks and performs any resource manipulation necessary
		_inventory[indexNomball].Upgrade();

		// Saves on every upgrade request, even when Upgrade changes nothing.
		SaveData();
	}
	#endregion

	#region SAVE LOAD
	/// <summary>
	/// Only controls pretty printing. Live builds write compact JSON.
	/// </summary>
	const bool isRunningLiveGame = true;

	void SaveData() {
		if(_inventory == null) { 
			return; 
		}
		
		// An empty inventory is never written, so any string saved earlier stays in PlayerPrefs.
		if (_inventory.Count == 0) { 
			return; 
		}
		Debug.Log(DEBUG_LOG_PREFIX + "Banking Inventory Data");

		// Version for future use, if it is possible to read versions of the save file
		PlayerPrefs.SetInt( SAVEKEY_DATA_VERSION, 1);

		JsonWriter writer = new JsonWriter();
		writer.PrettyPrint = !isRunningLiveGame;
		writer.WriteObjectStart();
		
		writer.WritePropertyName( JSON_NODE_NOMBALLS);
		writer.WriteArrayStart();
		
		foreach( KeyValuePair<int, NomballInventory> kvp in _inventory) {
			writer.WriteObjectStart();
			writer.WritePropertyName( JSON_NODE_INDEX);
			writer.Write( kvp.Key);
			
			writer.WritePropertyName( JSON_NODE_SHARDS);
			writer.Write( kvp.Value._shards);
			
			writer.WritePropertyName( JSON_NODE_LEVEL);
			writer.Write( kvp.Value._level);
			
			string dateToWrite = kvp.Value._dateTimeBirth.ToString( FORMAT_SAVE_LOAD, CultureInfo.InvariantCulture);
			writer.WritePropertyName( JSON_NODE_BIRTHDAY);
			writer.Write( dateToWrite);

			writer.WritePropertyName( JSON_NODE_SEEN);
			writer.Write( kvp.Value._seenInNursery);

			writer.WriteObjectEnd();
		}
		
		
		writer.WriteArrayEnd();
		writer.WriteObjectEnd();
		
		// The whole inventory is stored as one JSON string under a single key.
		PlayerPrefs.SetString( SAVEKEY_DATA, writer.ToString());
		
		
		PlayerPrefs.Save();
	}

	void LoadData() {
		Debug.Log(DEBUG_LOG_PREFIX +"Loading Data");
		if(_inventory == null) {
			_inventory = new Dictionary<int, NomballInventory>();
		}
		else {
			_inventory.Clear();
		}
		if(PlayerPrefs.HasKey(SAVEKEY_DATA_VERSION) == true) {
			PlayerPrefs.GetInt(SAVEKEY_DATA_VERSION, 1);
		}

		if(PlayerPrefs.HasKey(SAVEKEY_DATA) == true) {
			JsonData jsonDataNomballs;
			string jsonMembers = PlayerPrefs.GetString( SAVEKEY_DATA);
			
			// An empty stored string leaves the inventory empty.
			if(jsonMembers != "") {
				
				jsonDataNomballs = JsonMapper.ToObject(new JsonReader(jsonMembers));

				if(jsonDataNomballs != null) {
					
					if(jsonDataNomballs.Contains( JSON_NODE_NOMBALLS) == true) {
						jsonDataNomballs = jsonDataNomballs[ JSON_NODE_NOMBALLS];
						
						if(jsonDataNomballs.IsArray == true) {
							for(int i = 0; i < jsonDataNomballs.Count; ++i) {
								if(jsonDataNomballs[i] != null) {
									NomballInventory newInventoryItem = new NomballInventory();
									
									if(jsonDataNomballs[i].Contains( JSON_NODE_INDEX) == true) {
										// Missing index, shards or level fields keep the defaults
										// of a new NomballInventory: 0.
										newInventoryItem._indexNomBall =(int)jsonDataNomballs[i][ JSON_NODE_INDEX];
									}
									if(jsonDataNomballs[i].Contains( JSON_NODE_SHARDS) == true) {
										newInventoryItem._shards =(int)jsonDataNomballs[i][ JSON_NODE_SHARDS];
									}
									if(jsonDataNomballs[i].Contains( JSON_NODE_LEVEL) == true) {
										newInventoryItem._level =(int)jsonDataNomballs[i][ JSON_NODE_LEVEL];
									}
									
									string dateTimeString = (string)jsonDataNomballs[i][ JSON_NODE_BIRTHDAY];
									
									DateTime bDate = newInventoryItem._dateTimeBirth = DateTime.ParseExact(
										dateTimeString, FORMAT_SAVE_LOAD, CultureInfo.InvariantCulture);
									
									if(jsonDataNomballs[i].Contains( JSON_NODE_BIRTHDAY) == true) {
										newInventoryItem._dateTimeBirth = bDate;
									}

									if(jsonDataNomballs[i].Contains( JSON_NODE_SEEN) == true) {
										newInventoryItem._seenInNursery = (bool)jsonDataNomballs[i][ JSON_NODE_SEEN];
									}
									
									// Game data is relinked and the shard requirement recomputed
									// on load rather than saved, so tuning changes in game data
									// apply to existing saves.
									newInventoryItem._data = GameData._pInstance.GetNomballData( newInventoryItem._indexNomBall);
									newInventoryItem._shardsForNextLevel = newInventoryItem.CalculateShardsForNextLevel();
									
									// Dictionary.Add throws if the saved array holds the same
									// index twice.
									_inventory.Add(newInventoryItem._indexNomBall, newInventoryItem);
								}
							}
						}
					}
				}
			}
		}

		Debug.Log(DEBUG_LOG_PREFIX +"data for nomballs found: " + _inventory.Count);
		ProjectAnalyticsGlobals.SetTrackedParam(eProjectParamsTracked.TOTAL_NOMBALLS_UNLOCKED, _pNumUnLockedNomballs);
	}
	#endregion
}
