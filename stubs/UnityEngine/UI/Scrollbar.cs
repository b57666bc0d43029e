// Stand-in for Unity: Scrollbar, a 0..1 value snapped to numberOfSteps when that is above one.
namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;
        [SerializeField] int m_NumberOfSteps;

        public int numberOfSteps { get => m_NumberOfSteps; set { m_NumberOfSteps = value; this.value = m_Value; } }
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                m_Value = v;
            }
        }
    }
}
