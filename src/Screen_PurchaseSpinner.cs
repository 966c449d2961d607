using UnityEngine;
using UnityEngine.UI;
using _ContentAssets.Project.Scripts.Common;

/// <summary>
/// Screen shown while purchase has been started and has not yet finished
/// </summary>
public class Screen_PurchaseSpinner : ScreenBaseProject
{
  private const string DEBUG_LOG_PREFIX = "[Screen_PurchaseSpinner] ";

  private static Screen_PurchaseSpinner _instance;

  public static Screen_PurchaseSpinner _pInstance
  {
    get { return _instance; }
  }

  #region MonoBehaviour functions

  protected override void Awake()
  {
    base.Awake();

    // Only the first instance registers; a later one leaves the existing reference in place.
    if (_instance == null)
    {
      _instance = this;
    }
  }

  private void OnDestroy()
  {
    // Clears the static reference so it does not point at a destroyed object after this screen
    // goes away.
    if (_instance != null)
    {
      _instance = null;
    }
  }

  #endregion
}
