// Part of the "Loading" scene as the start builds it: once start-up initialisation has finished, it asks the location
// controller for the merge game, whose scene then replaces this one.
using UnityEngine;

namespace Play
{
    public class LoadingSceneStep : MonoBehaviour
    {
        bool _requested;

        void Update()
        {
            var proxy = FindObjectOfType<InitialisationProxy.Initialiser>();
            if (_requested || (proxy != null && !proxy._pIsFinished)) return;
            _requested = ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.MERGE_GAME);
        }
    }
}
