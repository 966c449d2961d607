/*
 * Keeps the HUD gem counter in step with ControllerCurrency by polling each frame and pulses it
 * when the balance rises. It shows the gem-plus button only where in-app purchases are allowed,
 * and opens the premium shop when that button is pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class GemsDisplay : MonoBehaviour
{
	public TMPro.TextMeshProUGUI _txtGems;
	public UnityEngine.UI.Button _gemPurchaseButton;
	public Animation _animGemPulse;
	public Animation _animGemPlusButton;
	public ParticleSystem _fxGemPulse;

	/// <summary>
	/// Starts at 0, so the first frame with a positive balance also plays the collect pulse; for
	/// example 120 gems at load counts as a gain.
	/// </summary>
	private ulong _previousGems;

	void Awake()
	{
	}
	
	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
		if (_txtGems != null && _previousGems != ControllerCurrency._pGems)
		{
			_txtGems.text = ControllerCurrency._pGems.ToString();
			// A falling balance only refreshes the text; sound and pulse play only when it rises.
			if (_previousGems < ControllerCurrency._pGems)
			{
				OnGemCollected();
			}
			_previousGems = ControllerCurrency._pGems;
		}

		if(GameData._pInstance!=null)
		{
			if(_gemPurchaseButton!=null)
			{
				// The button shows only when IAP is enabled, the premium shop feature is permitted
				// and the player is in the merge game location.
				bool iapAllowed = GameData._pInstance._pAllowInAppPurchases
					&& GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM)
					&& ControllerLocation._pLocationCurrent == ControllerLocation.eLocation.MERGE_GAME;

				if(_gemPurchaseButton.gameObject.activeInHierarchy!=iapAllowed)
				{
					_gemPurchaseButton.gameObject.SetActive(iapAllowed);
				}
			}
		}
	}

	void OnDestroy()
	{
	}

	public void OnBtnGemPlusPurchase()
	{
		if(!GameFeaturePermissions.CheckPermission( eFeature.SHOP_PREMIUM ))
		{
			return;
		}

		if(ControllerFtue._pFtueActive)
		{
			return;
		}

		if(Screen_PremiumShop._pInstance==null)
		{
			return;
		}

		if(Screen_PremiumShop._pInstance._pIsShowing)
		{
			return;
		}
		
		if(_animGemPlusButton!=null)
		{
			_animGemPlusButton.Play();
		}

		// Snaps the shop to its first element before it opens.
		if(Screen_PremiumShop._OnSnapToElementIndex!=null)
		{
			Screen_PremiumShop._OnSnapToElementIndex(0);
		}

		Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_PremiumShop._pInstance, null, null);
		
		if(SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}
		
		HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
	}

	private void OnGemCollected()
	{
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiCollectGem");
		}
		
		if (_animGemPulse != null)
		{ 
			_animGemPulse.Play();
		}

		if (_fxGemPulse != null)
		{
			_fxGemPulse.Play(true);
			_fxGemPulse.gameObject.SetActive(true);
		}
	}
}
