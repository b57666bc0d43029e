// Stand-in for Unity: Text, the legacy UI text component.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] bool m_RichText = true;

        public virtual string text { get => m_Text; set { m_Text = value; SetAllDirty(); } }
        public bool supportRichText { get => m_RichText; set { m_RichText = value; SetAllDirty(); } }
    }
}
