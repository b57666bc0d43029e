/*
 * A Unity UI Text whose shown string is rebuilt on every read of text. The stored raw string is
 * either formatted directly with formatArgs or passed through LocalisationManager, then forced to
 * upper or lower case if overrideLetterCase asks. The setters and the SetText and SetFormatArgs
 * methods only store raw values and call SetAllDirty, so the graphic rebuilds and reads text
 * again. Language changes arrive through ILocalisationLanguageChanged and also just mark the
 * graphic dirty.
 */
using System;
using Briteto.ContentLibrary.LocalisationModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.ContentLibrary.UIModule
{
    [Obsolete("Class BritetoText has been deprecated. Use TextMeshProUGUI & BritetoTextMeshProAddOn components instead.")]
    [ExecuteInEditMode]
    public class BritetoText : Text, ILocalisationLanguageChanged
    {
        [SerializeField] protected bool shouldLocalise = true;
        [SerializeField] protected bool shouldUsePlatformSpecific = false;
        /// <summary>
        /// Arguments for the raw text's placeholders; null is treated as no arguments when
        /// formatting without localisation.
        /// </summary>
        [SerializeField] protected string[] formatArgs;
        [SerializeField] protected LetterCase overrideLetterCase = LetterCase.Default;

        public bool ShouldLocalise
        {
            get { return shouldLocalise; }
            set { shouldLocalise = value; SetAllDirty(); }
        }
        public bool ShouldUsePlatformSpecific
        {
            get { return shouldUsePlatformSpecific; }
            set { shouldUsePlatformSpecific = value; SetAllDirty(); }
        }

        public override string text
        {
            get
            {
                string temp;

                if (LocalisationManager.Instance == null || !shouldLocalise)
                {
                    // Without a manager instance or with localisation off, the raw text is
                    // formatted as it is; a placeholder such as {1} with fewer than two arguments
                    // makes string.Format throw a FormatException.
                    temp = string.Format(m_Text, formatArgs ?? new string[0]);
                }
                else
                {
                    temp = supportRichText ? LocalisationManager.ParseWithRichTextTags(m_Text, ShouldUsePlatformSpecific, formatArgs) : LocalisationManager.Parse(m_Text, ShouldUsePlatformSpecific, formatArgs);
                }

                // Default and any other case value return the string unchanged; ToUpper and
                // ToLower use the current culture.
                switch (overrideLetterCase)
                {
                    case (LetterCase.Uppercase):
                        return temp.ToUpper();

                    case (LetterCase.Lowercase):
                        return temp.ToLower();
                }

                return temp;
            }
            set
            {
                // Stores only the raw string, so reading text back gives the formatted, localised
                // and recased result, not this value.
                m_Text = value;
                SetAllDirty();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            LocalisationManager.AddLanguageChangedListener(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Listening starts in Awake and again in OnEnable and stops in OnDisable and
            // OnDestroy, so a re-enabled component resumes receiving language changes.
            LocalisationManager.AddLanguageChangedListener(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            LocalisationManager.RemoveLanguageChangedListener(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LocalisationManager.RemoveLanguageChangedListener(this);
        }

        public void OnLanguageChanged(string newLanguageCode)
        {
            // Only marks the graphic dirty; the rebuild reads text again and so picks up the new
            // language.
            SetAllDirty();
        }

        public virtual void SetText(string newText, bool clearFormatArgs = false)
        {
            m_Text = newText;
            if (clearFormatArgs)
                formatArgs = null;

            SetAllDirty();
        }

        public void SetText(string newText, params string[] args)
        {
            m_Text = newText;
            // The params array is kept as passed, so a caller-supplied array is shared and later
            // ReplaceFormatArg calls write into it.
            this.formatArgs = args;
            SetAllDirty();
        }

        public void SetFormatArgs(params string[] args)
        {
            this.formatArgs = args;
            SetAllDirty();
        }

        /// <summary>
        /// Only overwrites a slot that already exists: it never grows formatArgs and returns false
        /// when formatArgs is null or IsInRange rejects the index.
        /// </summary>
        public virtual bool ReplaceFormatArg(int index, string value)
        {
            if (formatArgs != null && IntExtensions.IsInRange(index, 0, formatArgs.Length))
            {
                formatArgs[index] = value;
                SetAllDirty();
                return true;
            }

            return false;
        }
    }
}
