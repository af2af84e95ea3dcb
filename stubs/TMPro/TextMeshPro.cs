// Stand-in for TextMesh Pro: UI text that holds its string and parses rich-text tags for its
// character count; font assets with their character table; the input field's text.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public class TMP_Text : Graphic
    {
        public string text { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;

        public void SetText(string sourceText) => text = sourceText;

        /// <summary>Counts the characters that show: rich-text tags such as &lt;b&gt; are left out.</summary>
        public TMP_TextInfo GetTextInfo(string sourceText) => new TMP_TextInfo
        {
            characterCount = Regex.Replace(sourceText ?? "", "<[^<>]*>", "").EnumerateRunes().Count()
        };
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Glyph { }

    public class TMP_FontAsset : Object
    {
        public Dictionary<int, TMP_Glyph> characterDictionary { get; } = new Dictionary<int, TMP_Glyph>();
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        public string text { get; set; } = "";
    }
}
