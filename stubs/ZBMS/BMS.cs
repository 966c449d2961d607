// Plain stand-in for the ZBMS banner SDK: no banner is ever loaded, so none is ready and Show closes at once.
using System;
using UnityEngine;

namespace ZBMS
{
    public class Banner
    {
        public class Type
        {
            public static readonly Type CROSS_PROMO = new Type("CROSS_PROMO");
            public static readonly Type INTERSTITIAL = new Type("INTERSTITIAL");

            readonly string _name;
            Type(string name) { _name = name; }
            public override string ToString() => _name;
        }
    }

    public class BMS : MonoBehaviour
    {
        public string locale = "en";
        public bool soundEnabled = true;

        public bool IsReadyToShow(Banner.Type type) => false;

        public void Show(Banner.Type type, Canvas canvas, Action onClose, Action<string, string, string> onShow, Action<string, string, string> onClick)
        {
            Debug.Log("[BMS] Show " + type + ": no banner to show; closing");
            if (onClose != null) onClose();
        }
    }
}

namespace Zeptolab.Bms { internal static class NamespaceMarker { } }
namespace Zeptolab.BmsSDK.Integration.Api.Basic.Common { internal static class NamespaceMarker { } }
