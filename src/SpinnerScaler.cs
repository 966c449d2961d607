/*
 * Every frame, places this RectTransform and the _banner at fixed anchored positions chosen by
 * DeviceInfoFacade._pIsTablet. It returns early if either is missing, and it overrides any other
 * positioning of them each frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpinnerScaler : MonoBehaviour
{
    [SerializeField] private RectTransform _banner;
    private RectTransform _rect;

    private void Awake()
    {
        _rect = GetComponent<RectTransform>();        
    }

    // Update is called once per frame
    void Update()
    {
        if (_rect == null) return;
        if (_banner == null) return;

        if (DeviceInfoFacade._pIsTablet)
        {
            _rect.anchoredPosition = new Vector3(0, 19, 0);
            _banner.anchoredPosition = new Vector3(0, -300, 0);
        }
        else
        {
            _rect.anchoredPosition = new Vector3(0, -58, 0);
            _banner.anchoredPosition = new Vector3(0, -395, 0);
        }

    }
}
