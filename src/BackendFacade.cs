/*
 * Connects to GameSparks and pulls remote data when an initialisation proxy starts it. Init chains
 * device authentication, account details, the main config property, and the text and params
 * property sets, with each step starting in the previous step's response callback. An
 * authentication asked for before GameSparks is available is parked in two fields and replayed
 * from the availability event. The main config must arrive first because it holds the short codes
 * used to fetch text and params. Once the chain ends, the text data is handed to
 * LocalisationFacade as a patch.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;
using LitJson;
using UnityEngine;

public class BackendFacade : MonoBehaviour, InitialisationProxy.ITarget
{
	// -------------------------------------------------------------------------
	private const string LOG_TAG = "[BackendFacade] ";

	// -------------------------------------------------------------------------
	private bool _isInitAuthenticateWaiting;
	/// <summary>
	/// Holds the callback of an Authenticate call made before GameSparks was available, with
	/// _isInitAuthenticateWaiting as its flag; only one is kept, so a second early call replaces
	/// the first.
	/// </summary>
	private System.Action _onInitAuthenticateComplete;

	// -------------------------------------------------------------------------
	private JsonData _mainConfigData;
	private JsonData _textData;
	private JsonData _paramsData;

	private InitialisationState _initState;

	// -------------------------------------------------------------------------
	private void Awake()
	{
		// Subscribing in Awake lets the availability event resume an authentication that was
		// parked before the connection came up.
		GameSparks.Core.GS.GameSparksAvailable += OnGameSparksAvailable;
		GameSparks.Core.GS.GameSparksAuthenticated += OnGameSparksAuthenticated;
	}

	// -------------------------------------------------------------------------
	private void OnGameSparksAvailable( bool isAvailable )
	{
		UnityEngine.Debug.Log( LOG_TAG + "GameSparks available: " + GameSparks.Core.GS.Available );

		// The flag is cleared before calling Authenticate so a later availability event does not
		// start the parked authentication again.
		if( GameSparks.Core.GS.Available && _isInitAuthenticateWaiting )
		{
			_isInitAuthenticateWaiting = false;
			Authenticate( _onInitAuthenticateComplete );
		}
	}

	// -------------------------------------------------------------------------
	private void OnGameSparksAuthenticated( string value )
	{
		UnityEngine.Debug.Log( LOG_TAG + "GameSparks authenticated: " + value );
	}

	// -------------------------------------------------------------------------
	private void Init( System.Action onComplete )
	{
		// Each step calls its callback whether or not its request failed, so one error does not
		// stall the chain; the later steps just find less data.
		Authenticate
		(
			() =>
			{
				// Authenticate completes even on failure, so this check decides whether the pulls
				// run; without a session the caller is told straight away.
				if( GameSparks.Core.GS.Authenticated )
				{
					PullAccountDetails
					(
						() =>
						{
							PullMainConfig
							(
								() =>
								{
									PullTextData
									(
										() =>
										{
											PullParamsData
											(
												() =>
												{
													ApplyPulledData();

													if( onComplete != null )
													{
														onComplete();
													}
												}
											);
										}
									);
								}
							);
						}
					);
				}
				else
				{
					if( onComplete != null )
					{
						onComplete();
					}
				}
			}
		);
	}

	// -------------------------------------------------------------------------
	private void Authenticate( System.Action onComplete )
	{
		Debug.Log( LOG_TAG + "Authenticate" );

		// Returning here leaves onComplete uncalled until OnGameSparksAvailable replays it with
		// the stored callback.
		if( !GameSparks.Core.GS.Available )
		{
			UnityEngine.Debug.Log( LOG_TAG + "GameSparks not available yet; waiting..." );

			_isInitAuthenticateWaiting = true;
			_onInitAuthenticateComplete = onComplete;
			return;
		}

		// An existing session skips the device request and completes at once.
		if (GameSparks.Core.GS.Authenticated)
		{
			UnityEngine.Debug.Log( LOG_TAG + "Already authenticated" );

			if( onComplete != null )
			{
				onComplete();
			}

			return;
		}

		var request = new DeviceAuthenticationRequest();
		// The response callback runs later, after the server replies; onComplete fires on success
		// and on error alike.
		request.Send
		(
			( response ) =>
			{
				if( response.HasErrors )
				{
					UnityEngine.Debug.LogError( LOG_TAG + "Authenticate errors: " + response.Errors.JSON );
				}
				else
				{
					UnityEngine.Debug.Log( LOG_TAG + "Authenticate success: " + response.JSONString );
				}

				if( onComplete != null )
				{
					onComplete();
				}
			}
		);
	}

	// -------------------------------------------------------------------------
	private void PullAccountDetails( System.Action onComplete )
	{
		Debug.Log( LOG_TAG + "GetAccountDetails" );

		var request = new AccountDetailsRequest();
		request.Send
		(
			( response ) =>
			{
				if( response.HasErrors )
				{
					UnityEngine.Debug.LogError( LOG_TAG + "PullAccountDetails errors: " + response.Errors.JSON );
				}
				else
				{
					UnityEngine.Debug.Log( LOG_TAG + "PullAccountDetails success: " + response.JSONString );
				}

				if( onComplete != null )
				{
					onComplete();
				}
			}
		);
	}

	// -------------------------------------------------------------------------
	private void PullMainConfig( System.Action onComplete )
	{
		Debug.Log( LOG_TAG + "PullMainConfig" );

		var request = new GetPropertyRequest();
		request.SetPropertyShortCode( "P_MainConfig" );
		request.Send
		(
			( response ) =>
			{
				if( response.HasErrors )
				{
					UnityEngine.Debug.LogError( LOG_TAG + "PullMainConfig errors: " + response.Errors.JSON );

					if( onComplete != null )
					{
						onComplete();
					}

					return;
				}

				UnityEngine.Debug.Log( LOG_TAG + "PullMainConfig success: " + response.JSONString );

				// Only a successful response replaces _mainConfigData. After an error it keeps its
				// old value, which is null on the first run, and PullJsonData then reports no
				// data.
				_mainConfigData = response.Property.JSON.LoadJson();

				if( onComplete != null )
				{
					onComplete();
				}
			}
		);
	}

	// -------------------------------------------------------------------------
	private void PullTextData( System.Action onComplete )
	{
		PullJsonData
		(
			"text",
			( textData ) =>
			{
				_textData = textData.DeepCopyJson();
				Debug.Log( LOG_TAG + "_textData: " + ( ( _textData != null ) ? _textData.ToJson( false, true ) : "null" ) );

				if( onComplete != null )
				{
					onComplete();
				}
			}
		);
	}

	// -------------------------------------------------------------------------
	private void PullParamsData( System.Action onComplete )
	{
		PullJsonData
		(
			"params",
			( paramsData ) =>
			{
				_paramsData = paramsData.DeepCopyJson();
				Debug.Log( LOG_TAG + "_paramsData: " + ( ( _paramsData != null ) ? _paramsData.ToJson( false, true ) : "null" ) );

				if( onComplete != null )
				{
					onComplete();
				}
			}
		);
	}

	// -------------------------------------------------------------------------
	private void PullJsonData( string dataId, System.Action<JsonData> onComplete )
	{
		// Reads dataId, such as "text", as a key of the main config; its string value is the
		// property set short code to fetch. With no config or an empty value the callback gets
		// null at once, without a request.
		if( _mainConfigData != null )
		{
			string id = _mainConfigData.TryGetString( dataId );

			if( !string.IsNullOrEmpty( id ) )
			{
				PullJsonPropertySet( id, onComplete );
			}
			else if( onComplete != null )
			{
				onComplete( null );
			}
		}
		else if( onComplete != null )
		{
			onComplete( null );
		}
	}

	// -------------------------------------------------------------------------
	private void PullJsonPropertySet( string propertySetId, System.Action<JsonData> onComplete )
	{
		Debug.Log( LOG_TAG + "PullJsonPropertySet( " + propertySetId + " )" );

		var request = new GetPropertySetRequest();
		request.SetPropertySetShortCode( propertySetId );
		request.Send
		(
			( response ) =>
			{
				// Starts null so an errored response passes null on; on success each entry of the
				// set is loaded as JSON and folded in with MergeJsonObjects, one key at a time.
				JsonData combinedData = null;

				if( response.HasErrors )
				{
					UnityEngine.Debug.LogError( LOG_TAG + "PullJsonPropertySet( " + propertySetId + " ) errors: " + response.Errors.JSON );
				}
				else
				{
					UnityEngine.Debug.Log( LOG_TAG + "PullJsonPropertySet( " + propertySetId + " ) success: " + response.JSONString );

					foreach( string key in response.PropertySet.BaseData.Keys )
					{
						GSData entry = response.PropertySet.GetGSData( key );
						combinedData = combinedData.MergeJsonObjects( entry.JSON.LoadJson() );
					}
				}

				if( onComplete != null )
				{
					onComplete( combinedData );
				}
			}
		);
	}
	
	// -------------------------------------------------------------------------
	private void ApplyPulledData()
	{
		// Only the text data is applied; a null patch, from a failed or skipped pull, leaves
		// localisation untouched.
		if( _textData != null )
		{
			LocalisationFacade.Instance.ApplyPatch( _textData );
		}
	}
	
	#region InitialisationProxy.ITarget

	InitialisationState InitialisationProxy.ITarget._pInitialisationState
	{
		get
		{
			return _initState;
		}
		
		set
		{
			_initState = value;
		}
	}

	void InitialisationProxy.ITarget.OnStartInitialising()
	{
		// Init only starts the request chain; the state becomes FINISHED straight after, so
		// OnUpdateInitialising reports finished without waiting for the callbacks.
		Init( null );
		_initState = InitialisationState.FINISHED;
	}
	
	InitialisationState InitialisationProxy.ITarget.OnUpdateInitialising()
	{
		return _initState;
	}
	
	#endregion
}
