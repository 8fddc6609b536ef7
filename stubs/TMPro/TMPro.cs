// Stand-in for TextMesh Pro (TMPro): text components and the input field as plain holders of their values with
// their events. Nothing is drawn: a text's pages are the parts its <page> tags split it into.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260,
        Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
        MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100
    }

    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_TextInfo
    {
        public int pageCount;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] private TMP_FontAsset m_fontAsset;
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private bool m_isRightToLeft;
        private readonly TMP_TextInfo info = new TMP_TextInfo { pageCount = 1 };
        private int page = 1;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                m_text = value ?? "";
                ForceMeshUpdate();
            }
        }

        public void SetText(string sourceText) => text = sourceText;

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

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set { m_textAlignment = value; }
        }

        public bool isRightToLeftText
        {
            get { return m_isRightToLeft; }
            set { m_isRightToLeft = value; }
        }

        public int pageToDisplay
        {
            get { return page; }
            set { page = value; }
        }

        public TMP_TextInfo textInfo => info;

        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // The page count here is only the number of parts the text splits into at <page> tags,
            // with no layout done; TextMesh Pro builds the mesh and counts pages from the laid-out
            // text, so in this stub overflow and font size never add pages.
            info.pageCount = m_text.Split(new[] { "<page>" }, StringSplitOptions.None).Length;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [Serializable]
        public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private string m_Text = "";
        [SerializeField] private ContentType m_ContentType;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; ForceLabelUpdate(); }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (m_CharacterLimit > 0 && v.Length > m_CharacterLimit) v = v.Substring(0, m_CharacterLimit);
                if (v == m_Text) return;
                m_Text = v;
                ForceLabelUpdate();
                m_OnValueChanged.Invoke(v);
            }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set { m_ContentType = value; ForceLabelUpdate(); }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set { m_CharacterLimit = value; text = m_Text; }
        }

        public char asteriskChar
        {
            get { return m_AsteriskChar; }
            set { m_AsteriskChar = value; ForceLabelUpdate(); }
        }

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public SelectionEvent onSelect { get { return m_OnSelect; } set { m_OnSelect = value; } }

        public SelectionEvent onDeselect { get { return m_OnDeselect; } set { m_OnDeselect = value; } }

        /// <summary>Shows the text in the text component, masked while the content type is Password.</summary>
        public void ForceLabelUpdate()
        {
            if (!m_TextComponent) return;
            m_TextComponent.text = m_ContentType == ContentType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
        }

        public override void Select()
        {
            base.Select();
            m_OnSelect.Invoke(m_Text);
        }

        internal override void Deselected() => m_OnDeselect.Invoke(m_Text);
    }
}
