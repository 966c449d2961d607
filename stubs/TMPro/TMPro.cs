// Plain stand-in for TextMesh Pro (TMPro): text components that hold their text, colour and font material.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        Material _sharedMaterial, _fontMaterial;

        public virtual string text { get; set; } = "";
        public void SetText(string sourceText) => text = sourceText;

        // Reading fontMaterial gives this text its own copy of the assigned material, so changing it leaves other texts alone.
        public Material fontMaterial
        {
            get => _fontMaterial ?? (_fontMaterial = _sharedMaterial != null ? new Material(_sharedMaterial) : new Material());
            set { _sharedMaterial = value; _fontMaterial = null; }
        }

        public void UpdateMeshPadding() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class ShaderUtilities
    {
        public const int ID_UnderlayColor = 1001;
    }
}
