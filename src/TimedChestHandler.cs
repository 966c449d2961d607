/*
 * Shows and animates the timed chest widget by following the static state of ControllerTimedChest.
 * Awake subscribes to the countdown start and finish events, and OnDestroy removes them. Start
 * applies whatever state is already current, so the widget is right even if those events fired
 * before it existed. Update switches between claim and can't-claim visuals based on free merge
 * slots, and hides the root while the chest screen is showing. FixedUpdate copies the countdown
 * text, and the claim button raises _OnClaimedChest and plays the leave animation.
 */
using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class TimedChestHandler : MonoBehaviour
{
	private const string NAME_ANIM_ARRIVE				= "TimedChestArrive";
	private const string NAME_ANIM_LEAVE				= "TimedChestLeave";
	private const string NAME_ANIM_AVAILABLE			= "TimedChestAvailable";

	public Button _btnOk;
	
	public GameObject _objRoot;
	public GameObject _objTimer;

	public GameObject _objClaim;
	public GameObject _objCantClaim;

	public GameObject _objClaimEffects;

	public TextMeshProUGUI _txtTimer;

	public ParticleSystem[] _pfxAvailable;
	
	[SerializeField]
	private GameObject _notification;

	private Animation _anims;

	/// <summary>
	/// Visibility counter from 0 to 1; the root is active only when it is exactly 1. It is pinned
	/// to 0 while the chest screen shows, is set to 0 by OnCountDownStarted and to 1 by
	/// OnCountDownFinished.
	/// </summary>
	private float _pause;

	private Camera _uiCamera;

	private bool _disableCountdownEffect;

	/// <summary>
	/// Static so listeners can subscribe without a reference to this component; raised once per
	/// successful claim.
	/// </summary>
	public static Action _OnClaimedChest;

	void Awake()
	{
		if(_btnOk != null)
		{
			_btnOk.onClick.AddListener(OnButtonClaim);
		}

		_anims = GetComponent<Animation>();

		ControllerTimedChest._OnCountDownStarted += OnCountDownStarted;
		ControllerTimedChest._OnCountDownFinished += OnCountDownFinished;

		// Needs an active scene object named UICamera with a Camera; it converts the root's world
		// position to screen space for the reward effect.
		_uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

		if(_notification != null)
			if(_notification.activeSelf)
				_notification.SetActive(false);
	}
	
	void Start()
	{
		// Claimable is tested first, so if both flags are true the finished state wins.
		if(ControllerTimedChest._pCanClaimChest)
		{
			OnCountDownFinished();
		}
		else if(ControllerTimedChest._pCountingDown)
		{
			OnCountDownStarted();
		}
		else if(_objRoot != null)
		{
			if(_objRoot.activeInHierarchy)
				_objRoot.SetActive(false);
		}
	}

	void Update()
	{
		if(ControllerTimedChest._pCanClaimChest)
		{
            if (MergeManager._pInstance != null)
            {
                // Claim and can't-claim are always opposite and follow free slot space; each
                // activeSelf check skips a SetActive call that would change nothing.
                bool isEnabled = MergeManager._pInstance.IsThereFreeMergeSlot();

                if (_objClaim != null)
                    if (_objClaim.activeSelf != isEnabled)
                        _objClaim.SetActive(isEnabled);

                if (_objCantClaim != null)
                    if (_objCantClaim.activeSelf != !isEnabled)
                        _objCantClaim.SetActive(!isEnabled);

                if (_notification != null)
                    if (!_notification.activeSelf)
                        _notification.SetActive(true);
            }
		}

		if(ControllerTimedChest._pShouldShowChest)
		{
			if(ScreenTimedChest._pInstance != null && _objRoot != null)
			{
				if(ScreenTimedChest._pInstance._pScreenShowing)
				{
					// Holding the counter at 0 keeps the root hidden for as long as the screen
					// stays open.
					_pause = 0.0f;
				}

				float prevPause = _pause;

				// Rises by 2 per second: at 60 fps it gains about 0.033 per frame and reaches 1
				// roughly half a second after the screen closes.
				_pause = MathProject.Clamp01( _pause + Time.deltaTime * 2.0f );

				if(_pause < 1.0f)
				{
					if(_objRoot.activeSelf)
					{
						_objRoot.SetActive(false);
					}
				}
				else 
				{
					if(!_objRoot.activeSelf)
					{
						_objRoot.SetActive(true);
					}
				}

				// Rising-edge test, so the reward effect spawns only on the frame the counter
				// first reaches 1. When OnCountDownFinished sets it straight to 1, prevPause is
				// already 1 and no effect spawns.
				if(_pause == 1.0f && prevPause < 1.0f)
				{
					if(ScreenInRoom._pInstance != null)
					{
						Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(_uiCamera, _objRoot.transform.position);

						ScreenInRoom._pInstance.CreateUIRewardFX(screenPos, ScreenInRoom.eUIRewardType.TIMEDGIFT, 0.4f);
					}
				}
			}
		}
	}

	void FixedUpdate()
	{
		if(ControllerTimedChest._pCountingDown)
		{
			if(_txtTimer != null)
			{
				// Writes only when the string has changed.
				if(_txtTimer.text != ControllerTimedChest._pTimeTillOpenString)
				{
					_txtTimer.text = ControllerTimedChest._pTimeTillOpenString;
				}
			}
		}
	}

	void OnDestroy()
	{
		// The events are static, so without removal they would keep calling into this destroyed
		// component.
		ControllerTimedChest._OnCountDownStarted -= OnCountDownStarted;		
		ControllerTimedChest._OnCountDownFinished -= OnCountDownFinished;		
	}

	private void OnButtonClaim()
	{
		// Each guard returns before any side effect, so a refused claim leaves the visuals and the
		// notification unchanged.
		if(!ControllerTimedChest._pCanClaimChest)
		{
			return;
		}

		if(MergeManager._pInstance == null)
		{
			return;
		}

		if(MergeManager._pInstance.IsThereFreeMergeSlot() == false)
		{
			return;
		}

		if (ControllerFtue._pFtueActive)
		{
			return;
		}

		if( _OnClaimedChest != null)
		{
			_OnClaimedChest();
		}

		if( _anims != null )
		{
			// Resets the available loop, then restarts the leave animation from its first frame.
			_anims[NAME_ANIM_AVAILABLE].normalizedTime = 0.0f;

			_anims[NAME_ANIM_LEAVE].normalizedTime = 0.0f;
			_anims.Stop(NAME_ANIM_LEAVE);
			_anims.Rewind(NAME_ANIM_LEAVE);
			_anims.Play(NAME_ANIM_LEAVE);
		}

		if(_pfxAvailable != null)
		{
			for(int i = 0; i < _pfxAvailable.Length; i += 1)
			{
				if(_pfxAvailable[i] != null)
				{
					_pfxAvailable[i].Stop();
				}
			}
		}
		
		if(_notification != null)
			if(_notification.activeSelf)
				_notification.SetActive(false);
	}

	void OnCountDownStarted()
	{	
		if(_objRoot != null)
		{
			_objRoot.SetActive(true);
		}

		if(_objTimer != null)
		{
			_objTimer.SetActive(true);
		}

		if(_objClaim != null)
		{
			_objClaim.SetActive(false);
		}

		if(_objCantClaim != null)
		{
			_objCantClaim.SetActive(false);
		}

		if(_objClaimEffects != null)
		{
			_objClaimEffects.SetActive(false);
		}

		if(_anims != null)
		{
			_anims[NAME_ANIM_ARRIVE].normalizedTime = 0.0f;

			_anims.Stop(NAME_ANIM_ARRIVE);
			_anims.Rewind(NAME_ANIM_ARRIVE);
			_anims.Play(NAME_ANIM_ARRIVE);
		}

		_pause = 0.0f;
	}

	void OnCountDownFinished()
	{
		if(_objRoot != null)
		{
			_objRoot.SetActive(true);
		}

		if(_objTimer != null)
		{
			_objTimer.SetActive(false);
		}

		if(_objClaim != null)
		{
			_objClaim.SetActive(true);
		}

		if (_objCantClaim != null)
		{
			_objCantClaim.SetActive(false);
		}
		
		if(_objClaimEffects != null)
		{
			_objClaimEffects.SetActive(true);
		}

		_anims?.Stop(NAME_ANIM_AVAILABLE);
		_anims?.Rewind(NAME_ANIM_AVAILABLE);
		_anims?.Play(NAME_ANIM_AVAILABLE);

		if(_pfxAvailable != null)
		{
			for(int i = 0; i < _pfxAvailable.Length; i += 1)
			{
				if(_pfxAvailable[i] != null)
				{
					_pfxAvailable[i].Play();
				}
			}
		}

		// Makes Update show the root immediately, without passing the rising edge that spawns the
		// reward effect.
		_pause = 1.0f;
	}

	public void OnApplicationPause(bool pause)
	{
		if(pause)
		{
			_disableCountdownEffect = true;
		}
	}
}
