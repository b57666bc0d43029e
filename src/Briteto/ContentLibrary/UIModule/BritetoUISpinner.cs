/*
 * Base for a value spinner that shows a stored value through a text add-on, with optional typing
 * in a TMP input field and minus and plus buttons. Every write goes through the Value setter,
 * which runs the subclass's ValidateValue, redraws the text and raises OnValueChanged. The buttons
 * call the subclass step methods, which write Value. The input field's end-of-edit parses the text
 * with ValidateInputString before assigning Value. Subclasses supply parsing, validation,
 * stepping, formatting and optional value-to-text overrides.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Briteto.ContentLibrary.UIModule
{
    public abstract class BritetoUISpinner<T> : BritetoBehaviour
    {
        [Serializable]
        public class ValueChangedEvent : UnityEvent<T>
        {
        }
        /// <summary>
        /// Pairs one value with fixed text; when the current value equals it, RefreshText shows
        /// that text instead of the formatted value.
        /// </summary>
        [Serializable]
        protected class ValueToTextOverride
        {
            public T value;
            public string stringOverride;
        }

        [SerializeField] private T value;
        public ValueChangedEvent OnValueChanged = new ValueChangedEvent();

        [SerializeField]
        private TMP_InputField inputField;
        [SerializeField]
        private bool localiseValue = false;
        [SerializeField]
        private BritetoTextMeshProAddOn britetoTextAddon;
        
        [SerializeField]
        private Button minusButton;
        [SerializeField]
        private Button plusButton;
        [SerializeField]
        private BritetoTextMeshProAddOn suffixText;

        public abstract void MinusStepValue();
        public abstract void PlusStepValue();
        public abstract T ValidateInputString(string textInput);
        public abstract T ValidateValue(T newValue);

        public T Value
        {
            get 
            { 
                return value;
            }
            set
            {
                // The stored value is the validated one, and the event below receives it rather
                // than the value passed in.
                this.value = ValidateValue(value);
                RefreshText();
                // Raised on every assignment, even when the value does not change, for example
                // when SetMinMax reassigns Value to itself.
                if (OnValueChanged != null)
                {
                    OnValueChanged.Invoke(this.value);
                }
            }
        }
        public TMP_InputField InputField
        {
            get { return inputField; }
            // Moves the end-of-edit listener from the old field to the new one, so a field
            // assigned here is wired without Awake and a replaced field stops driving this
            // spinner.
            set
            {
                if(inputField != null)
                {
                    inputField.onEndEdit.RemoveListener(ValidateInputStringInternal);
                }
                inputField = value;
                if(inputField != null)
                {
                    inputField.onEndEdit.AddListener(ValidateInputStringInternal);
                }
            }
        }
        public Button MinusButton
        {
            get { return minusButton; }
            // Same listener hand-over as InputField, for the minus step.
            set
            {
                if (minusButton != null)
                {
                    minusButton.onClick.RemoveListener(MinusStepValue);
                }
                minusButton = value;
                if (minusButton != null)
                {
                    minusButton.onClick.AddListener(MinusStepValue);
                }
            }
        }
        public Button PlusButton
        {
            get { return plusButton; }
            // Same listener hand-over as InputField, for the plus step.
            set
            {
                if (plusButton != null)
                {
                    plusButton.onClick.RemoveListener(PlusStepValue);
                }
                plusButton = value;
                if (plusButton != null)
                {
                    plusButton.onClick.AddListener(PlusStepValue);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Reassigning the serialized value runs validation and draws the first text before the
            // listeners are added; it also raises OnValueChanged once with the starting value.
            Value = value;

            // Fields set in the Inspector are wired here, since deserialization does not run the
            // property setters.
            if (minusButton)
            {
                minusButton.onClick.AddListener(MinusStepValue);
            }
            if (plusButton)
            {
                plusButton.onClick.AddListener(PlusStepValue);
            }
            if (inputField)
            {
                inputField.onEndEdit.AddListener(ValidateInputStringInternal);
            }
        }

        /// <summary>
        /// Override text wins. The first override whose value equals the current value is shown and
        /// the suffix is hidden; otherwise ValueToTextInternal formats the value and the suffix is
        /// shown. The input field then copies the add-on's DisplayText, so both show the same
        /// string.
        /// </summary>
        public void RefreshText()
        {
            bool stringOverriden = false;
            ValueToTextOverride[] valueStringOverrides = GetValueStringOverrides();
            if (valueStringOverrides != null)
            {
                int findIndex = Array.FindIndex(valueStringOverrides, x => x.value.Equals(value));
                if (findIndex >= 0)
                {
                    stringOverriden = true;
                    britetoTextAddon.SetText(valueStringOverrides[findIndex].stringOverride, false);
                    if (suffixText != null)
                    {
                        suffixText.TextComponent.enabled = false;
                    }
                }
            }
            if (!stringOverriden)
            {
                string valueText = ValueToTextInternal();
                if (!localiseValue)
                {
                    // Without localisation the formatted text is passed as the argument of a {0}
                    // pattern; with it, the text itself is passed together with false.
                    britetoTextAddon.SetText("{0}", valueText);
                }
                else
                {
                    britetoTextAddon.SetText(valueText, false);
                }
                if (suffixText != null)
                {
                    suffixText.TextComponent.enabled = true;
                }
            }
            if (InputField != null)
            {
                InputField.text = britetoTextAddon.DisplayText;
            } 
        }
        /// <summary>
        /// Extra hook between RefreshText and ValueToText, so a subclass can change what is
        /// displayed without changing ValueToText.
        /// </summary>
        protected virtual string ValueToTextInternal()
        {
            return ValueToText();
        }

        protected virtual string ValueToText()
        {
            return value.ToString();
        }

        /// <summary>
        /// Handler for the input field's end-of-edit. In the numeric subclasses, unparseable text
        /// yields the current Value, and the result goes through Value so it is redrawn and
        /// reported.
        /// </summary>
        public void ValidateInputStringInternal(string textInput)
        {
            T inputValue = ValidateInputString(textInput);
            inputValue = ValidateValue(inputValue);
            Value = inputValue;
        }

        /// <summary>
        /// Returning null, as here, disables overrides; the numeric subclasses return their
        /// serialized override arrays.
        /// </summary>
        protected virtual ValueToTextOverride[] GetValueStringOverrides()
        {
            return null;
        }
    }
}
