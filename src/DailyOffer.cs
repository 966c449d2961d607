/*
 * Holds one daily offer entry as serialized data and exposes it through read-only properties.
 */
using UnityEngine;

[System.Serializable]
public class DailyOffer 
{
    // Constants: Private
    private const string DEBUG_LOG_PREFIX = "[DailyOffer] ";

    // Custom Message Types: Private
    [SerializeField]
    private string _name;
    [SerializeField]
    private string _localNode;
    /// <summary>
    /// ControllerIAP finds the offer through this id, via DailyOffers.FindOfferByProductId, when a
    /// purchase completes.
    /// </summary>
    [SerializeField]
    private string _productId;
    /// <summary>
    /// Unlocked on both purchase and restore.
    /// </summary>
    [SerializeField]
    private Hat.eHatType _hatType;
    [SerializeField]
    private float _percentage;
    /// <summary>
    /// Granted on a fresh purchase only; a restore skips it.
    /// </summary>
    [SerializeField]
    private int _gems;
    [SerializeField]
    private int _valueTimes;
    [SerializeField]
    private float _cost;
    [SerializeField]
    private float _prevCost;
    [SerializeField]
    private Sprite _omNomSprite;

    // Properties: Public
    public string _pName
    {
        // Upper-cased, this name is the key ControllerDailyOffer saves and matches on restore, so
        // names differing only in case count as the same offer.
        get
        {
            return _name;
        }
    }

    public string _pLocalNode
    {
        get
        {
            return _localNode;
        }
    }

    public string _pProductId
    {
        get
        {
            return _productId;
        }
    }

    public Hat.eHatType _pHatType
    {
        get
        {
            return _hatType;
        }
    }

    public int _pGems
    {
        get
        {
            return _gems;
        }
    }

    public int _pValueTimes
    {
        get
        {
            return _valueTimes;
        }
    }

    public Sprite _pOmNomSprite
    {
        get
        {
            return _omNomSprite;
        }
    }

    public float _pPercentage
    {
        get
        {
            return _percentage;
        }
    }
}
