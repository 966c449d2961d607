using UnityEngine;

/// <summary>
/// The "Loading" scene's step: once start-up initialisation has finished, it asks the location
/// controller for the merge game, whose scene then replaces this one.
/// </summary>
public class LoadingSceneStep : MonoBehaviour
{
    private bool _requested;

    private void Update()
    {
        InitialisationProxy.Initialiser proxy = FindObjectOfType<InitialisationProxy.Initialiser>();
        if (_requested || (proxy != null && !proxy._pIsFinished))
        {
            return;
        }

        _requested = ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.MERGE_GAME);
    }
}
