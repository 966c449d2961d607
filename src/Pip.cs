using UnityEngine;

/// <summary>
/// One small indicator light of a row (LimitedAdPips: one pip per ad allowed, lit for each ad
/// watched): shows its "on" object or its "off" object.
/// </summary>
public class Pip : MonoBehaviour
{
    [SerializeField] private GameObject _goOn;
    [SerializeField] private GameObject _goOff;

    private bool _isOn;

    public bool _pIsOn
    {
        get { return _isOn; }
    }

    public void TurnOn(bool on)
    {
        _isOn = on;

        if (_goOn != null && _goOn.activeSelf != on)
        {
            _goOn.SetActive(on);
        }

        if (_goOff != null && _goOff.activeSelf == on)
        {
            _goOff.SetActive(!on);
        }
    }
}
