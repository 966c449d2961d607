/*
 * ScriptableObject asset holding the list of daily offers, searchable by product id.
 */
using System;
using UnityEngine;

public class DailyOffers : ScriptableObject
{
    // Constants: Private
    private const string DEBUG_LOG_PREFIX = "[DailyOffers] ";

    // Custom Message Types
    [SerializeField]
    private DailyOffer[] _offers;

    // Properties: Public
    public DailyOffer[] _pOffers
    {
        get
        {
            return _offers;
        }
    }

    // Functions: Public
    public DailyOffer FindOfferByProductId(string productId)
    {
        // Returns the first offer whose product id equals the given one, or null if none does.
        return Array.Find(_offers, o => o._pProductId == productId);
    }
}
