/*
 * Forwards OnSpinFinish to _OnSpinFinished subscribers, and PlayTick plays the one-shot sound
 * "DailySpinnerTick" only when SoundFacade exists.
 */
using System;
using UnityEngine;

public class SpinnerEventHandler : MonoBehaviour
{
    public event Action _OnSpinFinished;
    
    public void OnSpinFinish()
    {
        if (_OnSpinFinished != null)
        {
            _OnSpinFinished();
        }
    }

    public void PlayTick()
    {
        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("DailySpinnerTick");
        }
    }
}
