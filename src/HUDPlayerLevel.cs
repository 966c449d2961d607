/*
 * Mirrors the player's level and XP progress from ControllerPlayerLevel into the HUD each frame,
 * redrawing only the parts whose values changed. It also matches its own active state to
 * GameData's player-level feature flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class HUDPlayerLevel : MonoBehaviour 
{
    [SerializeField]
    private Slider _slider;
    [SerializeField]
    private TMP_Text _levelText;
    [SerializeField]
    private TMP_Text _xpText;
    [SerializeField]
    private GameObject _levelBG;

    /// <summary>
    /// int.MinValue never matches a real reading, so the first Update always draws the level and
    /// XP.
    /// </summary>
    private int _xpProgress = int.MinValue;
    private int _xpForLevel = int.MinValue;
    private int _playerLevelNumber = int.MinValue;

	public void Update() 
    {
        if ( gameObject.activeInHierarchy != GameData._pInstance._pUsePlayerLevelFeature )
        {
            gameObject.SetActive ( GameData._pInstance._pUsePlayerLevelFeature );
        }

        if ( _playerLevelNumber != ControllerPlayerLevel._pInstance._pPlayerLevelNumber )
        {
            _playerLevelNumber = ControllerPlayerLevel._pInstance._pPlayerLevelNumber;
            // A level of 0 or below hides the level background here, and the XP text and slider
            // below.
            if ( _playerLevelNumber > 0 )
            {
                _levelText.text = _playerLevelNumber.ToString();
                _levelBG.SetActive(true);
            }
            else
            {
                _levelBG.SetActive(false);
            }
        }

        if ( ( _xpProgress != ControllerPlayerLevel._pInstance._pXPProgressForLevel ) || ( _xpForLevel != ControllerPlayerLevel._pInstance._pTotalXPToCompleteLevel ) )
        {
            _xpProgress = ControllerPlayerLevel._pInstance._pXPProgressForLevel;
            _xpForLevel = ControllerPlayerLevel._pInstance._pTotalXPToCompleteLevel;

            if ( _playerLevelNumber <= 0 )
            {
                _xpText.enabled = false;
                _slider.gameObject.SetActive ( false );
            }
            else
            {
                _xpText.enabled = true;
                _slider.gameObject.SetActive ( true );
                _xpText.text = _xpProgress.ToString() + "/" + _xpForLevel.ToString();
            }
            // The slider fill is progress over total; for example, 30 of 120 XP gives 0.25. It is
            // set even while the slider is hidden.
            _slider.value = ( (float)_xpProgress / (float)_xpForLevel );
        }
	}
}
