/*
 * Serializable description of one purchasable bundle: a store product id plus the rewards and
 * tuning numbers it grants. Name, product id and the first-purchase flag have no setters, so they
 * come only from serialized data. Forest level, rewards, times value and hours have setters so
 * that Bundles.Configure can overwrite them at runtime.
 */
using UnityEngine;
using System;

[Serializable]
public class Bundle
{
    [SerializeField]
    private string _name;
    public string _pName
    {
        get
        {
            return this._name;
        }
    }

    [SerializeField]
    private string _productId;
    public string _pProductId
    {
        get
        {
            return this._productId;
        }
    }

    [SerializeField]
    private int _forestLevel;
    public int _pForestLevel
    {
        get
        {
            return this._forestLevel;
        }
        set
        {
            this._forestLevel = value;
        }
    }

    /// <summary>
    /// Replaced as a whole array by Bundles.Configure, and that array is empty when no amount it
    /// reads is above 0.
    /// </summary>
    [SerializeField]
    private Reward[] _rewards;
    public Reward[] _pRewards
    {
        get
        {
            return this._rewards;
        }
        set
        {
            this._rewards = value;
        }
    }

    [SerializeField]
    private int _timesValue;
    public int _pTimesValue
    {
        get
        {
            return this._timesValue;
        }
        set
        {
            this._timesValue = value;
        }
    }

    [SerializeField]
    private float _cost;
    [SerializeField]
    private float _prevCost;
    
    [SerializeField]
    private int _hours;
    public int _pHours
    {
        get
        {
            return this._hours;
        }
        set
        {
            this._hours = value;
        }
    }

    [SerializeField]
    private bool _onlyValidIfFirstPurchase;
    public bool _pOnlyValidIfFirstPurchase
    {
        get
        {
            return this._onlyValidIfFirstPurchase;
        }
    }
}
