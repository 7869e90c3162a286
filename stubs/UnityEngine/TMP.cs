// Stand-in for TMPro (TextMesh Pro): TMP_Text, TextMeshProUGUI, font assets and the text option enums.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Center = 514, Bottom = 1026, BottomRight = 1028
    }

    public enum TextOverflowModes { Overflow }

    [Flags]
    public enum FontStyles { Normal = 0, Bold = 1 }

    public abstract partial class TMP_Asset : ScriptableObject { }

    public partial class TMP_FontAsset : TMP_Asset { }

    public static partial class MaterialReferenceManager
    {
        private static readonly System.Collections.Generic.Dictionary<string, TMP_FontAsset> fonts = new System.Collections.Generic.Dictionary<string, TMP_FontAsset>();
        public static void AddFontAsset(TMP_FontAsset fontAsset) { if (fontAsset != null) fonts[fontAsset.name] = fontAsset; }
    }

    public abstract partial class TMP_Text : MaskableGraphic
    {
        private string textRaw = "";
        public virtual string text { get { return textRaw; } set { textRaw = value ?? ""; } }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public bool richText { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public FontStyles fontStyle { get; set; }
        public float outlineWidth { get; set; }
        public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
        public Vector4 margin { get; set; }
        public float alpha { get { return color.a; } set { Color c = color; c.a = value; color = c; } }

        // A rough measure: each visible character half an em wide, one line per text line.
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            // The width and height arguments are ignored, so no line ever wraps here, unlike
            // TextMesh Pro, which wraps the text to the width it is given.
            string plain = richText ? Regex.Replace(text ?? "", "<[^>]*>", "") : text ?? "";
            string[] lines = plain.Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * fontSize * 0.55f, lines.Length * fontSize * 1.2f);
        }
        public Vector2 GetPreferredValues() => GetPreferredValues(text, float.PositiveInfinity, float.PositiveInfinity);
        public float preferredWidth => GetPreferredValues().x;
        public float preferredHeight => GetPreferredValues().y;
    }

    public partial class TextMeshProUGUI : TMP_Text { }
}
