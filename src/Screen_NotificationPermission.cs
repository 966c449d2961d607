/*
 * A notification-permission prompt with two states. The first state shows sprite 0, text 0 and the
 * Yes and No buttons. After No, it shows sprite 1, text 1 and a Continue button. Yes records the
 * permission through ControllerPermission. Continue closes the screen without recording anything.
 * Both clear _showScreen, and Update then fades the container out and ends the flow.
 */
using UnityEngine;
using UnityEngine.UI;

public class Screen_NotificationPermission : ScreenBaseProject<Screen_NotificationPermission>
{
	[SerializeField]
	private Image _omnomImage;

	[SerializeField]
	private Sprite[] _omnomSprites;

	[SerializeField]
	private GameObject[] _contentTextElements;

	[SerializeField]
	private GameObject _buttonNo;

	[SerializeField]
	private GameObject _buttonYes;

	[SerializeField]
	private GameObject _buttonContinue;

	[SerializeField]
	private CanvasGroup _containerCanvasGroup;

	private bool _showScreen;

	private const string DEBUG_LOG_PREFIX = "[Screen_NotificationPermission] ";

	protected override void OnShowScreen()
	{
		base.OnShowScreen();
		// The layout is reset to the question state each show, but only when every reference is
		// assigned.
		if (IsScreenValid())
		{
			_omnomImage.sprite = _omnomSprites[0];
			_contentTextElements[0].SetActive(value: true);
			_contentTextElements[1].SetActive(value: false);
			_buttonNo.SetActive(value: true);
			_buttonYes.SetActive(value: true);
			_buttonContinue.SetActive(value: false);
		}
		_containerCanvasGroup.alpha = 0f;
		_showScreen = true;
	}

	protected override void Update()
	{
		base.Update();
		if ((bool)_containerCanvasGroup)
		{
			if (_showScreen)
			{
				_containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 1f, 4f * Time.deltaTime);
			}
			else
			{
				_containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 0f, 4f * Time.deltaTime);
				if (MathProject.Approximately(_containerCanvasGroup.alpha, 0f))
				{
					EndFlow();
				}
			}
		}
	}

	public void BtnOnYesPressed()
	{
		if (_showScreen)
		{
			// With no ControllerPermission instance nothing is recorded, but the screen still
			// closes.
			MirevexMonoSingleton<ControllerPermission>._pInstance?.SetPermission(hasPermission: true);
			_showScreen = false;
		}
	}

	/// <summary>
	/// No neither closes the screen nor records a choice. It only swaps to the second state.
	/// </summary>
	public void BtnOnNoPressed()
	{
		if (IsScreenValid())
		{
			_omnomImage.sprite = _omnomSprites[1];
			_contentTextElements[0].SetActive(value: false);
			_contentTextElements[1].SetActive(value: true);
			_buttonNo.SetActive(value: false);
			_buttonYes.SetActive(value: false);
			_buttonContinue.SetActive(value: true);
		}
	}

	public void BtnOnContinuePressed()
	{
		if (_showScreen)
		{
			_showScreen = false;
		}
	}

	/// <summary>
	/// Returns false if any reference is unassigned or if either array has fewer than two entries.
	/// Indices 0 and 1 are used directly.
	/// </summary>
	private bool IsScreenValid()
	{
		bool flag = true;
		if (_omnomImage == null)
		{
			flag = false;
		}
		if (_omnomSprites == null)
		{
			flag = false;
		}
		if (_omnomSprites.Length < 2)
		{
			flag = false;
		}
		if (_contentTextElements == null)
		{
			flag = false;
		}
		if (_contentTextElements.Length < 2)
		{
			flag = false;
		}
		if (_buttonNo == null)
		{
			flag = false;
		}
		if (_buttonYes == null)
		{
			flag = false;
		}
		if (_buttonContinue == null)
		{
			flag = false;
		}
		if (_containerCanvasGroup == null)
		{
			flag = false;
		}
		return flag;
	}
}
