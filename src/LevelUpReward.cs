/*
 * Shows one reward entry on the level-up screen, taking its icon and name from Screen_LevelUp.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/*
================================================================================================
LevelUpReward
================================================================================================
*/
public class LevelUpReward : MonoBehaviour
{
	[SerializeField]
	private Image _icon;
    [SerializeField]
    private TMP_Text _multipleText;
    [SerializeField]
    private TMP_Text _labelText;
    
    /// <summary>
    /// Returns whether the entry is shown: false, with the object hidden, for a NONE reward, and
    /// true otherwise.
    /// </summary>
    public bool Setup ( PlayerLevel.Reward reward )
    {
    	if(reward._reward == PlayerLevel.eReward.NONE)
    	{
    		// don't show this one if there is no reward
    		gameObject.SetActive(false);
    		return false;
    	}
 		
        gameObject.SetActive(true);
        
    	_icon.sprite = Screen_LevelUp._pInstance.RewardTypeToSprite(reward._reward);

        _labelText.text = Screen_LevelUp._pInstance.RewardNameToString(reward._reward);

        // The multiplier appears only for counts above 1; for example, 3 shows "x3" and a count of
        // 1 shows none.
        _multipleText.gameObject.SetActive(reward._count>1);
        if ( reward._count > 1 )
        {
            _multipleText.text = "x" + reward._count.ToString();
        }
        return true;
    }

}
