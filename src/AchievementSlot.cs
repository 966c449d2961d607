/*
 * Drives one row of the achievements list, or of the daily-missions list when _pIsDaily is set.
 * Each frame, Update looks up the entry by _index from the matching source. It then refreshes the
 * reward icon and amount, the claim button and its label, the localised description, the progress
 * bar and text, and a cosine pulse on the claim area. OnBtnClaim locks the button and passes the
 * reward type and amount to the achievements screen. AwardClaim marks the entry claimed, credits
 * the currency and calls InitClaim, which starts a timed burst of flying reward icons that Update
 * spawns one at a time. When the burst ends, an achievement row shrinks away.
 */
using System;
using GameSparks.Api.Messages;
using GameSparks.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class AchievementSlot : MonoBehaviour 
{
	//
	// Consts
	//
	private const string DEBUG_LOG_PREFIX = "AchievementSlot - ";
	//
	// Variables
	//
	public Transform _descriptionTransform;
	public TextMeshProUGUI _descriptionText;
	public Transform _progressTransform;
	public Slider _progressSlider;
	public TextMeshProUGUI _progressText;
	public Transform _rewardTransform;
	public Image _rewardImage;
	public Button _rewardButton;
	public TextMeshProUGUI _rewardText;
	public Transform _claimTransform;
	public Button _claimButton;
	public TextMeshProUGUI _claimText;
	
	[SerializeField]
	private GameObject[] _rewardElements;
	private Camera _uiCamera;
	private int _index;
	/// <summary>
	/// Selects the data source. When true, _index is also cast to a daily-mission type.
	/// </summary>
	private bool _isDaily = false;
	private float _pulseTimer = 0.0f;
	/// <summary>
	/// Row scale factor and height factor. Start sets it to 1, and it falls to 0 once the claim
	/// burst of a non-daily row has finished.
	/// </summary>
	private float _size = 0.0f;
	private bool _scaleDown;
	/// <summary>
	/// Set by OnBtnClaim for non-daily rows only, and drives _claimButtonBaseScale toward 0.
	/// </summary>
	private bool _shrinkClaimButton = false;
	private float _claimButtonBaseScale;
	/// <summary>
	/// The claim burst state is the icon type, the number of icons still to spawn and the countdown
	/// to the next spawn. InitClaim sets it and Update consumes it.
	/// </summary>
	private ScreenInRoom.eUIRewardType _claimType;
	private int _claimCount;
	private float _claimTimer;
	private bool _claimReward = false;
	/// <summary>
	/// Set on the first accepted click. No shown code clears it except Start, so the button stays
	/// disabled even before the controllers report the entry as claimed.
	/// </summary>
	private bool _claimClicked = false;
	/// <summary>
	/// Re-read from the controllers on every Update that finds an entry.
	/// </summary>
	private bool _complete = false;
	private bool _claimed = false;
	//
	// Accessors
	//
	public int _pIndex
	{ 
		get { return _index; }
		set { _index = value; }
	}

	public bool _pIsDaily
	{ 
		get { return _isDaily; }
		set { _isDaily = value; }
	}

	public bool _pClaimable
	{
		// True only for a complete entry that is neither claimed nor already clicked.
		get { return(_complete && !_claimed && !_claimClicked);}
	}

	//
	// Events
	//
	public static System.Action _OnClaimPressed;
	/// <summary>
	/// Fallback labels, used when localisation returns null or an empty string.
	/// </summary>
	static string _stringClaim = "Claim!";
	static string _stringClaimed = "Claimed";
	static string _stringComplete = "COMPLETE!";
	//
	// Unity Functions
	//
	private void Start()
	{
		// no interact on the reward thing, shouldn't have been a button in there
		if (_rewardButton != null)
		{
			_rewardButton.interactable = false;
		}
		
		_pulseTimer = 0.0f;
		// A _size of 1 gives full scale and a preferred height of 200.
		_size = 1.0f;
		_scaleDown = false;
		_shrinkClaimButton = false;
		_claimButtonBaseScale = 1.0f;
		_claimReward = false;
		_claimClicked = false;
	}
	
	private void Awake()
	{
	}
	
	private void Update()
	{
		// Update does nothing until all four singletons exist, so neither the claim burst nor the
		// row refresh runs before then.
		if (null == GameData._pInstance || null == ScreenAchievements._pInstance || null == ControllerAchievements._pInstance ||
		    null == ControllerDailyMissions._pInstance)
		{
			return;
		}
		if (_claimReward)
		{
			// The countdown is clamped at zero. Because InitClaim leaves it at 0, the first icon
			// spawns on the very next frame.
			_claimTimer = MathProject.Max(_claimTimer -Time.deltaTime, 0.0f);
			if (_claimTimer <= 0.0f)
			{
				if (ScreenInRoom._pInstance != null)
				{
					// Each flying icon starts at the reward image's screen position, found with
					// the achievements screen's UI camera.
					Vector2 pos = RectTransformUtility.WorldToScreenPoint(ScreenAchievements._pInstance._pUiCamera, 
					                                                      _rewardImage.transform.position);
					ScreenInRoom._pInstance.CreateUIReward(pos, _claimType, ScreenInRoom.eUIRewardMovement.STRAIGHT);
				}
				// For a coin claim with _claimCount 10, ten icons spawn 0.07 s apart, with the
				// last about 0.63 s after the first.
				_claimCount--;
				if (_claimCount > 0)
				{
					// don't wait too long inbetween shooting rewars back to shop
					_claimTimer = 0.07f;
				}
				else
				{
					// Only the end of the burst starts the shrink. Daily rows never shrink,
					// because of the check below.
					_scaleDown     = true;
					_claimReward = false;
				}
			}
		}
		if (_scaleDown && _isDaily == false)
		{
			// At 4 per second, _size goes from 1 to 0 in about 0.25 s.
			_size = MathProject.Clamp01(_size -Time.deltaTime * 4.0f);
		}
		
		// now do the resize
		LayoutElement layout = GetComponent<LayoutElement>();
		if (layout != null)
		{
			// Height follows the scale so the list closes the gap. For example, a _size of 0.5
			// gives a height of 100.
			layout.preferredHeight = _size * 200.0f;
		}
		transform.localScale = new Vector3(_size, _size, _size);
		
		Achievement achievement = null;
		ControllerDailyMissions.eDmType missionType = (ControllerDailyMissions.eDmType)_index;
		if (_isDaily == false)
		{
			achievement = GameData._pInstance.GetAchievement(_index);
		}
		else
		{
			achievement = ControllerDailyMissions._pInstance.GetMission(missionType);
		}			
		// With no entry the frame ends here. The burst above still runs, but the display, pulse
		// and button shrink stop updating.
		if (achievement == null)
		{
			return;
		}
		Sprite rewardSprite = null;
		string rewardString = "";
		int count = 0;
		if (_isDaily == false)
		{
			_complete = ControllerAchievements._pInstance.GetAchievementComplete(_index);
			_claimed = ControllerAchievements._pInstance.GetAchievementClaimed(_index);
			count = ControllerAchievements._pInstance.GetAchievementCount(_index);
		}
		else
		{
			_complete = ControllerDailyMissions._pInstance.GetMissionComplete(missionType);
			_claimed = ControllerDailyMissions._pInstance.GetMissionClaimed(missionType);
			count = ControllerDailyMissions._pInstance.GetMissionProgressCount(missionType);
		}
		
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		if (canvasGroup != null)
		{
			// Claimed rows are drawn at half opacity.
			canvasGroup.alpha = (_claimed ? 0.5f : 1.0f);
		}
		
		// Coins take display precedence. Gems are shown otherwise, including when both amounts are
		// zero.
		if (achievement._pRewardCoins != 0)
		{
			rewardSprite = ScreenAchievements._pInstance._rewardCoin;
			string concantenatedString = string.Empty;
			concantenatedString = GameDefines.GlobalDefines.DoubleToFormattedString(achievement._pRewardCoins, GameData._pInstance._pCurrencyColour);
			// Falls back to the plain number when the formatter returns an empty string.
			rewardString = concantenatedString == string.Empty ? achievement._pRewardCoins.ToString() : concantenatedString;
		}
		else
		{
			rewardSprite = ScreenAchievements._pInstance._rewardGems;
			rewardString = achievement._pRewardGems.ToString();
		}
		
		// complete or progress
		if (_complete)
		{
			// The claim area is shown only for complete entries. The activeSelf checks avoid
			// repeating SetActive calls every frame.
			if (_claimTransform.gameObject.activeSelf == false)
			{
				_claimTransform.gameObject.SetActive(true);
			}
		}
		else
		if (_claimTransform.gameObject.activeSelf == true)
		{
			_claimTransform.gameObject.SetActive(false);
		}
		
		if (_rewardImage != null)
		{
			_rewardImage.sprite = rewardSprite;
		}
		if (_rewardText != null)
		{
			_rewardText.text = rewardString;
		}

		if (_claimButton != null)
		{
			// Enabled while the entry is complete and unclaimed, but a click keeps it disabled
			// regardless.
			_claimButton.interactable = (_complete && !_claimed);
			if (_claimClicked)
			{
				_claimButton.interactable = false;
			}
		}

		if (_claimText != null)
		{
			if (_claimed)
			{
				string text = LocalisationFacade.Instance?.GetString("ACHI_CLAIMED");
				if (!string.IsNullOrEmpty(text))
				{
					_claimText.text = text;
				}
				else
				{
					_claimText.text = _stringClaimed;
				}
			}
			else
			{
				string text = LocalisationFacade.Instance?.GetString("ACHI_CLAIM");
				if (!string.IsNullOrEmpty(text))
				{
					_claimText.text = text;
				}
				else
				{
					_claimText.text = _stringClaim;
				}
			}
		}
		
		if (_descriptionText != null)
		{
			// Listed types use a localised template whose "(A)" and "(B)" placeholders are filled
			// in, and fall back to the plain description. "(A)" takes _pTypeData for level and
			// "discover" entries and _pCount otherwise. NOM_GAINED_ANY_DM is split by its
			// description node, and any other node for that type goes to the final else.
			if (achievement._pType == Achievement.eAchievementType.NOM_GAINED_ANY_DM && achievement._pDescriptionNode == "ACHI_COLLECT_DESC")
			{
				string text = LocalisationFacade.Instance?.GetString(achievement._pDescriptionNode);
				if (!string.IsNullOrEmpty(text))
				{
					// For example, with _pCount 5 and _pTypeData 3, "(A)" becomes "5" and "(B)"
					// becomes "3".
					text = text.Replace("(A)", achievement._pCount.ToString());
					text = text.Replace("(B)", achievement._pTypeData.ToString());
					_descriptionText.text = text;
				}
				else
				{
					_descriptionText.text = achievement._pDescription;
				}
			}
			else if (achievement._pType == Achievement.eAchievementType.LEVEL_REACHED)
			{
				string text = LocalisationFacade.Instance?.GetString(achievement._pDescriptionNode);
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Replace("(A)", achievement._pTypeData.ToString());
					_descriptionText.text = text;
				}
				else
				{
					_descriptionText.text = achievement._pDescription;
				}
			}
			else if (achievement._pType == Achievement.eAchievementType.SPELLS_CAST_TOTAL_DM)
			{
				string text = LocalisationFacade.Instance?.GetString(achievement._pDescriptionNode);
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Replace("(A)", achievement._pCount.ToString());
					_descriptionText.text = text;
				}
				else
				{
					_descriptionText.text = achievement._pDescription;
				}
			}
			else if (achievement._pType == Achievement.eAchievementType.NOM_GAINED_ANY_DM && achievement._pDescriptionNode == "ACHI_DISCOVER_DESC")
			{
				string text = LocalisationFacade.Instance?.GetString(achievement._pDescriptionNode);
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Replace("(A)", achievement._pTypeData.ToString());
					_descriptionText.text = text;
				}
				else
				{
					_descriptionText.text = achievement._pDescription;
				}
			}
			else if (achievement._pType == Achievement.eAchievementType.GAME_TIME_DIE)
			{
				string text = LocalisationFacade.Instance?.GetString(achievement._pDescriptionNode);
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Replace("(A)", achievement._pCount.ToString());
					_descriptionText.text = text;
				}
				else
				{
					_descriptionText.text = achievement._pDescription;
				}
			}
			else if (achievement._pType == Achievement.eAchievementType.FRUIT_EATEN_DM)
			{
				string text = LocalisationFacade.Instance?.GetString(achievement._pDescriptionNode);
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Replace("(A)", achievement._pCount.ToString());
					_descriptionText.text = text;
				}
				else
				{
					_descriptionText.text = achievement._pDescription;
				}
			}
			else if (achievement._pType == Achievement.eAchievementType.NOM_GAINED_ANY_DM && achievement._pDescriptionNode == "ACHI_GAIN_DESC")
			{
				string text = LocalisationFacade.Instance?.GetString(achievement._pDescriptionNode);
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Replace("(A)", achievement._pCount.ToString());
					_descriptionText.text = text;
				}
				else
				{
					_descriptionText.text = achievement._pDescription;
				}
			}
			else if (achievement._pType == Achievement.eAchievementType.NOM_IN_PLAY_ANY_DM)
			{
				string text = LocalisationFacade.Instance?.GetString(achievement._pDescriptionNode);
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Replace("(A)", achievement._pCount.ToString());
					_descriptionText.text = text;
				}
				else
				{
					_descriptionText.text = achievement._pDescription;
				}
			}
			else if (achievement._pType == Achievement.eAchievementType.CHESTS_OPENED_DM)
			{
				string text = LocalisationFacade.Instance?.GetString(achievement._pDescriptionNode);
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Replace("(A)", achievement._pCount.ToString());
					_descriptionText.text = text;
				}
				else
				{
					_descriptionText.text = achievement._pDescription;
				}
			}
			else if (achievement._pType == Achievement.eAchievementType.NOM_PURCHASED_ANY_DM)
			{
				string text = LocalisationFacade.Instance?.GetString(achievement._pDescriptionNode);
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Replace("(A)", achievement._pCount.ToString());
					_descriptionText.text = text;
				}
				else
				{
					_descriptionText.text = achievement._pDescription;
				}
			}
			else
			{
				_descriptionText.text = achievement._pDescription;
			}
		}
		
		// The slider hides once the entry is complete. The progress container stays visible, but
		// its text is emptied below.
		bool showSlider = (_complete == false);
		bool showText = true;
		
		if (_progressSlider != null)
		{
			_progressSlider.gameObject.SetActive(showSlider);
			if (achievement._pType == Achievement.eAchievementType.LEVEL_REACHED)
			{
				// Level entries compare the current level with _pTypeData, so level 3 of 10 gives
				// 0.3. A requirement of zero yields 0 instead of dividing by zero.
				float current = ControllerLevel._pLevelCurrent;
				float required = achievement._pTypeData;
				_progressSlider.value = (required != 0) ? current / required : 0.0f;
			}
			else
			{
				float current = count;
				float required = achievement._pCount;
				_progressSlider.value = (required != 0) ? current / required : 0.0f;
			}
		}
		
		if (_progressTransform != null)
		{
			_progressTransform.gameObject.SetActive(showText);
		}
		
		if (_progressText != null)
		{
			if (_complete)
			{
				_progressText.text = string.Empty;
			}
			else
			{
				if (achievement._pType == Achievement.eAchievementType.LEVEL_REACHED)
				{
					_progressText.text = ControllerLevel._pLevelCurrent.ToString() + " / " + achievement._pTypeData.ToString();
				}
				else
				{
					_progressText.text = count.ToString() + " / " + achievement._pCount.ToString();
				}
			}
		}
		
		//
		// Pulsing
		//
		_pulseTimer = MathProject.Repeat(_pulseTimer +Time.deltaTime * 8.0f, 6.28318548f);
		float pulse = Mathf.Cos(_pulseTimer) + 1.0f;
		float scale = (_complete && !_claimed) ? pulse * 0.06f + 1.0f : 1.0f;
		// The base scale multiplies the pulse, so the shrink also scales down the pulsing.
		scale *= _claimButtonBaseScale;
		if (_claimTransform != null)
		{
			_claimTransform.localScale = new Vector3(scale, scale, 1.0f);
		}
		
		//
		// Shrink Claim Button
		//
		if (_shrinkClaimButton)
		{
			// Applied after this frame's scale has been set, so it shows on the next frame. It
			// reaches 0 in about 0.25 s.
			_claimButtonBaseScale = MathProject.Clamp01(_claimButtonBaseScale -Time.deltaTime * 4.0f);
		}
	}
	//
	// Scene Functions
	//
	public RectTransform GetRectTransForClaimButton()
	{
		if (_claimText != null)
		{
			// Returns the claim label's rect, or null when there is no label.
			return _claimText.GetComponent<RectTransform>();
		}
		return null;
	}		
	public void OnBtnClaim()
	{
		// Prevent user from claiming rewards when they don't have enough space
		if (ScreenAchievements._pInstance != null && ScreenAchievements._pInstance._pCanClaim == false)
		{
			return;
		}
		
		// Set before the lookup, so the button is disabled from the next Update onward.
		_claimClicked = true;
		if (_isDaily == false)
		{
			_shrinkClaimButton = true;
		}
		
		int rewardType = 0;
		double rewardCount = 0;
		Achievement achievement = null; 
		if (_isDaily)
		{
			if (ControllerDailyMissions._pInstance != null)
			{
				ControllerDailyMissions.eDmType missionType = (ControllerDailyMissions.eDmType)(_index);
				achievement = ControllerDailyMissions._pInstance.GetMission(missionType);
			}
		}
		else
		{
			// An achievement is looked up only when its controller reports it complete.
			if (ControllerAchievements._pInstance != null && GameData._pInstance != null && 
			    ControllerAchievements._pInstance.GetAchievementComplete(_index))
			{
				achievement = GameData._pInstance.GetAchievement(_index);
			}
		}
		
		// Gems override coins when both are positive. rewardType 0 means coins and 1 means gems.
		if (achievement._pRewardCoins > 0)
		{
			rewardType = 0;
			rewardCount = achievement._pRewardCoins;
		}
		
		if (achievement._pRewardGems > 0)
		{
			rewardType = 1;
			rewardCount = achievement._pRewardGems;
		}
		if (_OnClaimPressed != null)
		{
			_OnClaimPressed();
		}
		// The slot passes itself along with the chosen type and amount.
		ScreenAchievements._pInstance.ShowRewardScreen(this, rewardType, rewardCount);
	}
	public void AwardClaim()
	{
		if (_isDaily)
		{
			if (ControllerDailyMissions._pInstance != null)
			{
				ControllerDailyMissions.eDmType missionType = (ControllerDailyMissions.eDmType)(_index);
				// The daily path marks the mission claimed first, then credits both currencies
				// under the daily-mission reason, even when an amount is zero.
				ControllerDailyMissions._pInstance.SetMissionClaimed(missionType);
				
				// grab mission
				Achievement achievement = ControllerDailyMissions._pInstance.GetMission(missionType);
				if (achievement != null)
				{
					ControllerCurrency.CoinsAdd(achievement._pRewardCoins, eEventReasonCurrencySoftGain.DAILY_MISSION, eEventCurrencyType.FREE);
					ControllerCurrency.GemsAdd((ulong)achievement._pRewardGems, eEventReasonCurrencyHardGain.DAILY_MISSION, eEventCurrencyType.FREE);

					// fly reward home
					InitClaim(achievement);
				}
			}
		}
		else
		{
			// The achievement path needs both singletons and credits only a complete achievement.
			if (ControllerAchievements._pInstance == null || GameData._pInstance == null)
			{
				return;
			}
			if (ControllerAchievements._pInstance.GetAchievementComplete(_index))
			{
				ControllerAchievements._pInstance.SetAchievementClaimed(_index);
				
				// grab achievement
				Achievement achievement = GameData._pInstance.GetAchievement(_index);
				if (achievement != null)
				{
					ControllerCurrency.CoinsAdd((ulong)achievement._pRewardCoins, eEventReasonCurrencySoftGain.ACHIEVEMENT, eEventCurrencyType.FREE);
					ControllerCurrency.GemsAdd((ulong)achievement._pRewardGems, eEventReasonCurrencyHardGain.ACHIEVEMENT, eEventCurrencyType.FREE);

					InitClaim(achievement);
				}
			}
		}
	}
	private void InitClaim(Achievement achievement)
	{
		// Gems override coins when both are positive. Coins always fly as 10 icons, while gems fly
		// one per gem, so 25 gems give 25 icons about 1.7 s in total. If neither is positive, the
		// previous type and count are kept.
		if (achievement._pRewardCoins > 0)
		{
			_claimType = ScreenInRoom.eUIRewardType.COINS;
			_claimCount = 10;
		}
		if (achievement._pRewardGems > 0)
		{
			_claimType = ScreenInRoom.eUIRewardType.GEMS;
			_claimCount = achievement._pRewardGems;
		}
		// A zero timer makes Update spawn the first icon on the next frame.
		_claimTimer = 0.0f;
		_claimReward = true;
		
		// spawn a reward to grow and then head off to the UI
		if (ScreenInRoom._pInstance != null && ScreenAchievements._pInstance != null &&
		    _rewardImage != null)
		{
			Vector2 pos = RectTransformUtility.WorldToScreenPoint(ScreenAchievements._pInstance._pUiCamera, 
			                                                      _rewardImage.transform.position);
			// One growing effect spawns at the reward image before the stream of icons.
			ScreenInRoom._pInstance.CreateUIRewardFX(pos, _claimType, 0.5f);
		}
	}
	public void ResetVariables()
	{
	}
}
