/*
 * Holds one decimal digit, which the up and down buttons step by one, wrapping from 9 to 0 and
 * from 0 to 9. It shows the digit in a text field and raises OnValueChanged only on a real change.
 */
namespace Briteto.VELNETIX
{
    using Briteto.ContentLibrary.UIModule;
    using System;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    /// <summary>
    /// One digit wheel (0 to 9, wrapping): several side by side make a number (default stake, form filter values).
    /// </summary>
    public class DialSpinner : BritetoBehaviour
    {
        [Serializable]
        public class ValueChangedEvent : UnityEvent<int> { }

        private const int DigitCount = 10;

        [Header("Scene Objects")]
        [SerializeField]
        private Button upButton;
        [SerializeField]
        private Button downButton;
        [SerializeField]
        private BritetoTextMeshProAddOn valueText;

        [SerializeField]
        private int value;

        public ValueChangedEvent OnValueChanged = new ValueChangedEvent();

        public int Value
        {
            get { return value; }
            set
            {
                // The double modulo keeps negative numbers in range: -1 gives ((-1 % 10) + 10) %
                // 10 = 9, and 12 gives 2.
                int digit = ((value % DigitCount) + DigitCount) % DigitCount;
                // Setting the digit it already holds neither refreshes the text nor raises the
                // event.
                if (digit == this.value)
                    return;

                this.value = digit;
                RefreshText();
                OnValueChanged.Invoke(digit);
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (upButton)
                upButton.onClick.AddListener(SpinUp);
            if (downButton)
                downButton.onClick.AddListener(SpinDown);
            // Shows the serialized starting value as set, without raising OnValueChanged.
            RefreshText();
        }

        public void SpinUp()
        {
            Value = value + 1;
        }

        public void SpinDown()
        {
            Value = value - 1;
        }

        private void RefreshText()
        {
            valueText.SetText("{0}", value.ToString());
        }
    }
}
