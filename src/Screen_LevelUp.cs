using System.Linq;
using UnityEngine;
using TMPro;

/// <summary>
/// Popup for a new player level: the level reached and the rewards it brings (its reward slots, and the gems
/// every level gives). ControllerPlayerLevel hands it the level's display request before opening it; the reward
/// rows ask it for each reward's icon and name.
/// </summary>
public class Screen_LevelUp : ScreenFadingPopup
{
	/// <summary>Key of a reward's name is this prefix and the reward (e.g. "LEVEL_UP_REWARD_GEMS").</summary>
	private const string REWARD_NAME_NODE_PREFIX = "LEVEL_UP_REWARD_";

	private static Screen_LevelUp _instance;

	public static Screen_LevelUp _pInstance
	{
		get { return _instance; }
	}

	[SerializeField]
	private TextMeshProUGUI _levelText = null;
	/// <summary>One row per reward slot of the level.</summary>
	[SerializeField]
	private LevelUpReward[] _rewardRows = null;
	/// <summary>Row of the gems every level gives.</summary>
	[SerializeField]
	private LevelUpReward _gemsRow = null;
	/// <summary>Icon of each reward, indexed by PlayerLevel.eReward.</summary>
	[SerializeField]
	private Sprite[] _rewardSprites = null;
	[SerializeField]
	private Animation _animation = null;
	[SerializeField]
	private Animation _btnContinueAnim = null;

	/// <summary>The level to show next time the popup opens.</summary>
	public LevelUpDisplayRequest _pNextDisplayData { get; set; }

	protected override void Awake()
	{
		base.Awake();
		_instance = this;
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	public Sprite RewardTypeToSprite(PlayerLevel.eReward reward)
	{
		int index = (int)reward;
		return _rewardSprites != null && index >= 0 && index < _rewardSprites.Length ? _rewardSprites[index] : null;
	}

	public string RewardNameToString(PlayerLevel.eReward reward)
	{
		return LocalisationFacade.Instance.GetString(REWARD_NAME_NODE_PREFIX + reward);
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		ShowLevel(_pNextDisplayData);

		if (_animation != null)
		{
			_animation.Rewind();
			_animation.Play();
		}

		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}
	}

	private void ShowLevel(LevelUpDisplayRequest request)
	{
		if (request == null)
		{
			return;
		}

		if (_levelText != null)
		{
			_levelText.text = request._level.ToString();
		}

		if (_rewardRows == null || _rewardRows.Length == 0)
		{
			// Rows not set in the scene: the reward rows under the popup, the gems row aside.
			_rewardRows = GetComponentsInChildren<LevelUpReward>(true).Where(row => row != _gemsRow).ToArray();
		}

		PlayerLevel.Reward[] rewards = { request._data._reward1, request._data._reward2, request._data._reward3 };
		if (_rewardRows != null)
		{
			for (int i = 0; i < _rewardRows.Length; i++)
			{
				if (_rewardRows[i] == null)
				{
					continue;
				}

				if (i < rewards.Length)
				{
					_rewardRows[i].Setup(rewards[i]);
				}
				else
				{
					_rewardRows[i].gameObject.SetActive(false);
				}
			}
		}

		if (_gemsRow != null)
		{
			PlayerLevel.Reward gems = PlayerLevel.Reward.Null();
			if (request._data._gems > 0)
			{
				gems._reward = PlayerLevel.eReward.GEMS;
				gems._count = request._data._gems;
			}
			_gemsRow.Setup(gems);
		}
	}

	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
		if (isHandled)
		{
			return;
		}

		isHandled = true;
		BtnContinue();
	}

	public void BtnContinue()
	{
		if (_pIsExiting)
		{
			return;
		}

		Exit(PlayButtonAnimation(_btnContinueAnim));
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}
	}
}
