using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The nursery location's screen: the way back to the forest (the merge game) and to the hatchery, the
/// notice shown when a nomball of the nursery grows a level, and gems to finish a nomball's evolution.
/// </summary>
public class ScreenNursery : ScreenBaseProject
{
	private const string DEBUG_LOG_PREFIX = "[ScreenNursery] ";

	private static ScreenNursery _instance;

	public static ScreenNursery _pInstance
	{
		get { return _instance; }
	}

	[SerializeField]
	private CanvasGroup _canvasGroup = null;
	[SerializeField]
	private GameObject _upgradeNotice = null;
	[SerializeField]
	private TextMeshProUGUI _upgradeLevelText = null;
	[SerializeField]
	private Animation _upgradeNoticeAnim = null;
	[SerializeField]
	private Animation _animBtnForest = null;
	[SerializeField]
	private Animation _animBtnHatchery = null;
	/// <summary>Shown while a nomball of the nursery is not ready to evolve; its text is the gem price.</summary>
	[SerializeField]
	private Button _btnFinishEvolution = null;
	[SerializeField]
	private TextMeshProUGUI _txtFinishEvolutionCost = null;

	/// <summary>Seconds the level-up notice stays up.</summary>
	[SerializeField]
	private float _upgradeNoticeTime = 2.0f;

	private float _screenAlpha;
	private float _upgradeNoticeTimer;
	private List<NomballInventory> _nomballs = new List<NomballInventory>();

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

	public override void OnNewScreensRegistered()
	{
		base.OnNewScreensRegistered();

		AddLayer(ScreenLayerFtue2._pInstance);
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		_screenAlpha = 0.0f;
		_upgradeNoticeTimer = 0.0f;
		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = 0.0f;
		}
		if (_upgradeNotice != null)
		{
			_upgradeNotice.SetActive(false);
		}
	}

	protected override void Update()
	{
		base.Update();

		_screenAlpha = Mathf.Clamp01(_screenAlpha + Time.deltaTime * 4.0f);
		if (_canvasGroup != null)
		{
			_canvasGroup.alpha = _screenAlpha;
		}

		if (_upgradeNoticeTimer > 0.0f)
		{
			_upgradeNoticeTimer -= Time.deltaTime;
			if (_upgradeNoticeTimer <= 0.0f && _upgradeNotice != null)
			{
				_upgradeNotice.SetActive(false);
			}
		}

		NomballInventory toFinish = GetNomballToFinish();
		if (_btnFinishEvolution != null && _btnFinishEvolution.gameObject.activeSelf != (toFinish != null))
		{
			_btnFinishEvolution.gameObject.SetActive(toFinish != null);
		}
		if (toFinish != null)
		{
			ulong cost = (ulong)toFinish.CalculateCostToFinishUpgradeProgress();
			_txtFinishEvolutionCost?.SetText(cost.ToString("N0"));
			// Short of gems the button leads to the gem offer only where the premium shop is open, as the hatchery's does.
			if (_btnFinishEvolution != null)
			{
				_btnFinishEvolution.interactable = ControllerCurrency._pGems >= cost || GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM);
			}
		}
	}

	/// <summary>The back button leads to the forest, as the forest button does.</summary>
	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
		if (isHandled)
		{
			return;
		}

		OnBtnForest();
		isHandled = true;
	}

	/// <summary>A nomball's level was set: when it is evolving, the notice shows its new level.</summary>
	public void OnNomBallUpgraded(int idActor)
	{
		ActorLogicNomball nomball = null;
		if (!ActorDataNomball.FindActorLogicNomball(idActor, ref nomball) || nomball == null)
		{
			Debug.LogWarning(DEBUG_LOG_PREFIX + "OnNomBallUpgraded: no nomball " + idActor);
			return;
		}
		if (!nomball._pIsEvolving)
		{
			return;
		}

		Debug.Log(DEBUG_LOG_PREFIX + "Nomball " + nomball._pIndexNomball + " upgraded to level " + nomball._pLevel);

		if (_upgradeLevelText != null)
		{
			_upgradeLevelText.text = nomball._pLevel.ToString();
		}
		if (_upgradeNotice != null)
		{
			_upgradeNotice.SetActive(true);
		}
		if (_upgradeNoticeAnim != null)
		{
			_upgradeNoticeAnim.Rewind();
			_upgradeNoticeAnim.Play();
		}
		_upgradeNoticeTimer = _upgradeNoticeTime;
	}

	/// <summary>
	/// Back to the forest. While the nursery tutorial is the current step, leaving waits for its forest prompt.
	/// </summary>
	public void OnBtnForest()
	{
		if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.NURSERY)
		{
			FtueModNursery mod = ControllerFtue._pInstance._pCurrentMod as FtueModNursery;

			if (mod != null && !mod._pCanLeaveNursery)
			{
				return;
			}
		}

		PlayButtonAnimation(_animBtnForest);
		PlaySelectSound();

		ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.MERGE_GAME, () => ControllerEarningsPerSecond.OnExitNursery());
	}

	public void OnBtnHatchery()
	{
		if (ControllerFtue._pFtueActive)
		{
			return;
		}

		PlayButtonAnimation(_animBtnHatchery);
		PlaySelectSound();

		ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.HATCHERY);
	}

	/// <summary>Gems finish the evolution of the nomball nearest to it, which then evolves in the parade.</summary>
	public void OnBtnFinishEvolution()
	{
		NomballInventory nomball = GetNomballToFinish();
		if (ControllerFtue._pFtueActive || nomball == null)
		{
			return;
		}

		ulong cost = (ulong)nomball.CalculateCostToFinishUpgradeProgress();
		if (!Screen_GemPurchasePopup.CheckIfCanAffordGemPurchase(cost))
		{
			AnalyticsManager.OnGemsLacking((int)cost, eEventReasonCurrencyHardSpend.NOMBALL_EVOLVE_SPEEDUP);
			return;
		}

		ControllerCurrency.GemsRemove(cost, eEventReasonCurrencyHardSpend.NOMBALL_EVOLVE_SPEEDUP);
		nomball.FinishUpgradeProgress();
		PlaySelectSound();
	}

	/// <summary>Of the nomballs in the nursery not ready to evolve, the one nearest to it; null when there is none.</summary>
	private NomballInventory GetNomballToFinish()
	{
		_nomballs.Clear();
		ControllerNomballs._pInstance?.GetInstantiationList(ref _nomballs);

		NomballInventory nearest = null;
		foreach (NomballInventory nomball in _nomballs)
		{
			if (nomball._actorNomball != null && nomball._data != null && !nomball._pReadyForUpgrade
				&& (nearest == null || nomball._pUpgradeProgressNormalised > nearest._pUpgradeProgressNormalised))
			{
				nearest = nomball;
			}
		}
		return nearest;
	}

	private void PlaySelectSound()
	{
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}
	}
}
