using UnityEngine;
using TMPro;

/// <summary>
/// Banner laid over the HUD for a few seconds to announce a reward that has just started: double coins (the
/// speed boost or the coin spell) or fast gifts. Setting it up again while it shows swaps its content and
/// restarts its time. It slides in, stays, then fades and closes by itself.
/// </summary>
public class ScreenRewardBanner : ScreenBaseProject
{
	public enum eBannerType
	{
		COINS,
		FAST_GIFTS,
	}

	private static readonly string[] TITLE_NODES = { "REWARD_BANNER_COINS", "REWARD_BANNER_FAST_GIFTS" };

	private static ScreenRewardBanner _instance;

	public static ScreenRewardBanner _pInstance
	{
		get { return _instance; }
	}

	[SerializeField]
	private CanvasGroup _canvasGroup = null;
	[SerializeField]
	private TextMeshProUGUI _titleText = null;
	[SerializeField]
	private GameObject _iconCoins = null;
	[SerializeField]
	private GameObject _iconFastGifts = null;
	[SerializeField]
	private Animation _animation = null;
	/// <summary>Seconds the banner stays up once faded in.</summary>
	[SerializeField]
	private float _displayTime = 3.0f;

	private float _screenAlpha;
	private float _timeLeft;
	private bool _finished;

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

	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		_screenAlpha = 0.0f;
		_timeLeft = _displayTime;
		_finished = false;
		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = 0.0f;
		}

		if (_animation != null)
		{
			_animation.Rewind();
			_animation.Play();
		}
	}

	/// <summary>Shows what the banner announces and restarts its time.</summary>
	public void SetupRewardBanner(eBannerType bannerType)
	{
		_timeLeft = _displayTime;
		_finished = false;

		if (_titleText != null)
		{
			_titleText.text = LocalisationFacade.Instance.GetString(TITLE_NODES[(int)bannerType]);
		}
		if (_iconCoins != null)
		{
			_iconCoins.SetActive(bannerType == eBannerType.COINS);
		}
		if (_iconFastGifts != null)
		{
			_iconFastGifts.SetActive(bannerType == eBannerType.FAST_GIFTS);
		}
	}

	protected override void Update()
	{
		base.Update();

		if (_timeLeft > 0.0f)
		{
			_screenAlpha = Mathf.Clamp01(_screenAlpha + Time.deltaTime * 4.0f);
			if (_screenAlpha == 1.0f)
			{
				_timeLeft -= Time.deltaTime;
			}
		}
		else
		{
			_screenAlpha = Mathf.Clamp01(_screenAlpha - Time.deltaTime * 4.0f);
			if (_screenAlpha == 0.0f && !_finished)
			{
				_finished = true;
				EndFlow();
			}
		}

		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = _screenAlpha;
		}
	}
}
