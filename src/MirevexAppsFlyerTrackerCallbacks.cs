using System;
using UnityEngine;

/// <summary>
/// Receives the attribution SDK's callbacks (the SDK messages this object by name) and passes
/// the conversion data, a JSON string, on to the static listeners.
/// </summary>
public class MirevexAppsFlyerTrackerCallbacks : MonoBehaviour
{
    public static event Action<string> _pOnReceiveConversionData;
    public static event Action<string> _pOnReceiveConversionDataWithError;

    public void ReceiveConversionData(string conversionData)
    {
        if (_pOnReceiveConversionData != null)
        {
            _pOnReceiveConversionData(conversionData);
        }
    }

    public void ReceiveConversionDataWithError(string error)
    {
        if (_pOnReceiveConversionDataWithError != null)
        {
            _pOnReceiveConversionDataWithError(error);
        }
    }
}
