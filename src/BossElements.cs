/*
 * Mirrors the boss controller on the stats panel each frame. While a boss is active, the name and
 * the normalised timer and health are copied into the text and sliders, and the canvas group fades
 * in. When no boss is active it fades out, and the panel object is active only while its alpha is
 * above zero.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BossElements : MonoBehaviour 
{
	public GameObject _gameObjectStats;
	public CanvasGroup _canvasGroupStats;
	public Slider _sliderTime;
	public Slider _sliderHealth;

	public TextMeshProUGUI _textStats;

	void Start()
	{
		if(_gameObjectStats != null)
		{
			_gameObjectStats.SetActive(false);
		}
	}

	// Update is called once per frame
	void Update () 
	{
		bool bossActive = ControllerBoss._pIsBossActive;

		if(bossActive == true)
		{
			if(_textStats != null)
			{
				if(_textStats.text != ControllerBoss._pBossName)
				{
					_textStats.text = ControllerBoss._pBossName;
				}
			}
		}

		if(_canvasGroupStats != null)
		{
			float targetAlpha = _canvasGroupStats.alpha;
			// Alpha moves 4 units per second toward 1 or 0 and is clamped, so a full fade takes
			// about 0.25 s.
			targetAlpha = Mathf.Clamp01(targetAlpha + ((bossActive == true) ? Time.deltaTime * 4.0f : Time.deltaTime * -4.0f));

			if(_canvasGroupStats.alpha != targetAlpha)
			{
				_canvasGroupStats.alpha = targetAlpha;
			}

			if(_gameObjectStats != null)
			{
				// The panel is disabled only once the fade has reached exactly 0.
				int canvasVisible = (targetAlpha == 0.0f) ? 0 : 1;

				if(canvasVisible == 1)
				{
					if(_gameObjectStats.activeSelf == false)
					{
						_gameObjectStats.SetActive(true);
					}
				}
				else
				{
					if(_gameObjectStats.activeSelf == true)
					{
						_gameObjectStats.SetActive(false);
					}
				}
			}
		}

		// While no boss is active the values are left untouched, so the fading panel keeps the
		// last name and values.
		if(bossActive == true)
		{
			if(_sliderTime != null)
			{
				if(_sliderTime.value != ControllerBoss._pBossTimerNormalised)
				{
					_sliderTime.value = ControllerBoss._pBossTimerNormalised;
				}
			}

			if(_sliderHealth != null)
			{
				if(_sliderHealth.value != ControllerBoss._pBossHealthNormalised)
				{
					_sliderHealth.value = ControllerBoss._pBossHealthNormalised;
				}
			}
		}
	}

	public void OnSummonBoss()
	{
	}
}
