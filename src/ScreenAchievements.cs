/*
 * Runs the achievements popup, which has two tabs: a scrolling list of daily missions and
 * achievements, and a tournament leaderboard with prize previews. It also shows a full-screen
 * reward overlay when a slot pays out. Awake builds a fixed pool of slot objects once, and each
 * OnShowScreen or tab press re-sorts, shows and hides those pooled slots instead of creating new
 * ones. Update drives a 0.25 second fade in or out of the whole screen, then ends the flow when
 * the fade-out finishes. UpdateRewardScreen animates the overlay from curves and pays the pending
 * slot only after the overlay has fully faded following a collect. Static actions tell outside
 * listeners about show, close, collect and the leaderboard tab.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ScreenAchievements : ScreenBaseProject {
    private static ScreenAchievements _instance;
	/// <summary>
	/// Read-only access to the instance most recently set in Awake, so another instance's Awake
	/// replaces it.
	/// </summary>
	public static ScreenAchievements _pInstance {get {return _instance;}}

    /// <summary>
    /// Driven every frame from _screenAlpha in Update, so setting it elsewhere is overwritten on
    /// the next frame.
    /// </summary>
    public CanvasGroup  _canvasGroupAchievements;   //Alpha

    public Transform    _scrollViewContent;
    public GameObject   _achievementSlotPrefab;
    public GameObject   _achievementHeaderPrefab;
    public GameObject   _achievementHeaderDailyPrefab;
    public ScrollRect   _scrollRect;
    public Animation    _btnAnim;

    public GameObject   _achievementsPanel;
    public GameObject   _leaderboardsPanel;

    [SerializeField]
    private Button _closeButton;

    public Sprite _rewardCoin;
    public Sprite _rewardGems;

    public GameObject       _rewardScreen;
    public CanvasGroup      _rewardScreenCanvasGroup;
    public Image            _rewardScreenRewardImage;
    public RectTransform    _rewardScreenRewardTransform;
    public RectTransform    _rewardScreenRays1Transform;
    public Image            _rewardScreenRays1Image;
    public RectTransform    _rewardScreenRays2Transform;
    public Image            _rewardScreenRays2Image;
    public RectTransform    _rewardScreenGlowTransform;
    public Image            _rewardScreenGlowImage;
    public RectTransform    _rewardScreenWhiteGlowTransform;
    public RectTransform    _rewardScreenBannerTransform;
    public Image            _rewardScreenBannerImage;
    public RectTransform    _rewardScreenBannerTextTransform;
    public TextMeshProUGUI  _rewardScreenBannerTextText;
    public RectTransform    _rewardScreenCollectTransform;
    public Image            _rewardScreenCollectImage;
    public TextMeshProUGUI  _rewardScreenCollectText;
    public RectTransform    _rewardScreenAmountTransform;
    public TextMeshProUGUI  _rewardScreenAmountText;

    public Sprite _rewardScreenGemsRays1Sprite;
    public Sprite _rewardScreenGemsRays2Sprite;
    public Sprite _rewardScreenGemsGlowSprite;
    public Sprite _rewardScreenCoinRays1Sprite;
    public Sprite _rewardScreenCoinRays2Sprite;
    public Sprite _rewardScreenCoinGlowSprite;

    /// <summary>
    /// Divisor for the curve time in UpdateRewardScreen, so the curves are sampled on a 0 to 1
    /// range; zero here would make that time not a number.
    /// </summary>
    public float            _rewardScreenAnimLength;
    public AnimationCurve   _rewardScreenBannerScale;
    public AnimationCurve   _rewardScreenBannerAlpha;
    public AnimationCurve   _rewardScreenBannerTextScale;
    public AnimationCurve   _rewardScreenBannerTextAlpha;
    public AnimationCurve   _rewardScreenRewardScale;
    public AnimationCurve   _rewardScreenRewardAlpha;
    public AnimationCurve   _rewardScreenCollectScale;
    public AnimationCurve   _rewardScreenCollectAlpha;

    /// <summary>
    /// Filled in array order by PopulateTournament, where index i is shown as rank i+1 and the
    /// index equal to the player position gets the player's row.
    /// </summary>
    public TournamentSlot[]     _tournamentSlots;
    public TextMeshProUGUI      _textTournamentTime;
    public ScrollRect           _tournamentScrollRect;

    /// <summary>
    /// Three parallel arrays: _prizeImage and _prizeValueText are indexed by prize place 0 to 2,
    /// while _prizeSprite is indexed by the integer value of the reward type enum.
    /// </summary>
    public Image[]          _prizeImage;
    public TextMeshProUGUI[]      _prizeValueText;
    public Sprite[]         _prizeSprite;

    public GameObject   _lockedBubbleGameObject;
    public Animation    _lockedBubbleAnimation;
    public TextMeshProUGUI    _lockedBubbleText;

    public GameObject   _lockedImageGameObject;
    public GameObject   _tournamentImageGameObject;

    private Camera          _uiCamera;					        //Used to draw canvas in front of MenuCamera.
	public Camera           _pUiCamera {get {return _uiCamera;}}
    private float           _screenAlpha;                       //Animated screen alpha.
    private bool            _exit;                              //Exit screen.
    private float           _fadeDelay;                         //Fade delay.
    private bool            _finished;                          //Exited screen.

    private GameObject      _goDailyHeader;                 //Todays Missions
    private GameObject      _goAchievementHeader;           //Weekly Challenges
    private AchievementSlot[]   _achiDailySlots;                //Pool of daily achivement slots.
    private AchievementSlot[]   _achiSlots;                     //Pool of general achievement slots.
    private int                 _numAchievementSlots;           //Number of active achievement slots

    private bool                _rewardScreenEnabled;           //Show the reward screen.
    private bool                _rewardScreenClaimed;           //Reward has been collected, hide the reward screen once fully transparent.
    private float               _rewardScreenAlpha;             //Reward screen alpha.
    private float               _rewardScreenAnimTime;          //Reward screen animation time.
    private AchievementSlot     _rewardAchievementSlot;         //The achievementSlot with the reward.
    /// <summary>
    /// Chooses which tab OnShowScreen populates and shows; it is set from outside through the
    /// property and is not changed by the tab buttons.
    /// </summary>
    private bool _tournamentTab;
    public bool _pTournamentTab { get {return _tournamentTab;} set {_tournamentTab = value;} }
    /// <summary>
    /// True only while the screen is fully faded in, not exiting and no reward overlay is up; it is
    /// recalculated every Update.
    /// </summary>
    private bool _canClaim;
    public bool _pCanClaim { get { return _canClaim; } }

    /// <summary>
    /// Static, so handlers outlive any one screen instance; each one is invoked only when it is not
    /// null.
    /// </summary>
    public static System.Action _OnScreenShown;
    public static System.Action _OnScreenClosed;
    public static System.Action _OnRewardClaimed;
    public static System.Action _OnLeaderboardTabPressed;

    //ScreenAchievements is incompatible with Start.
	protected virtual void Start() {
    }

    protected override void Awake() {
        // Set before base.Awake so that anything base.Awake triggers can already reach the
        // instance.
        _instance = this;   //Used to give slots access to achievement classes  
		base.Awake();   

        // Depends on a scene object named UICamera with a Camera component being present when this
        // screen wakes.
        _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        _exit       = false;    //Open gui straight away.
        _finished   = false;    //Screen is not finished..
        _screenAlpha = 0.0f;    //Init screen alpha.
        _canvasGroupAchievements.alpha = _screenAlpha; //Update the graphics.

        _achiDailySlots = new AchievementSlot[2];   //Daily achievements.       
        // With no GameData the count is zero, which gives an empty pool and no weekly slots; only
        // the two daily slots can then be created.
        _numAchievementSlots = GameData._pInstance != null ? GameData._pInstance.GetAchievementCount() : 0;
        _achiSlots = new AchievementSlot[_numAchievementSlots]; //Achievements.
        // Must run after both arrays are allocated, because it writes the new slots into them by
        // index.
        InstanceAchievementSlots(); //Create achievement slots.
        _tournamentTab = false;

        // Starts the overlay hidden; UpdateRewardScreen switches it on again only once its alpha
        // rises above zero.
        if( _rewardScreen != null ) {
            _rewardScreen.SetActive(false);
        }
        _rewardScreenEnabled            = false;
        _rewardScreenClaimed            = false;
        _rewardScreenAlpha              = 0.0f;
        _rewardAchievementSlot          = null;
    }

    protected override void OnShowScreen() {
        base.OnShowScreen();

        // Resets fade and exit state so a screen reopened after a fade-out fades in again instead
        // of staying closed.
        _screenAlpha    = 0.0f;
        _exit           = false;
        _finished       = false;
        _canClaim       = false;

        if(_closeButton != null) {
            _closeButton.gameObject.transform.localScale = Vector3.one;
        }

        // Only the active tab is rebuilt here; the other tab is rebuilt when its button is
        // pressed.
        if(_tournamentTab) {
            PopulateTournament();
        }else{
            PopulateAchievements(); //Populate the list with achievements.
        }
        if( _scrollRect != null ) {
            // A normalized position of 1 puts the scroll view at its top.
            _scrollRect.verticalNormalizedPosition  = 1.0f;
        }

        if(_achievementsPanel != null) {
            _achievementsPanel.SetActive(!_tournamentTab);
        }        

        if(_leaderboardsPanel != null) {
            _leaderboardsPanel.SetActive(_tournamentTab);
        }

        _rewardScreenEnabled            = false;
        _rewardScreenClaimed            = false;
        _rewardScreenAlpha              = 0.0f;

        if(_lockedBubbleGameObject != null) {
            _lockedBubbleGameObject.SetActive(false); //Reset dimentions
            _lockedBubbleGameObject.SetActive(true);
        }
        // Rewind, Play, Sample and Stop together move the bubble to the first frame of its clip
        // and leave it stopped, so a half-played bubble from earlier does not carry over.
        if(_lockedBubbleAnimation != null) {
            _lockedBubbleAnimation.Rewind(); //Reset Animation
            _lockedBubbleAnimation.Play();
            _lockedBubbleAnimation.Sample();
            _lockedBubbleAnimation.Stop();
        }
        

        if(TournamentManager._pInstance != null) {
            // The tournament tab shows its active image only when a tournament is running and
            // leaderboards are permitted; otherwise the locked image is shown. With no
            // TournamentManager neither object is changed.
            if(TournamentManager._pInstance._pTournamentActive && GameFeaturePermissions.CheckPermission(eFeature.LEADERBOARDS)) {
                if(_lockedImageGameObject != null) {
                    _lockedImageGameObject.SetActive(false);
                }            
                if(_tournamentImageGameObject != null) {
                    _tournamentImageGameObject.SetActive(true);
                }
            }else{
                if(_lockedImageGameObject != null) {
                    _lockedImageGameObject.SetActive(true);
                }            
                if(_tournamentImageGameObject != null) {
                    _tournamentImageGameObject.SetActive(false);
                }
            }
        }

        if(_OnScreenShown != null) {
            _OnScreenShown();
        }
    }


    protected override void OnExitScreen() {
        //DO Not hide achievements.

        //Prevent notification flag leaking across spins
        if (ControllerAchievements._pInstance != null)
        {
            ControllerAchievements._pInstance._pNewAchievement = false;
        }

        // The notification flag is cleared before the base exit runs, and listeners are told only
        // after the base exit.
        base.OnExitScreen();

        if(_OnScreenClosed != null) {
            _OnScreenClosed();
        }
    }

    protected override void OnDeviceBackButtonPressed(ref bool isHandled) {
        if(isHandled) {
            return;
        }
        // During the two FTUE stages that guide the player on this screen, the press is left
        // unhandled, so back does nothing here.
        if( ControllerFtue._pFtueActive ) {
            if( ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.ACHIS_GOALS || ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.LEADERBOARD ) {
                return;
            }
        }
        // With the reward overlay open, back collects the reward instead of closing the screen.
        if( _rewardScreenEnabled ) {
            BtnCollect();
        }else{
            BtnExit();
        }
        isHandled = true;
    }

    protected override void Update() {
        base.Update(); //Update base class.
        UpdateRewardScreen();

        //Special case for highstakes, highstakesShop doesn"t block inputs
        if( ScreenShop._pInstance != null && ScreenShop._pInstance._pIsShowing ) {
            // Once set, nothing in Update clears _exit again; only OnShowScreen resets it.
            _exit = true;   //Close the screen.
        }		

        if(_exit) {
            _canClaim = false;
            // The fade-out waits for the delay from BtnExit, which is the button animation's
            // length, so the press animation can play first.
            _fadeDelay                                      = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);
            if(_fadeDelay == 0.0f) {
                // At 4 alpha per second a full fade takes 0.25 seconds; fading in uses the same
                // rate.
                _screenAlpha                        -= Time.deltaTime * 4.0f;  //Update screen alpha.
                if(_screenAlpha < 0.0f) { //Clamp fade out.
                    _screenAlpha                    = 0.0f;
                    // _finished makes the end of the flow and the interstitial request happen once
                    // per fade-out, even though alpha stays at 0 on later frames.
                    if (_finished == false) {
                        EndFlow(null);
                        _finished = true;
                        ProjectAdFacade._pInstance?.ShowInterstitial(() => { AnalyticsManager.OnInterstitialWatched("popup_closed", "achievements" ); }, null);
                    }
                }
            }
        }else{
            _screenAlpha                        = MathProject.Clamp01(_screenAlpha + Time.deltaTime * 4.0f);  //Update screen alpha.
        }

        if(_canvasGroupAchievements != null) {
            _canvasGroupAchievements.alpha              = _screenAlpha; //Update the graphics.
        }

        // An exact comparison works here because Clamp01 caps the fade-in at exactly 1.0.
        if(_screenAlpha == 1.0f)
        {
            _canClaim = true;
        }

        // The reward overlay overrides the check above, so nothing can be claimed while it is up.
        if(_rewardScreenEnabled)
        {
            _canClaim = false;
        }

        if(_leaderboardsPanel != null) {
            if(_leaderboardsPanel.activeSelf == true) {
                string str = string.Empty;
                // The text stays empty until TournamentManager has initialised. After that it
                // shows the countdown while seconds remain, or the completed title once the count
                // reaches zero.
                if(TournamentManager._pHasInitalised) {
                    if(TournamentManager._pSecondsUntilTournamentEnd > 0) {
                        str = LocalisationFacade.Instance?.GetString("TOURNAMENT_TIME");
                        str += " " + TournamentManager._pTimeUntilTournamentEndString;
                    }else{
                        str = LocalisationFacade.Instance?.GetString("TOURNAMENT_COMPLETE_TITLE");
                    }
                }
                _textTournamentTime?.SetText(str);
            }
        }
        
    }

    /// <summary>
    /// True scrolls the list to the top and then locks it for the FTUE. False only turns scrolling
    /// back on and leaves the position where it is.
    /// </summary>
    public void ClampAchiListForFtue(bool clamp)
    {
        if(clamp)
        {
            // A coroutine is used so the scroll reset happens at the end of the frame, not in the
            // middle of it.
            StartCoroutine(ScrollToTopAndDisable());
        }
        else
        {
            if( _scrollRect != null )
            {
                _scrollRect.enabled = true;
            }
        }
    }

    /// <summary>
    /// Daily slots are searched before weekly ones, and each group in array index order, not in
    /// displayed order. Returns the claim button of the first claimable slot, or null if there is
    /// none.
    /// </summary>
    public RectTransform GetRectTransForClaimableAchi() {
        if(_achiDailySlots != null) {
            for(int i=0; i<_achiDailySlots.Length; i++) {
                if(_achiDailySlots[i] != null && _achiDailySlots[i]._pClaimable == true) {
                    return _achiDailySlots[i].GetRectTransForClaimButton();
                }
            }
        }

        if(_achiSlots != null) {
            for(int i=0; i<_achiSlots.Length; i++) {
                if(_achiSlots[i] != null && _achiSlots[i]._pClaimable == true) {
                    return _achiSlots[i].GetRectTransForClaimButton();
                }
            }
        }
        
        return null;
    }

    //Create achievement slots.
    private void InstanceAchievementSlots() {
        // Without a content parent no slots are created, so both slot arrays keep only null
        // entries, and later loops skip those.
        if(_scrollViewContent == null) {                                            //Failsafe for missing content
            return;
        }

        // Destroy is deferred until the end of the frame, so old children still exist while the
        // new slots below are being added.
        foreach(Transform child in _scrollViewContent.transform) {   //Clear existing slots.
		    Destroy(child.gameObject);
		}

        //Daily Missions
        if(_achievementHeaderDailyPrefab != null) {                             //Failsafe for missing daily missions header
            _goDailyHeader = Instantiate(_achievementHeaderDailyPrefab, _scrollViewContent);

            // The count of two matches the size of _achiDailySlots set in Awake. Daily slots are
            // only created when the daily header prefab is assigned.
            for(int i=0; i<2; ++i) {
                GameObject missionObj = Instantiate(_achievementSlotPrefab, _scrollViewContent);
                if(missionObj != null) {
                    missionObj.name = "DailySlot" + i;
                    AchievementSlot slot = missionObj.GetComponent<AchievementSlot>();
                    if(slot != null) {
                        // The index ties each slot to its mission or achievement data. _pIsDaily
                        // tells the slot which kind of data to use.
                        slot._pIndex    = i;
                        slot._pIsDaily  = true;
                    }
                    _achiDailySlots[i] = slot;
                }
            }
        }

        //Weekly Challenges
        if(_achievementHeaderPrefab != null) {                                  //Failsafe for missing achievement header.
            _goAchievementHeader = Instantiate(_achievementHeaderPrefab, _scrollViewContent);
        }

        // Weekly slot i always stands for achievement i, which PopulateAchievements depends on
        // when it looks up data and visibility by the same index.
        for(int i=0; i<_numAchievementSlots; ++i) {     //Create instances for Achievements.
            if(_achievementSlotPrefab != null){         //Failsafe for missing achievement
                GameObject achievementObj = Instantiate(_achievementSlotPrefab, _scrollViewContent);
                if(achievementObj != null) {
                    achievementObj.name = "AchievementSlot" + i;
                    AchievementSlot slot = achievementObj.GetComponent<AchievementSlot>();
                    if(slot != null) {
                        slot._pIndex    = i;
                        slot._pIsDaily  = false;
                    }
                    _achiSlots[i] = slot;
                }
            }
        }
    }

	//Grab data from controllers and update the list of missions.
    private void PopulateAchievements() {
        // Returns early if any controller or the content parent is missing, leaving the list as it
        // was last populated.
        if(GameData._pInstance == null || ControllerAchievements._pInstance == null || ControllerDailyMissions._pInstance == null || _scrollViewContent == null) {
            return; //Failsafe
        }

        //Sort Claimed and completed Achievements to the top, show all incomplete achievements but populate (with correct tiers) with first unclaimed one.
        for(int i = _numAchievementSlots-1; i >= 0; --i) {
            if(ControllerAchievements._pInstance.GetAchievementComplete(i) == true) {
                if(_achiSlots[i] != null) {
                    _achiSlots[i].transform.SetAsFirstSibling(); 
                }
            }
        }

        //Header
        if(_goAchievementHeader != null) {
            _goAchievementHeader.SetActive(true);
            _goAchievementHeader.transform.SetAsFirstSibling();
        }

        //Daily Missions
        for(int i = ControllerDailyMissions._pNumDailyMissionsActive-1; i >= 0; --i) {
            if(_achiDailySlots[i] != null) {
                _achiDailySlots[i].gameObject.SetActive(true);
                _achiDailySlots[i].transform.SetAsFirstSibling();
            }
        }

        //Header
        if(_goDailyHeader != null) { 
            _goDailyHeader.SetActive(true);
            _goDailyHeader.transform.SetAsFirstSibling();
        }

        // Visibility is decided per index after sorting, so a completed achievement can be moved
        // to the top and still be hidden once claimed.
        for(int i = 0; i < _numAchievementSlots; ++i) {
            bool visible    = true;
            Achievement ach = GameData._pInstance.GetAchievement(i);
            if(ach != null) {
                int depId = ach._pDependencyId;
                // Dependency ids are one-based and 0 means no dependency, so an id of 3 checks
                // whether achievement index 2 is complete.
                if(depId > 0) {
                    if(ControllerAchievements._pInstance.GetAchievementComplete(depId-1) == false) {
                        visible = false;
                    }                
                }

                // Claimed achievements are always hidden, whatever their dependency. If the data
                // is missing for an index, the slot stays visible.
                if(ControllerAchievements._pInstance.GetAchievementClaimed(i) == true) {
                    visible = false;
                }
            }
            

            if(_achiSlots[i] != null) {
                // The slot's state is reset before its visibility is set, for both shown and
                // hidden slots.
                _achiSlots[i].ResetVariables();
                _achiSlots[i].gameObject.SetActive( visible );
            }
        }
    }

    private void PopulateTournament() {
        if(TournamentManager._pInstance == null || GameData._pInstance == null) {
            return;
        }

        int playerPosition = TournamentManager._pInstance.GetPlayerPosition();
        int fakeScoreIndex = 0;
        for(int i=0; i<_tournamentSlots.Length; ++i) {
            if(_tournamentSlots[i] != null) {
                // The player's row uses their own best gold per second. Every other row uses the
                // base rate times a multiplier picked by fakeScoreIndex.
                bool isPlayer = i == playerPosition;
                double GPS = 0;
                if(isPlayer) {
                    GPS = TournamentManager._pInstance._pMaxGoldPerSecond;
                }else{
                    GPS = TournamentManager._pInstance._pBaseGoldPerSecond * TournamentManager._pInstance.GetFakeScoreMultiplier(fakeScoreIndex);
                }

                string nickname = isPlayer ? "Player" : TournamentManager._pInstance.GetName(fakeScoreIndex);
                // fakeScoreIndex advances only on rows that are not the player's, so names and
                // multipliers are used in order with the player's row skipped. With the player at
                // position 2, rows 0, 1 and 3 use fake entries 0, 1 and 2.
                if(isPlayer == false) {
                    fakeScoreIndex += 1;
                }
                _tournamentSlots[i].PopulateSlot(i+1, nickname, isPlayer, GPS);
            }
        }

        // Maps the player's position onto a scroll value by linear interpolation. Position 0 gives
        // 1.2, which is clamped to 1 (the top). Position 4 gives 1.2 - 1.4 × 4/9 ≈ 0.58. Position
        // 9 gives -0.2, which is clamped to 0 (the bottom).
        float x = playerPosition, xMin = 0.0f, xMax = 9.0f, yMin = 1.2f, yMax = -0.2f;
        float y = yMin + (yMax - yMin) * ((x - xMin) / (xMax - xMin));

        // Only the vertical part is changed; the horizontal position is read back and kept.
        Vector2 scrollPos = _tournamentScrollRect.normalizedPosition;
        scrollPos.y = Mathf.Clamp01(y);
        _tournamentScrollRect.normalizedPosition = scrollPos;

        // Populate rewards
        for(int i=0; i<3; ++i) {
            TournamentManager.eRewardType type = TournamentManager._pInstance.GetRewardType(i);
            double amount = TournamentManager._pInstance.GetRewardAmount(i);

            if(type == TournamentManager.eRewardType.COINS_LARGE || type == TournamentManager.eRewardType.COINS_SMALL) {
                amount = TournamentManager._pInstance._pMaxGoldRewardPerMinute * amount;
            }

            if(_prizeImage != null && _prizeSprite != null) {
                _prizeImage[i].sprite = _prizeSprite[(int)type];
            }            
            if(_prizeValueText != null) {
                _prizeValueText[i].SetText(GameDefines.GlobalDefines.DoubleToFormattedString(amount, GameData._pInstance._pCurrencyColour));
            }
        }

        // Position is zero-based here, so one is added to report the player's rank as shown.
        AnalyticsManager.OnShowLeaderboardScreen("leaderboard", playerPosition + 1);
    }

	//Exit the screen.
	public void BtnExit() {
        //Achievements not compatible
        if( GameFeaturePermissions.CheckPermission( eFeature.ACHIS ) == false ) {
            return;
        }

        // Pressing again during the fade-out does not restart the button animation or the fade
        // delay.
        if(_exit) {
            return;
        }
        _fadeDelay                                      = PlayButtonAnimation(_btnAnim); //Reset fade delay and play button animation.
        _exit                                           = true;  //Start the fade out.
		if(SoundFacade._pExists) {
			SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
		}
	}

	public void BtnLeaderboards() {
        // The tab is locked when a tournament exists but is not active, or when leaderboards are
        // not permitted. The third condition is already covered by the first.
        if( (TournamentManager._pInstance != null && TournamentManager._pInstance._pTournamentActive == false) || 
            GameFeaturePermissions.CheckPermission(eFeature.LEADERBOARDS) == false || 
            (TournamentManager._pInstance != null && TournamentManager._pInstance._pMaxLevel == true && TournamentManager._pInstance._pTournamentActive == false) ) {

            // While the bubble animation is playing, further presses are ignored, so the bubble is
            // not restarted partway through.
            if(_lockedBubbleAnimation.isPlaying == false) {
                string txt = string.Empty;
                // Message priority: finished at max level, then the player-level unlock, then the
                // tournament unlock level. In the last two, the (X) placeholder is replaced with
                // the required level.
                if(TournamentManager._pInstance._pMaxLevel == true && TournamentManager._pInstance._pTournamentActive == false) {
                    txt = LocalisationFacade.Instance.GetString("TOURNAMENT_FINISHED");
                }else if(GameData._pInstance._pUsePlayerLevelFeature && ControllerPlayerLevel._pInstance != null) {
                    txt = LocalisationFacade.Instance.GetString("TOURNAMENT_LOCKED_BUBBLE_PLAYERLEVEL");
                    txt = txt.Replace("(X)", ControllerPlayerLevel._pInstance.GetLevelForFeatureUnlock(PlayerLevel.eReward.FEATURE_TOURNAMENTS).ToString());
                }else{
                    txt = LocalisationFacade.Instance.GetString("TOURNAMENT_LOCKED_BUBBLE");
                    txt = txt.Replace("(X)", TournamentManager._pInstance._pUnlockLevel.ToString());
                }

                _lockedBubbleGameObject.SetActive(true);
                _lockedBubbleText.SetText(txt);
                _lockedBubbleAnimation.Play();
            }
            return;
        }
        if(SoundFacade._pExists) {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        // The leaderboard is rebuilt on every press, so rank and scores reflect the current
        // tournament state.
        PopulateTournament();

        _achievementsPanel.SetActive(false);        
        _leaderboardsPanel.SetActive(true);

        if(_OnLeaderboardTabPressed != null) {
            _OnLeaderboardTabPressed();
        }
	}

    public void BtnAchievements() {
        if( GameFeaturePermissions.CheckPermission( eFeature.ACHIS ) == false ) {
            return;
        }
		if(SoundFacade._pExists) {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        // The list is re-sorted and its visibility recalculated on every tab switch, so claims
        // made since the last population are shown correctly.
        PopulateAchievements(); //Populate the list with achievements
        _achievementsPanel?.SetActive(true);

        _leaderboardsPanel?.SetActive(false);
    }

    /// <summary>
    /// Uses the same first-frame reset as OnShowScreen before hiding the bubble, so the next press
    /// plays it from the start.
    /// </summary>
    public void BtnCloseLockedBubble() {
        _lockedBubbleAnimation.Rewind();
        _lockedBubbleAnimation.Play();
        _lockedBubbleAnimation.Sample();
        _lockedBubbleAnimation.Stop();

        _lockedBubbleGameObject.SetActive(false);
    }

    /// <summary>
    /// Nothing is paid here. Setting _rewardScreenClaimed lets UpdateRewardScreen pay the slot once
    /// the overlay has faded out, 0.25 seconds later at the fade rate.
    /// </summary>
    public void BtnCollect() {
        _rewardScreenEnabled        = false;
        _rewardScreenClaimed        = true;
        if(SoundFacade._pExists) {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        if(_OnRewardClaimed != null) {
            _OnRewardClaimed();
        }
    }

    /// <summary>
    /// Type 0 selects the coin art and type 1 the gem art. Any other type leaves the sprites from
    /// the previous reward in place.
    /// </summary>
    public void ShowRewardScreen(AchievementSlot slot, int type, double value) {
        _rewardScreenEnabled        = true;
        _rewardScreenClaimed        = false;
        _rewardScreenAlpha          = 0.0f;
        // Starting below zero makes the first overlay frame sample the curves at a negative time.
        // The clamp in UpdateRewardScreen then sets the time to 0, so the following frames play
        // from the start.
        _rewardScreenAnimTime       = -0.2f;        
        // Holds the slot until the overlay has faded after collecting; a second ShowRewardScreen
        // before that replaces it.
        _rewardAchievementSlot      = slot;
        
        if( type == 0 ) {
            if( _rewardScreenRewardImage != null) {
                _rewardScreenRewardImage.sprite = _rewardCoin;
            }
            if( _rewardScreenRays1Image != null) {
                _rewardScreenRays1Image.sprite = _rewardScreenCoinRays1Sprite;
            }
            if( _rewardScreenRays2Image != null) {
                _rewardScreenRays2Image.sprite = _rewardScreenCoinRays2Sprite;
            }
            if( _rewardScreenGlowImage != null) {
                _rewardScreenGlowImage.sprite = _rewardScreenCoinGlowSprite;
            }
        }else if( type == 1 ) {
            if( _rewardScreenRewardImage != null) {
                _rewardScreenRewardImage.sprite = _rewardGems;
            }
            if( _rewardScreenRays1Image != null) {
                _rewardScreenRays1Image.sprite = _rewardScreenGemsRays1Sprite;
            }
            if( _rewardScreenRays2Image != null) {
                _rewardScreenRays2Image.sprite = _rewardScreenGemsRays2Sprite;
            }
            if( _rewardScreenGlowImage != null) {
                _rewardScreenGlowImage.sprite = _rewardScreenGemsGlowSprite;
            }
        }
        
        // Red is used only when GameData is missing; otherwise the game's currency colour is used.
        Color _textColor = new Color(1.0f, 0.0f, 0.0f); //Colour to show when error in text
        if(GameData._pInstance != null) {
            _textColor = GameData._pInstance._pCurrencyColour;
        }
        if(_rewardScreenAmountText != null) {
            string valueStr = GameDefines.GlobalDefines.DoubleToFormattedString(value, _textColor);
            // If formatting returns nothing, the raw number is shown instead.
            _rewardScreenAmountText.text = valueStr == "" ? value.ToString() : valueStr; //Empty string check tp display non-abbreviated number (for debug)
        }

        if(SoundFacade._pExists) {
            SoundFacade._pInstance.PlayOneShotSFX("DailySpinnerReward");
        }
    }

    /// <summary>
    /// Runs every frame, even when no reward is showing, so the overlay's fade and curve-driven
    /// values keep being updated.
    /// </summary>
    private void UpdateRewardScreen() {
        if(_rewardScreenEnabled) {
            _rewardScreenAlpha          = MathProject.Clamp01(_rewardScreenAlpha + Time.deltaTime * 4.0f);
        }else{
            _rewardScreenAlpha          = MathProject.Clamp01(_rewardScreenAlpha - Time.deltaTime * 4.0f);
        }
        // The overlay object stays active during the fade-out and is turned off only once alpha
        // reaches exactly 0.
        _rewardScreen.SetActive( _rewardScreenAlpha > 0.0f ? true : false );

        // The award waits for both a collect and a full fade-out, and the slot reference is
        // cleared so the award happens once.
        if(_rewardScreenClaimed && _rewardScreenAlpha == 0.0f) {
            if( _rewardAchievementSlot != null ) {
                _rewardAchievementSlot.AwardClaim();
                _rewardAchievementSlot = null;
            }
        }

        if(_rewardScreenCanvasGroup != null) {
            _rewardScreenCanvasGroup.alpha  = _rewardScreenAlpha;
        }

        // Time is read before it advances, so each frame samples the curves at the previous
        // frame's time. The clock runs 1.5 times faster than real time and stops at
        // _rewardScreenAnimLength, which holds the last curve values.
        float time = _rewardScreenAnimTime / _rewardScreenAnimLength;
        _rewardScreenAnimTime         = Mathf.Clamp(_rewardScreenAnimTime + Time.deltaTime * 1.5f, 0.0f, _rewardScreenAnimLength);

        if(_rewardScreenBannerTransform != null) {
            float scale = _rewardScreenBannerScale.Evaluate(time);
            _rewardScreenBannerTransform.localScale         = new Vector3(scale, scale, scale);
        }

        if(_rewardScreenBannerImage != null) {
            Color alpha = _rewardScreenBannerImage.color;
            alpha.a                                            = _rewardScreenBannerAlpha.Evaluate(time);
            _rewardScreenBannerImage.color                  = alpha;
        }

        if(_rewardScreenBannerTextTransform != null) {
            float scale = _rewardScreenBannerTextScale.Evaluate(time);
            _rewardScreenBannerTextTransform.localScale     = new Vector3(scale, scale, scale);
        }

        if(_rewardScreenBannerTextText != null) {
            Color alpha = _rewardScreenBannerTextText.color;
            alpha.a                                           = _rewardScreenBannerTextAlpha.Evaluate(time);
            _rewardScreenBannerTextText.color               = alpha;
        }
        
        // The reward image, the amount text and both ray images share one scale and alpha curve
        // pair, so they grow and fade together.
        float scale2 = _rewardScreenRewardScale.Evaluate(time);
        float alpha2 = _rewardScreenRewardAlpha.Evaluate(time);

        if(_rewardScreenRewardTransform != null) {
            _rewardScreenRewardTransform.localScale         = new Vector3(scale2, scale2, scale2);
        }
        if(_rewardScreenAmountTransform != null) {
            _rewardScreenAmountTransform.localScale         = new Vector3(scale2, scale2, scale2);
        }

        if(_rewardScreenRewardImage != null) {
            Color alpha = _rewardScreenRewardImage.color;
            alpha.a                                           = alpha2;
            _rewardScreenRewardImage.color                  = alpha;
        }
        if(_rewardScreenAmountText != null) {
            Color alpha = _rewardScreenAmountText.color;
            alpha.a                                           = alpha2;
            _rewardScreenAmountText.color                   = alpha;
        }

        // The pulse swings between 0.9 and 1.1 with a period of about 1.67 seconds and is
        // multiplied by the reward scale, so the glow stays hidden while the reward is at scale 0.
        float pulseScale = (Mathf.Sin(Time.time * Mathf.PI * 1.2f) * 0.1f) + 1.0f;
        pulseScale *= scale2;

        // Both glow transforms are scaled only when both are assigned.
        if(_rewardScreenGlowTransform != null && _rewardScreenWhiteGlowTransform != null) {
            Vector3 scale = new Vector3(pulseScale, pulseScale, pulseScale);
            _rewardScreenGlowTransform.localScale               = scale;
            _rewardScreenWhiteGlowTransform.localScale          = scale;
        }        

        if(_rewardScreenRays1Transform != null) {
            // The two ray layers spin in opposite directions, at 80 and 70 degrees per second.
            // Rotate adds to the current rotation, so it builds up across rewards.
            _rewardScreenRays1Transform.Rotate(new Vector3(0.0f, 0.0f, -80.0f * Time.deltaTime));
        }
        if(_rewardScreenRays1Image != null) {
            Color alpha = _rewardScreenRays1Image.color;
            alpha.a                                           = alpha2;
            _rewardScreenRays1Image.color                   = alpha;
        }

        if(_rewardScreenRays2Transform != null) {
            _rewardScreenRays2Transform.Rotate(new Vector3(0.0f, 0.0f, 70.0f * Time.deltaTime));
        }
        if(_rewardScreenRays2Image != null) {
            Color alpha = _rewardScreenRays2Image.color;
            alpha.a                                           = alpha2;
            _rewardScreenRays2Image.color                   = alpha;
        }

        if(_rewardScreenCollectTransform != null) {
            float scale = _rewardScreenCollectScale.Evaluate(time);
            _rewardScreenCollectTransform.localScale        = new Vector3(scale, scale, scale);
        }
        // The collect text and image share one alpha curve and are faded only when both are
        // assigned.
        if(_rewardScreenCollectText != null && _rewardScreenCollectImage != null) {
            Color alpha = _rewardScreenCollectText.color;
            alpha.a                                           = _rewardScreenCollectAlpha.Evaluate(time);
            _rewardScreenCollectText.color                  = alpha;

            alpha = _rewardScreenCollectImage.color;
            alpha.a                                           = _rewardScreenCollectAlpha.Evaluate(time);
            _rewardScreenCollectImage.color                 = alpha;
        }
    }

    private IEnumerator ScrollToTopAndDisable()
    {
        // Waiting for the end of the frame makes the reset below run after this frame's scroll
        // movement has been applied.
        yield return new WaitForEndOfFrame();
        if( _scrollRect != null )
        {
            // Momentum is stopped before the scroll is moved to the top and disabled, so the list
            // doesn't keep sliding; ClampAchiListForFtue(false) turns it back on.
            _scrollRect.StopMovement();
            _scrollRect.verticalNormalizedPosition  = 1.0f;
            _scrollRect.enabled                     = false;
        }
    }
}
