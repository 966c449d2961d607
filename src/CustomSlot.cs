/*
 * Drives one hat button on the customise screen. SetUp fills the icon and the lock, new, premium
 * and selected markers from a Hat. OnPressed equips or removes the hat on OmNom and updates
 * Screen_Customise, and Refresh re-applies the selected markers after the current hat changes.
 */
using UnityEngine;
using UnityEngine.UI;


public class CustomSlot : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "[CustomSlot] ";


	public bool _isNew;
	public bool _isLocked;

	[SerializeField] private GameObject _locked;
	[SerializeField] private GameObject _lockedPremium;
	[SerializeField] private GameObject _new;
	[SerializeField] private GameObject[] _selected;
	[SerializeField] private GameObject[] _selectedPremium;
	[SerializeField] private Image _hatIcon;
	[SerializeField] private GameObject _remove;
	[SerializeField] private Animation _animation;
	[SerializeField] private GameObject _premium;
	[SerializeField] private GameObject _premiumSelected;

	private Hat.eHatType _type;
	private Hat _hat;
	private bool _isRemove;

	// Called by button in Editor
	public void OnPressed()
	{
		// A locked hat is only previewed on the customise screen, passing true. None of the press
		// feedback or equipping below runs.
		if(_isLocked)
		{
			Screen_Customise._pInstance.SetUIHat(_hat, true);
			return;
		}

		if(_animation != null)
		{
			// Rewind restarts the press animation from its first frame, even if it is still
			// playing.
			_animation.Rewind();
			_animation.Play();
		}

		HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);

		if(_isRemove)
		{
			OmNomController._pInstance?.RemoveHat();

			if (Screen_Customise._pInstance != null)
				Screen_Customise._pInstance.ClearUI();
		}
		else
		{
			OmNomController._pInstance?.SetHat(_type);

			if (Screen_Customise._pInstance != null)
				Screen_Customise._pInstance.SetUIHat(_hat);
		}
	}

    public void SetUp(Hat hat = null, bool isRemove = false)
	{
		// A null hat leaves the stored hat, type and flags in place, so SetUp can be called again
		// to redraw.
		if(hat != null)
		{
			_isLocked = !hat._pIsUnlocked;
			_type = hat._pType;
			_hat = hat;
			_isNew = hat._pIsNew;
		}

		_isRemove = isRemove;

		if(_isRemove)
		{
			// The remove slot shows only its remove marker and returns before any hat visuals are
			// set.
			_remove.SetActive(true);
			return;
        }
		else if(_hat != null)
		{
			if(_hatIcon != null)
			{
				_hatIcon.gameObject.SetActive(true);
				_hatIcon.sprite = _hat._pSprite;
			}
			if(_locked != null && _lockedPremium != null)
			{
				if(_hat._pIsPremium)
				{
					_lockedPremium.SetActive(!_hat._pIsUnlocked);
				}
				else
				{
					_locked.SetActive(!_hat._pIsUnlocked);
				}
			}

			if(_new != null)
			{
				_new.SetActive(_isNew);
				// Clearing the flag on the hat means the badge shows this time but not the next
				// time a slot is set up with the same hat. _isNew keeps the value read at setup.
				_hat._pIsNew = false;
			}

			if(_premium != null)
			{
				_premium.SetActive(_hat._pIsPremium);
			}

			if(_selected != null && _selectedPremium != null)
			{
				if(_hat._pIsPremium)
				{
					foreach(GameObject go in _selectedPremium)
					{
						go.SetActive(_hat._pIsCurrent);
					}
				} 
				else
                {
					foreach(GameObject go in _selected)
					{
						go.SetActive(_hat._pIsCurrent);
					}
				}
				
				// When this slot holds the equipped hat, it also fills the customise screen's hat
				// display.
				if(_hat._pIsCurrent)
				{
					Screen_Customise._pInstance.SetUIHat(_hat);
				}
			}
		}
    }

	public void Refresh()
	{
		if(_hat == null)
			return;

		// Only the marker set that matches the hat's premium flag is updated, as in SetUp.
		if(_selected != null && !_hat._pIsPremium)
		{
			foreach(GameObject go in _selected)
			{
				go.SetActive(_hat._pIsCurrent);
			}
		}
		if(_selectedPremium != null && _hat._pIsPremium)
		{
			foreach(GameObject go in _selectedPremium)
			{
				go.SetActive(_hat._pIsCurrent);
			}
		}
    }
}
