// Stand-in for TextMeshPro (TMPro): text components and font assets holding what is set on them.
// No glyphs are laid out here.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Text components and font assets that store what is set on them without laying out any
    /// glyphs, unlike TextMeshPro.
    /// </summary>
    public enum TextAlignmentOptions { Top = 258, Center = 514, Bottom = 1026, MidlineLeft = 4097 }
    [Flags] public enum FontStyles { UpperCase = 16 }
    public enum TextOverflowModes { Overflow = 0 }

    public class TMP_FontAsset : UnityEngine.Object
    {
        public List<TMP_FontAsset> fallbackFontAssetTable { get; set; }
    }

    public class TMP_Text : Graphic
    {
        public string text { get; set; }
        public TMP_FontAsset font { get; set; }
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public FontStyles fontStyle { get; set; }
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public Vector4 margin { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
