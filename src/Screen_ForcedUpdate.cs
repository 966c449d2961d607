/*
 * Popup that asks the player to update the app. Registering the screen hands this instance to
 * RemoteConfigFacade, and showing it starts a fade-in. The update button starts a fade-out and
 * opens a store page built from a bundle id read from the localisation table. Update moves the
 * canvas alpha toward its target at 4 per second and calls EndFlow whenever the alpha is at zero
 * while hidden.
 */
using UnityEngine;
using mirevex.animationframerateeditor;
using PrinoLix.BaaS;

public class Screen_ForcedUpdate : ScreenBaseProject
{
    #region Public & Serialized
        private static Screen_ForcedUpdate _instance;
        
        public static Screen_ForcedUpdate _pInstance
        {
            get
            {
                return _instance;
            }
        }

        public CanvasGroup _canvasGroup;
        public Animation _animationButton;
    #endregion

    #region Private & Protected
        /// <summary>
        /// Store page template; Replace puts the bundle id where {0} stands.
        /// </summary>
        private const string URL_RATE_APP_ANDROID   = "https://play.google.com/store/apps/details?id={0}";
        /// <summary>
        /// Localisation key whose value is used as the bundle id.
        /// </summary>
        private const string BUNDLE_ID_NODE         = "ANDROID_RATE_APP_BUNDLE_ID";
        private bool _showScreen = false;
    #endregion

    #region Methods
    protected override void Awake()
        {
            base.Awake();
            _instance = this;
        }

        protected override void OnRegisterScreen()
        {
            base.OnRegisterScreen();
            RemoteConfigFacade._pForceUpdatePopup = this;
        }

        protected override void OnShowScreen()
        {
            base.OnShowScreen();
            _showScreen = true;
        }

        protected override void Update()
        {
            base.Update();
            if (_canvasGroup != null)
            {
                // At 4 per second a full fade in or out takes about 0.25 s.
                if (_showScreen)
                    _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime);
                else
                {
                    _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime);

                    if (MathProject.Approximately(_canvasGroup.alpha, 0.0f))
                    {
                        EndFlow();
                    }
                }
            }
        }

        public void OnUpdateBtnPressed()
        {
            // Starts the fade-out, so the popup ends its flow once alpha reaches zero.
            _showScreen = false;
            
            if (_animationButton != null)
            {
                _animationButton.Play();
            }
            
            string url = "";

            string node = LocalisationFacade.Instance?.GetString(BUNDLE_ID_NODE);

            // Without a bundle id the url stays empty; an error is logged and OpenURL still runs.
            if (!string.IsNullOrEmpty(node))
            {
                url = URL_RATE_APP_ANDROID.Replace("{0}", node);
            }
            else
            {
                Debug.LogError("[Screen_ForcedUpdate] localisation node for Android bundle identifer not found.");
            }


            Application.OpenURL(url);
        }
    #endregion
}
