// Stands in for TextMesh Pro's UI text (TMPro.TMP_Text, TextMeshProUGUI): plain text state, nothing drawn.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        Left
    }

    public class TMP_FontAsset : ScriptableObject
    {
    }

    public struct TMP_LinkInfo
    {
        internal string linkId;

        public string GetLinkID()
        {
            return linkId;
        }
    }

    public class TMP_TextInfo
    {
        public int linkCount;
        public TMP_LinkInfo[] linkInfo;
    }

    public abstract class TMP_Text : Graphic
    {
        private static readonly Regex linkTag = new Regex("<link=\"?([^\">]*)\"?>");

        private string m_text = string.Empty;
        private TMP_FontAsset m_fontAsset;
        private float m_fontSize = 36f;
        private bool m_enableAutoSizing;
        private bool m_enableWordWrapping = true;
        private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }

        public bool enableAutoSizing
        {
            get { return m_enableAutoSizing; }
            set { m_enableAutoSizing = value; }
        }

        public bool enableWordWrapping
        {
            get { return m_enableWordWrapping; }
            set { m_enableWordWrapping = value; }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        // The links of the current text, read from its <link> tags.
        public TMP_TextInfo textInfo
        {
            // Built anew from the text on every read, whereas TextMesh Pro fills textInfo only
            // when it regenerates the text mesh.
            get
            {
                List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
                foreach (Match match in linkTag.Matches(m_text))
                {
                    links.Add(new TMP_LinkInfo { linkId = match.Groups[1].Value });
                }
                return new TMP_TextInfo { linkCount = links.Count, linkInfo = links.ToArray() };
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        // Nothing is laid out, so a tap anywhere on a text with links hits its first link.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return text != null && text.textInfo.linkCount > 0 ? 0 : -1;
        }
    }
}
