/*
 * Snaps a horizontal strip of CustomSlot items so that the slot nearest the _center marker ends up
 * centred. SetUp must run first: it stores the slots, sizes the distance buffer, derives the slot
 * spacing and jumps to the current hat. Each Update picks the nearest slot into _elementIndex.
 * While _isdragging is false, it eases _contents toward that slot's offset.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Scroller : MonoBehaviour
{
    private const string DEBUG_LOG_PREFIX = "[Scroller] ";
    [SerializeField] private RectTransform _contents;
    [SerializeField] private RectTransform _center;
    private int _initIndex = 0;
    private float[] _distance;
    private bool _isdragging = false;
    private int _elementDistance;

    private int _elementIndex;
    public int _pElementIndex
    {
        get
        {
            return _elementIndex;
        }
    }
    
    private int _totalElements;

    private CustomSlot[] _customSlots;

    private void Update()
    {
        if (_customSlots == null) return;
        if (_customSlots.Length == 0) return;
        for (int i = 0; i < _customSlots.Length; i++)
        {
            // Only world x positions are compared, so vertical offset does not count.
            _distance[i] = Mathf.Abs(_center.transform.position.x - _customSlots[i].transform.position.x);
        }

        float miniDistance = Mathf.Min(_distance);

        for (int i = 0; i < _customSlots.Length; i++)
        {
            Debug.Log(miniDistance + " " + _distance[i]);
            // On ties the highest index wins, because later matches overwrite _elementIndex.
            if (miniDistance == _distance[i])
            {
                _elementIndex = i;
            }
        }

        if (!_isdragging)
        {
            // The target x is the index times the negative spacing; for example, spacing 250 and
            // index 3 give -750.
            MoveToElement(_elementIndex * -_elementDistance);
        }
    }

    public void SetUp(CustomSlot[] slots)
    {
        _customSlots = slots;
        _distance = new float[_customSlots.Length];
        // Needs at least two slots and assumes even spacing; the gap between the first two is
        // truncated to a whole number.
        _elementDistance = (int) Mathf.Abs(slots[1].GetComponent<RectTransform>().anchoredPosition.x -
                                           slots[0].GetComponent<RectTransform>().anchoredPosition.x);

        int currentHat = OmNomController._pInstance._pCurrentHatIndex;
        
        // -1 means no hat is selected. Otherwise the content is placed directly on that slot
        // without easing.
        if (currentHat != -1)
        {
            _initIndex = currentHat;

            Vector2 pos = new Vector2(
                _initIndex * -_elementDistance,
                _contents.anchoredPosition.y);
            _contents.anchoredPosition = pos;
        }
    }

    private void MoveToElement(int position)
    {
        // With t = deltaTime * 10 at 60 frames per second, each frame covers about one sixth of
        // the remaining gap.
        float posX = Mathf.Lerp(_contents.anchoredPosition.x, position, Time.deltaTime * 10f);
        Vector2 pos = new Vector2(posX, _contents.anchoredPosition.y);
        _contents.anchoredPosition = pos;
    }

    public void StartDrag()
    {
    }

    public void EndDrag()
    {
    }
}
