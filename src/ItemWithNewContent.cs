using UnityEngine;

public class ItemWithNewContent : MonoBehaviour
{
    public GameObject _goNewPip;

    /// <summary>
    /// Write-only: setting it shows or hides the pip, and reading is not possible.
    /// </summary>
    public bool _pNewContent
    {
        set
        {
            // activeInHierarchy is false under an inactive parent, so SetActive may be repeated
            // there.
            if(_goNewPip!=null && _goNewPip.activeInHierarchy!=value)
            {
                _goNewPip.SetActive(value);
            }
        }
    }
}
