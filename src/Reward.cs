/*
 * Pairs a bundle item kind with an amount; only the constructor sets them, and Bundles.Configure
 * creates one only for amounts above 0.
 */
using UnityEngine;

[System.Serializable]
public class Reward
{
    [SerializeField]
    private ControllerBundles.eBundleItem _bundleItem;
    public ControllerBundles.eBundleItem _pBundleItem
    {
        get
        {
            return this._bundleItem;
        }
    }

    [SerializeField]
    private int _value;
    public int _pValue
    {
        get
        {
            return this._value;
        }
    }

    public Reward(ControllerBundles.eBundleItem item, int value)
    {
        this._bundleItem = item;
        this._value = value;
    }
}
