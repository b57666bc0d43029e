/*
 * Adds localisation and formatting to a sibling Unity Text. BritetoTextAddOn keeps its own raw
 * text and formatArgs and builds DisplayText from them the way BritetoText builds its text.
 * RefreshText then writes the result into the Text component, and every setter and language change
 * ends in RefreshText. The other two components fill format arguments of a
 * BritetoTextMeshProAddOn. BritetoTextDateTimeArgument writes a formatted date at one index, and
 * BritetoTextLocalisedArgument writes looked-up localisation strings at the indices it lists. Both
 * call EnsureFormatArgsSize on the target before ReplaceFormatArg and finish with SetDirty.
 */
using System;
using System.Collections.Generic;
using Briteto.ContentLibrary.LocalisationModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.ContentLibrary.UIModule
{
    [Obsolete("Class BritetoTextAddOn has been deprecated. Use TextMeshProUGUI & BritetoTextMeshProAddOn components instead.")]
    [ExecuteInEditMode]
    [RequireComponent(typeof(Text))]
    public class BritetoTextAddOn : BritetoBehaviour, ILocalisationLanguageChanged
    {
        [SerializeField] protected bool shouldLocalise = true;
        /// <summary>
        /// The raw source string; RefreshText overwrites the Text component's own text and never
        /// reads it back.
        /// </summary>
        [SerializeField] [TextArea(0, 10)] protected string text = string.Empty;
        [SerializeField] protected bool shouldUsePlatformSpecific = false;
        [SerializeField] protected string[] formatArgs;
        [SerializeField] protected LetterCase overrideLetterCase = LetterCase.Default;

        /// <summary>
        /// Cache for the Text lookup, filled lazily by TextComponent.
        /// </summary>
        private Text textComponent = null;

        public bool ShouldLocalise
        {
            get { return shouldLocalise; }
            set { shouldLocalise = value; RefreshText(); }
        }
        public bool ShouldUsePlatformSpecific
        {
            get { return shouldUsePlatformSpecific; }
            set { shouldUsePlatformSpecific = value; RefreshText(); }
        }

        /// <summary>
        /// Computed on each read and never stored; the rich-text choice follows the Text
        /// component's supportRichText. A placeholder without a matching argument makes the
        /// unlocalised string.Format throw.
        /// </summary>
        public virtual string DisplayText
        {
            get
            {
                string valueToReturn;

                if (LocalisationManager.Instance == null || !shouldLocalise)
                {
                    valueToReturn = string.Format(text, formatArgs ?? new string[0]);
                }
                else
                {
                    valueToReturn = TextComponent.supportRichText ? LocalisationManager.ParseWithRichTextTags(text, ShouldUsePlatformSpecific, formatArgs) : LocalisationManager.Parse(text, ShouldUsePlatformSpecific, formatArgs);
                }

                switch (overrideLetterCase)
                {
                    case (LetterCase.Uppercase):
                        return valueToReturn.ToUpper();

                    case (LetterCase.Lowercase):
                        return valueToReturn.ToLower();
                }

                return valueToReturn;
            }
        }

        public Text TextComponent
        {
            get
            {
                // Looks up an existing Text first and adds one only if none is returned, so the
                // first access can create a component.
                if (textComponent == null)
                    textComponent = GetComponent<Text>() ?? gameObject.AddComponent<Text>();

                return textComponent;
            }
        }

        protected virtual void Update()
        {
        }



        protected override void Awake()
        {
            base.Awake();
            LocalisationManager.AddLanguageChangedListener(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // As in BritetoText, the listener is added in Awake and OnEnable and removed in
            // OnDisable and OnDestroy.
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
            RefreshText();
        }

        /// <summary>
        /// Writes DisplayText, recased per overrideLetterCase, into the Text component; this is the
        /// only place the visible Text is set.
        /// </summary>
        public virtual void RefreshText()
        {
            string temp = DisplayText;
            switch (overrideLetterCase)
            {
                case LetterCase.Uppercase:
                    temp = DisplayText.ToUpper();
                    break;

                case LetterCase.Lowercase:
                    temp = DisplayText.ToLower();
                    break;
            }

            TextComponent.text = temp;
        }


        public virtual void SetText(string newText, bool clearFormatArgs = false)
        {
            this.text = newText;
            // With clearFormatArgs, formatArgs becomes null, which DisplayText formats as no
            // arguments.
            if (clearFormatArgs)
                this.formatArgs = null;

            RefreshText();
        }

        public virtual void SetText(string newText, params string[] args)
        {
            this.text = newText;
            this.formatArgs = args;
            RefreshText();
        }

        public virtual void SetFormatArgs(params string[] args)
        {
            this.formatArgs = args;
            RefreshText();
        }

        public void EnsureFormatArgsSize(int requiredArgumentSize)
        {
            if (formatArgs == null)
            {
                // A null array is first allocated at requiredArgumentSize, and then checked like
                // any other.
                formatArgs = new string[requiredArgumentSize];
            }

            if (!IntExtensions.IsInRange(requiredArgumentSize, 0, this.formatArgs.Length))
            {
                // Array.Resize keeps existing entries and leaves the added slots null, with a new
                // length one more than requiredArgumentSize. For example, if this runs on a
                // length-2 array with requiredArgumentSize 5, the array becomes length 6 with
                // entries 0 and 1 kept.
                Array.Resize(ref formatArgs, requiredArgumentSize + 1);
            }
        }

        public virtual bool ReplaceFormatArg(int index, string value)
        {
            if (formatArgs != null && IntExtensions.IsInRange(index, 0, formatArgs.Length))
            {
                formatArgs[index] = value;
                RefreshText();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike ReplaceFormatArg, this grows the array first so the write at index fits; passing
        /// false for refeshText lets several arguments be set before a single RefreshText.
        /// </summary>
        public virtual void SetFormatArg(int index, string value, bool refeshText = true)
        {
            EnsureFormatArgsSize(index + 1);

            formatArgs[index] = value;

            if (refeshText)
                RefreshText();
        }
    }





    /// <summary>
    /// Keeps one format argument of a BritetoTextMeshProAddOn set to a DateTime, formatted with
    /// formatString, which can itself be a localisation key.
    /// </summary>
    public class BritetoTextDateTimeArgument : BritetoBehaviour, ILocalisationLanguageChanged
    {
        [SerializeField] private BritetoTextMeshProAddOn britetoTextAddon = null;
        [SerializeField] private DateTime dateTime = default;
        [SerializeField] private string formatString = null;
        /// <summary>
        /// When true, formatString is a key, and the value LocalisationManager.Get returns for it
        /// is used as the DateTime format.
        /// </summary>
        [SerializeField] private bool localisedFormatString = false;
        /// <summary>
        /// Index of the target's format argument that receives the date.
        /// </summary>
        [SerializeField] private int parameterIndex = 0;

        protected override void Awake()
        {
            base.Awake();
            // Listens only between Awake and OnDestroy, so language changes still reach it while
            // it is disabled.
            LocalisationManager.AddLanguageChangedListener(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LocalisationManager.RemoveLanguageChangedListener(this);
        }

        /// <summary>
        /// The target argument is written only here and on language changes with a localised
        /// format, never at startup.
        /// </summary>
        public void SetDate(DateTime dateTime)
        {
            this.dateTime = dateTime;
            UpdateTextElementParameter();
        }

        private void UpdateTextElementParameter()
        {
            TDebug.Assert(britetoTextAddon != null, "Localised Argument is missing britetoTextAddon reference", this.gameObject);

            if (britetoTextAddon != null)
            {
                // Makes sure the target has a slot at parameterIndex before replacing it.
                britetoTextAddon.EnsureFormatArgsSize(parameterIndex + 1);

                if (string.IsNullOrEmpty(formatString))
                {
                    // A null or empty format uses DateTime.ToString(), the current culture's
                    // default date and time pattern.
                    britetoTextAddon.ReplaceFormatArg(parameterIndex, dateTime.ToString(), true);
                }
                else
                {
                    string tempString;

                    if (localisedFormatString)
                    {
                        tempString = LocalisationManager.Get(formatString, false);
                    }
                    else
                    {
                        tempString = formatString;
                    }

                    // A format string that DateTime does not accept makes ToString throw a
                    // FormatException before anything is written.
                    britetoTextAddon.ReplaceFormatArg(parameterIndex, dateTime.ToString(tempString), true);
                }

                britetoTextAddon.SetDirty();
            }
        }

        public void OnLanguageChanged(string newLanguageCode)
        {
            // Only a localised format string depends on the language here, so other settings skip
            // the rewrite.
            if (localisedFormatString)
                UpdateTextElementParameter();
        }
    }









    /// <summary>
    /// Keeps chosen format arguments of a BritetoTextMeshProAddOn filled with localised strings,
    /// one per listed parameter index. It rewrites all of them whenever the language changes or a
    /// parameter is set.
    /// </summary>
    public class BritetoTextLocalisedArgument : BritetoBehaviour, ILocalisationLanguageChanged
    {
        [SerializeField] private BritetoTextMeshProAddOn britetoTextAddon = null;

        [SerializeField]
        private List<LocalisedArgument> localisedArguments = new List<LocalisedArgument>();

        [Serializable]
        public class LocalisedArgument
        {
            /// <summary>
            /// Localisation key; public and mutable so SetLocalisedParameter can retarget an
            /// existing entry in place.
            /// </summary>
            public string StringCode;
            [SerializeField]
            private int parameterIndex;

            public int ParameterIndex { get { return parameterIndex; } }

            public LocalisedArgument(string stringCode, int parameterIndex)
            {
                StringCode = stringCode;
                this.parameterIndex = parameterIndex;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            LocalisationManager.AddLanguageChangedListener(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            LocalisationManager.RemoveLanguageChangedListener(this);
        }

        public void ClearLocalisedParameters()
        {
            // Only forgets the list; strings already written into the target's arguments stay
            // there.
            localisedArguments.Clear();
        }

        public void SetLocalisedParameter(string localisationCode, int parameterIndex)
        {
            // Find returns the first entry with this index, so repeated calls for one index
            // replace its key instead of adding another entry.
            LocalisedArgument foundLocalisedParameter = localisedArguments.Find(x => x.ParameterIndex == parameterIndex);
            if (foundLocalisedParameter != null)
            {
                //Already in list so being updated.
                foundLocalisedParameter.StringCode = localisationCode;
            }
            else
            {
                //New one being set.
                foundLocalisedParameter = new LocalisedArgument(localisationCode, parameterIndex);
                localisedArguments.Add(foundLocalisedParameter);
            }

            // Rewrites every listed argument, not only the one just set.
            UpdateTextElementParameter();
        }

        private void UpdateTextElementParameter()
        {
            TDebug.Assert(britetoTextAddon != null, "Localised Argument is missing britetoTextAddon reference", this.gameObject);

            if (britetoTextAddon != null)
            {
                for (int i = 0; i < localisedArguments.Count; i++)
                {
                    string localisedString = LocalisationManager.Get(localisedArguments[i].StringCode, false);
                    // Each entry grows the target as needed, so indices may be set in any order.
                    britetoTextAddon.EnsureFormatArgsSize(localisedArguments[i].ParameterIndex + 1);

                    // Entries are written in list order, so if two share an index, the later
                    // entry's string remains.
                    britetoTextAddon.ReplaceFormatArg(localisedArguments[i].ParameterIndex, localisedString, false);
                }

                // SetDirty runs once, after all arguments are written.
                britetoTextAddon.SetDirty();
            }
        }

        public void OnLanguageChanged(string newLanguageCode)
        {
            UpdateTextElementParameter();
        }
    }
}
