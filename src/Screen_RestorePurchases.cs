/*
 * Restore purchases popup that keeps a static reference to itself for other code to reach. Its
 * close button ends the flow, then asks the ad facade for an interstitial and logs an analytics
 * event in the callback.
 */
using UnityEngine;
using _ContentAssets.Project.Scripts.Common;

/// <summary>
/// Screen for restoring purchases.
/// </summary>
public class Screen_RestorePurchases : ScreenBaseProject
{
  private const string DEBUG_LOG_PREFIX = "[Screen_RestorePurchases] ";

  private static Screen_RestorePurchases _instance;

  public static Screen_RestorePurchases _pInstance
  {
    get { return _instance; }
  }

  #region MonoBehaviour functions

  protected override void Awake()
  {
    base.Awake();

    if (_instance == null)
    {
      _instance = this;
    }
  }

  #endregion

  #region Public functions

  /// <summary>
  /// Called when cancel button is pressed.
  /// </summary>
  public void OnCloseBtn()
  {
    // The flow ends before the interstitial is requested, and no ad is requested when
    // ProjectAdFacade has no instance.
    EndFlow();

    ProjectAdFacade._pInstance?.ShowInterstitial(() => 
    {
      AnalyticsManager.OnInterstitialWatched("popup_closed", "restore_purchases");
    }, null);
  }

  #endregion

  #region private functions

  private void OnDestroy()
  {
    if (_instance != null)
    {
      _instance = null;
    }
  }

  #endregion
}
