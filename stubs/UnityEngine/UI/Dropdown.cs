// Stand-in for Unity: Dropdown, a list of options with the chosen index; choosing another raises onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] string m_Text;
            public string text { get => m_Text; set => m_Text = value; }
        }

        [SerializeField] List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] int m_Value;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();

        /// <summary>
        /// Clamps the index to the new list through value, raising onValueChanged if it moves;
        /// Unity's setter only refreshes the caption.
        /// </summary>
        public List<OptionData> options { get => m_Options; set { m_Options = value; this.value = m_Value; } }

        public int value
        {
            get => m_Value;
            set
            {
                int v = Mathf.Clamp(value, 0, Mathf.Max(0, m_Options.Count - 1));
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> texts)
        {
            foreach (var t in texts) m_Options.Add(new OptionData { text = t });
        }
    }
}
