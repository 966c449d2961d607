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
            // activeSelf reflects the pip's own state, independent of its parent's activity.
            if(_goNewPip!=null && _goNewPip.activeSelf!=value)
            {
                _goNewPip.SetActive(value);
            }
        }
    }
}
