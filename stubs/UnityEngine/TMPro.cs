// Stand-in for the Unity engine: TextMeshPro's text components (text kept, nothing laid out or drawn).
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public struct TMP_LinkInfo
    {
        internal string linkId;
        public string GetLinkID() => linkId;
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        static readonly Regex s_link = new Regex("<link=\"?([^\">]*)\"?>(.*?)</link>", RegexOptions.Singleline);

        [SerializeField] protected string m_text = "";
        TMP_TextInfo _textInfo;

        public virtual string text
        {
            get => m_text;
            set
            {
                m_text = value ?? "";
                _textInfo = null;
            }
        }

        // The links of the text (<link="id">text</link>); no characters are laid out.
        public TMP_TextInfo textInfo
        {
            get
            {
                if (_textInfo != null)
                    return _textInfo;
                var links = new List<TMP_LinkInfo>();
                foreach (Match m in s_link.Matches(m_text))
                    links.Add(new TMP_LinkInfo { linkId = m.Groups[1].Value });
                return _textInfo = new TMP_TextInfo { linkInfo = links.ToArray() };
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public static class TMP_TextUtilities
    {
        // Nothing is laid out on screen, so no link is ever under the pointer.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
    }
}
