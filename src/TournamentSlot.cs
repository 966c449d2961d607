/*
 * Fills one leaderboard row. It shows a medal graphic for places 1 to 3 or a numbered badge for
 * any other place. It switches between player and regular styling. It then writes the name and the
 * earnings into the text pair that matches the styling, giving formatted gold followed by the
 * localised TOURNAMENT_SEC string.
 */
using TMPro;

using UnityEngine;

public class TournamentSlot : MonoBehaviour
{
    private const string DEBUG_LOG_PREFIX = "TournamentSlot - ";
	[SerializeField]
	private GameObject _gameObject1st;
	[SerializeField]
	private GameObject _gameObject2nd;
	[SerializeField]
	private GameObject _gameObject3rd;
	[SerializeField]
	private GameObject _gameObjectOtherPosition;
	[SerializeField]
	private GameObject _gameObjectRegularBg;
	[SerializeField]
	private GameObject _gameObjectPlayerBg;

	[SerializeField]
	private TextMeshProUGUI _textOtherPosition;
	[SerializeField]
	private TextMeshProUGUI _textNameRegular;
	[SerializeField]
	private TextMeshProUGUI _textEarningsRegular;
	[SerializeField]
	private TextMeshProUGUI _textNamePlayer;
	[SerializeField]
	private TextMeshProUGUI _textEarningsPlayer;

    // Use this for initialization
    void Start ()
    {
		
	}

	void Awake()
	{
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

	/// <summary>
	/// Returns without changing anything if GameData is missing. Any position other than 1 to 3,
	/// including 0 or negative values, takes the last branch; for example, 7 shows the
	/// other-position object. The position text is written in every case.
	/// </summary>
	public void PopulateSlot(int position, string playerName, bool isPlayer, double gold)
	{
		if (GameData._pInstance == null)
		{
			return;
		}

		if (position == 1)
		{
			_gameObject1st?.SetActive(true);
			_gameObject2nd?.SetActive(false);
			_gameObject3rd?.SetActive(false);
			_gameObjectOtherPosition?.SetActive(false);
		}
		else if (position == 2)
		{
			_gameObject1st?.SetActive(false);
			_gameObject2nd?.SetActive(true);
			_gameObject3rd?.SetActive(false);
			_gameObjectOtherPosition?.SetActive(false);
		}
		else if (position == 3)
		{
			_gameObject1st?.SetActive(false);
			_gameObject2nd?.SetActive(false);
			_gameObject3rd?.SetActive(true);
			_gameObjectOtherPosition?.SetActive(false);
		}
		else
		{
			_gameObject1st?.SetActive(false);
			_gameObject2nd?.SetActive(false);
			_gameObject3rd?.SetActive(false);
			_gameObjectOtherPosition?.SetActive(true);
		}

		_textOtherPosition?.SetText(position.ToString());

		// Exactly one background ends up active, depending on isPlayer.
		_gameObjectPlayerBg?.SetActive(isPlayer);
		_gameObjectRegularBg?.SetActive(!isPlayer);

		if (isPlayer)
		{
			_textNamePlayer?.SetText(playerName);

			// Gold is formatted with the currency colour from GameData and then suffixed; the
			// other branch does the same for the regular text fields.
			string amountFormatted = GameDefines.GlobalDefines.DoubleToFormattedString(gold, GameData._pInstance._pCurrencyColour);

			_textEarningsPlayer?.SetText(amountFormatted + LocalisationFacade.Instance.GetString("TOURNAMENT_SEC"));
		}
		else
		{
			_textNameRegular?.SetText(playerName);

			string amountFormatted = GameDefines.GlobalDefines.DoubleToFormattedString(gold, GameData._pInstance._pCurrencyColour);

			_textEarningsRegular?.SetText(amountFormatted + LocalisationFacade.Instance.GetString("TOURNAMENT_SEC"));
		}
	}
}
