/*
 * Shows the player's tournament finishing position and prize, fading the panel in on show and out
 * after Collect is pressed. Populate reads position and reward from TournamentManager to fill the
 * slot, prize object, text, sprite and value. OnBtnCollect hides the prize, then grants it through
 * CreateUIRewards, which reads the same data again and spawns flying reward icons on ScreenInRoom,
 * and finally starts a new tournament. Update keeps the glow and rays pulsing, and it calls
 * EndFlow once the fade-out reaches zero, after the close button's animation delay.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class Screen_TournamentResults : ScreenBaseProject
{
    private const string ANALYTICS_AD_PLACEMENT = "tournament_results";
    private const string ANALYTICS_AD_LOCATION = "main_screen";

    /// <summary>
    /// Overwritten by every instance in Awake and not cleared in this class.
    /// </summary>
    private static Screen_TournamentResults _instance;

    //##################################################
    // SERIALIZED FIELDS

    [SerializeField]
    private CanvasGroup _containerCanvasGroup;

    [SerializeField]
    private Animation _animationScreenIn;
    
    [SerializeField]
    private Animation _animationButtonClose;

    [SerializeField]
    private Transform _transformPinkGlow;

    [SerializeField]
    private TournamentSlot _tournamentSlot;
    
    [SerializeField]
    private Transform _rewardTransform;
    
    [SerializeField]
    private Transform _raysTransform;

    [SerializeField]
    private GameObject[] _prizeGameObject;

    [SerializeField]
    private Image _prizeImage;

    [SerializeField]
    private TextMeshProUGUI[] _prizePositionText;

    [SerializeField]
    private TextMeshProUGUI _prizeValueText;

    [SerializeField]
    private GameObject _prizeValueGameObject;

    [SerializeField]
    private Sprite[] _prizeSprite;

    [SerializeField]
    private string[] _positionStrings;

    /// <summary>
    /// Looked up by GameObject name in Awake; CreateUIRewards uses it to convert the reward
    /// anchor's world position to screen coordinates.
    /// </summary>
    private Camera _uiCamera;

    //##################################################
    // PRIVATE FIELDS
    
    private bool _showScreen;

    /// <summary>
    /// Seconds to wait after Collect before fading out, taken from the close button's animation
    /// length.
    /// </summary>
    private float _fadeDelay;

    //##################################################
    // PROPERTIES

    public static Screen_TournamentResults _pInstance
    {
        get { return Screen_TournamentResults._instance; }
    }

    //##################################################
    // PROTECED / MONOBEHAVIOUR METHODS

    protected override void Awake()
    {
        base.Awake();

        // ASSIGN

        _instance = this;

        _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        // RESET

        _showScreen = false;
    }

    /// <summary>
    /// While shown, fades the container toward 1 at 4 alpha per second; after Collect it waits out
    /// _fadeDelay, fades to 0 at the same rate and calls EndFlow once alpha is approximately zero.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        UpdateGlow();

        if (_containerCanvasGroup != null)
        {
            if (_showScreen)
            {
                _containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime);
            }
            else
            {
                _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);

                if (_fadeDelay == 0f)
                {
                    _containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime);

                    // MoveTowards lands exactly on its target, so this check passes on the frame
                    // alpha reaches 0.
                    if (MathProject.Approximately(_containerCanvasGroup.alpha, 0f))
                    {
                        EndFlow();
                    }
                }
            }
        }
    }

    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        // Set before Populate, so the collect button works as soon as the screen is shown, even
        // while the intro animation plays.
        _showScreen = true;

        // FADE IN
        
        if (_containerCanvasGroup != null)
        {
            _containerCanvasGroup.alpha = 0.0f;
        }
        
        // POPULATE
        
        Populate();
        
        if (_animationScreenIn != null)
        {
            _animationScreenIn.Play();
        }
    }

    protected override void OnExitScreen()
    {
        base.OnExitScreen();
    }

    //##################################################
    // CALLBACKS

    private void UpdateGlow()
    {
        // Time.time drives the sine, so glow and rays scale between 0.8 and 1.2 with a period of
        // about 6.3 seconds.
        float glowSinValue = 1.0f + Mathf.Sin(Time.time) * 0.2f;
        
        if (_transformPinkGlow != null)
        {
            _transformPinkGlow.localScale = new Vector3(glowSinValue, glowSinValue, glowSinValue);
        }

        if (_raysTransform != null)
        {
            _raysTransform.localScale = new Vector3(glowSinValue, glowSinValue, glowSinValue);
            // Rays also spin at 45 degrees per second about z.
            _raysTransform.Rotate(0.0f, 0.0f, Time.deltaTime * 45.0f);
        }
    }

    //##################################################
    // PRIVATE METHODS
    
    private void Populate()
    {
        // ENABLE GLOW
        if (_raysTransform != null)
        {
            // Re-enables the rays, prize image and value that OnBtnCollect hid, so a later showing
            // looks like the first.
            _raysTransform.gameObject.SetActive(true);
        }

        // ENABLE PRIZE
        if (_prizeImage != null)
        {
            _prizeImage.gameObject.SetActive(true);
        }

        // ENABLE VALUE
        if (_prizeValueGameObject != null)
        {
            _prizeValueGameObject.SetActive(true);
        }

        // GET POSITION
        int position = MirevexMonoSingleton<TournamentManager>._pInstance.GetPlayerPosition();

        // The position is zero-based and the slot shows it as a rank by adding one, so position 0
        // displays as 1; the name is always the fixed text Player.
        if (_tournamentSlot != null)
        {
            double playerRate = MirevexMonoSingleton<TournamentManager>._pInstance._pMaxGoldPerSecond;
            string playerName = "Player";

            _tournamentSlot.PopulateSlot
            (
                position + 1,
                playerName,
                false,
                playerRate
            );
        }
        
        // PRIZE GAMEOBJECT
        int gameObjectIndex = Mathf.Clamp(position, 0, 3);
        // The index is clamped to 0..3, so every position past the fourth shares the last prize
        // object and text: position 6 uses index 3.
        if (_prizeGameObject != null)
        {
            for (int i = 0; i < _prizeGameObject.Length; i++)
            {
                _prizeGameObject[i].SetActive(i == gameObjectIndex);
            }
        }

        // POSITION TEXT
        if (_prizePositionText != null)
        {
            // The position string is looked up by the unclamped position, while the text goes into
            // the clamped slot.
            string position_text = LocalisationFacade.Instance?.GetString(_positionStrings[position]);
            _prizePositionText[gameObjectIndex].SetText(position_text);
        }

        // GET PRIZE INCENTIVISE TYPE
        TournamentManager.eRewardType type = MirevexMonoSingleton<TournamentManager>._pInstance.GetRewardType(position);
        double amount = MirevexMonoSingleton<TournamentManager>._pInstance.GetRewardAmount(position);
        
        // For coin rewards the amount counts minutes of gold: with an amount of 5 and a max gold
        // reward of 200 per minute, the value shown is 1000.
        if (type == TournamentManager.eRewardType.COINS_LARGE ||
            type == TournamentManager.eRewardType.COINS_SMALL
        )
        {
            amount *= MirevexMonoSingleton<TournamentManager>._pInstance._pMaxGoldRewardPerMinute;
        }

        // PRIZE IMAGE
        if (_prizeImage != null && _prizeSprite != null)
        {
            // Sprites are indexed by the reward type's enum value, so _prizeSprite must follow the
            // order of TournamentManager.eRewardType.
            _prizeImage.sprite = _prizeSprite[(int)type];
        }

        // PRIZE
        if (_prizeValueText != null)
        {
            _prizeValueText.SetText(GameDefines.GlobalDefines.DoubleToFormattedString(amount, GameData._pInstance._pCurrencyColour));
        }
        
        // Analytics receive the one-based rank.
        AnalyticsManager.OnShowLeaderboardScreen("reward_screen", position + 1);
    }

    //##################################################
    // BUTTON CASLLBACKS

    public void OnBtnCollect()
    {
        // Once the fade-out has begun, later taps do nothing.
        if (!_showScreen)
        {
            return;
        }

        // Clearing this makes Update begin its delayed fade-out. Rewards are then granted before
        // InitialiseTournament runs, so they come from the tournament as it stands when Collect is
        // pressed.
        _showScreen = false;

        _fadeDelay = PlayButtonAnimation(_animationButtonClose);

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
        }

        // CREATE UI REWARDS

        CreateUIRewards();

        // DISABLE RAYS

        if (_raysTransform != null)
        {
            _raysTransform.gameObject.SetActive(false);
        }

        // DISABLE PRIZE

        if (_prizeImage != null)
        {
            _prizeImage.gameObject.SetActive(false);
        }

        // DISABLE VALUE

        if (_prizeValueGameObject != null)
        {
            _prizeValueGameObject.SetActive(false);
        }

        // RESET FOR NEXT TOURNAMENT

        MirevexMonoSingleton<TournamentManager>._pInstance?.InitialiseTournament();
    }

    //##################################################
    // PRIVATE METHODS

    private void CreateUIRewards()
    {
        // Currency is added only inside this check, so without ScreenInRoom, the UI camera or the
        // reward anchor nothing is granted.
        if (ScreenInRoom._pInstance != null &&
            _uiCamera != null &&
           _rewardTransform != null
       )
        {
            // Converting through the UI camera makes the flying rewards start from where the prize
            // was drawn.
            Vector2 uiLocation = RectTransformUtility.WorldToScreenPoint(_uiCamera, _rewardTransform.position);

            int position = MirevexMonoSingleton<TournamentManager>._pInstance.GetPlayerPosition();

            TournamentManager.eRewardType type = MirevexMonoSingleton<TournamentManager>._pInstance.GetRewardType(position);
            double amount = MirevexMonoSingleton<TournamentManager>._pInstance.GetRewardAmount(position);

            // DETERMINE REWARD TYPE AND AMOUNT TO ADD
            
            ScreenInRoom.eUIRewardType uiRewardType = ScreenInRoom.eUIRewardType.COINS;
            ScreenInRoom.eUIRewardMovement uiRewardMovement = ScreenInRoom.eUIRewardMovement.EXPLODE;

            int uiRewardCount = 0;
            float uiRewardFX = 1f;

            switch (type)
            {
                case TournamentManager.eRewardType.GEMS:
                {
                    // One icon per gem: 25 gems spawn 25 icons.
                    uiRewardCount = (int)amount;

                    uiRewardType = ScreenInRoom.eUIRewardType.GEMS;
                    uiRewardMovement = ScreenInRoom.eUIRewardMovement.EXPLODE;

                    ControllerCurrency.GemsAdd((ulong)amount, eEventReasonCurrencyHardGain.TOURNAMENT, eEventCurrencyType.FREE);

                        break;
                }
                case TournamentManager.eRewardType.GOLDEN_GIFTS:
                {
                    uiRewardCount = (int)amount;

                    uiRewardType = ScreenInRoom.eUIRewardType.GOLDGIFT;
                    uiRewardMovement = ScreenInRoom.eUIRewardMovement.GIFT;

                    if (MergeManager._pInstance != null)
                    {
                        // Golden gifts become premium crates through MergeManager, only when it
                        // exists; the icons spawn either way.
                        MergeManager._pInstance.GiveCrates((int)amount, MergeSlot.eGiftType.PREMIUM, eEventReasonNomCreate.FREE, eEventPlacementNewNom.TOURNAMENT);
                    }

                    break;
                }
                case TournamentManager.eRewardType.COINS_LARGE:
                case TournamentManager.eRewardType.COINS_SMALL:
                {
                    // Same minutes-to-gold conversion as Populate, so the coins granted match the
                    // value shown.
                    double intGoldFromMin = MirevexMonoSingleton<TournamentManager>._pInstance._pMaxGoldRewardPerMinute * amount;
                    ControllerCurrency.CoinsAdd(intGoldFromMin, eEventReasonCurrencySoftGain.TOURNAMENT, eEventCurrencyType.FREE);

                    // The icon count is ten per minute of gold, not one per coin: an amount of 5
                    // spawns 50 icons.
                    uiRewardCount = (int)(10 * amount);

                    uiRewardType = ScreenInRoom.eUIRewardType.COINS;
                    uiRewardMovement = ScreenInRoom.eUIRewardMovement.EXPLODE;

                    break;
                }
            }

            // CREATE UI REWARDS

            for (int i = 0; i < uiRewardCount; i++)
            {
                ScreenInRoom._pInstance.CreateUIReward(uiLocation, uiRewardType, uiRewardMovement);
            }

            // One effect call follows the icons, always with uiRewardFX at 1.
            ScreenInRoom._pInstance.CreateUIRewardFX(uiLocation, uiRewardType, uiRewardFX);
        }
    }
}
