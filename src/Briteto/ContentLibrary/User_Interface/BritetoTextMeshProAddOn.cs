/*
 * Keeps a TextMeshProUGUI's displayed string in step with a stored raw text, optional
 * localisation, format arguments, glyph tags and a forced letter case. Setters and listener
 * callbacks only raise a dirty flag. The behaviour manager then calls UpdateScript, which runs
 * RefreshText to build DisplayText and push it to the text component. Language changes, and
 * controller changes for the selected player when glyph tags are on, mark the text dirty again.
 * The dirty flag stays set while localisation is not ready, so the build is retried on later
 * updates until it succeeds.
 */
using System;
using Briteto.ContentLibrary.InputModule;
using Briteto.ContentLibrary.LocalisationModule;
using TMPro;
using UnityEngine;

namespace Briteto.ContentLibrary.UIModule
{
    /// <summary>
    /// Runs in edit mode too, so the label refreshes in the editor. Only one is allowed per object,
    /// and it sits beside the TextMeshProUGUI it drives.
    /// </summary>
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class BritetoTextMeshProAddOn : BritetoBehaviour, ILocalisationLanguageChanged, IPlaformControllerChanged
    {
        #region Variables
        [SerializeField] protected bool shouldLocalise = true;
        /// <summary>
        /// When shouldLocalise is set, this is passed to LocalisationManager's parse. Otherwise it
        /// is used directly as the string.Format pattern for formatArgs.
        /// </summary>
        [SerializeField] [TextArea(0, 10)] protected string text = string.Empty;    // Default is the raw text to be localised.

        [SerializeField] protected bool shouldUsePlatformSpecific = false;
        [SerializeField] protected bool supportsGlyphTag = false;
        /// <summary>
        /// Chooses whose controller changes trigger a refresh; see OnPlatformControllerChanged.
        /// </summary>
        [SerializeField] protected PlayerInputControllerType playerInputControllerType = PlayerInputControllerType.PrimaryPlayerOnly;
        /// <summary>
        /// Values for the {0}, {1} placeholders. In the non-localised path, null or empty means the
        /// raw text is shown unformatted.
        /// </summary>
        [SerializeField] protected string[] formatArgs;
        [SerializeField] protected LetterCase overrideLetterCase = LetterCase.Default;

        private TextMeshProUGUI textComponent = null;
        /// <summary>
        /// Set by the DisplayText getter. It is false when localisation was not ready, which keeps
        /// the component dirty.
        /// </summary>
        protected bool isDisplayTextValid = false;

        protected bool isDirty = false;
        /// <summary>
        /// True from Awake or OnEnable until the first refresh that produced valid text.
        /// </summary>
        protected bool wasAsleep = false;
        #endregion




        #region Property
        public event Action OnTextUpdated;

        public bool ShouldLocalise
        {
            get { return shouldLocalise; }
            set { shouldLocalise = value; SetDirty(); }
        }
        public bool ShouldUsePlatformSpecific
        {
            get { return shouldUsePlatformSpecific; }
            set { shouldUsePlatformSpecific = value; SetDirty(); }
        }
        public bool SupportsGlyphTag
        {
            get { return supportsGlyphTag; }
            // Turning glyph support on forces rich text so sprite tags render, and subscribes to
            // controller changes. This setter does not mark the text dirty.
            set
            {
                supportsGlyphTag = value;
                if (supportsGlyphTag)
                {
                    TextComponent.richText = true;
                    BritetoInputManager.AddPlatformControllerChangedListener(this);
                }
                else
                {
                    BritetoInputManager.RemovePlatformControllerChangedListener(this);
                }
            }
        }


        public string RawText
        {
            get { return text; }
        }

        public virtual string DisplayText
        {
            // Reading this has side effects: it records validity and may replace the text
            // component's sprite asset.
            get
            {
                isDisplayTextValid = true;

                string valueToReturn;
                if (!shouldLocalise)
                {
                    if (formatArgs != null && formatArgs.Length > 0)
                        valueToReturn = string.Format(text, formatArgs);
                    else
                        valueToReturn = text;
                }
                else
                {
                    // The text is still parsed and returned, but it is flagged invalid so
                    // RefreshText keeps the dirty flag and retries.
                    if (LocalisationManager.Instance == null || !LocalisationManager.Instance.Initialised)
                    {
                        isDisplayTextValid = false;
                    }

                    // The rich-text parse is chosen whenever the component has rich text enabled,
                    // which glyph support forces on.
                    valueToReturn = TextComponent.richText ? LocalisationManager.ParseWithRichTextTags(text, ShouldUsePlatformSpecific, formatArgs) : LocalisationManager.Parse(text, ShouldUsePlatformSpecific, formatArgs);
                }


                if (supportsGlyphTag)
                {
                    TMP_SpriteAsset newSpriteAsset = null;
                    // Glyph tags are resolved after localisation and formatting, so they may come
                    // from translated text or from arguments. A sprite asset found here replaces
                    // the component's.
                    valueToReturn = BritetoGlyphTagUtils.ParseGlyphTags(valueToReturn, ref newSpriteAsset);

                    if (newSpriteAsset != null)
                        TextComponent.spriteAsset = newSpriteAsset;
                }

                // Case is forced last, on the final string.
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

        public TextMeshProUGUI TextComponent
        {
            get
            {
                // Cached on first access. If GetComponent yields null, the component is added
                // instead.
                if (textComponent == null)
                    textComponent = GetComponent<TextMeshProUGUI>() ?? gameObject.AddComponent<TextMeshProUGUI>();

                return textComponent;
            }
        }



        #endregion




        #region Lifecycle
        protected override void Awake()
        {
            wasAsleep = true;
            base.Awake();
        }

        public override void UpdateScript()
        {
            // The dirty flag batches any number of changes between updates into a single rebuild.
            if (isDirty)
            {
                RefreshText();
            }
        }

        public override bool IsPaused()
        {
            return false;
        }

        public override void SetPaused(bool isPause, int pauseType)
        {

        }

        protected override void OnEnable()
        {
            wasAsleep = true;
            base.OnEnable();

            if (shouldLocalise)
            {
                LocalisationManager.AddLanguageChangedListener(this);
            }

            if (supportsGlyphTag)
            {
                if (TextComponent.richText == false)
                    TextComponent.richText = true;

                BritetoInputManager.AddPlatformControllerChangedListener(this);
            }

            // Forces a rebuild on the first update after enabling, picking up any language or
            // controller change missed while disabled.
            SetDirty();
            BritetoBehaviourManager.AddUpdate(this, 1000);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Listeners are removed whatever the current flags are, which covers subscriptions
            // made while the flags were on.
            LocalisationManager.RemoveLanguageChangedListener(this);
            BritetoInputManager.RemovePlatformControllerChangedListener(this);
            BritetoBehaviourManager.RemoveUpdate(this);
        }

        protected override void OnDestroy()
        {
            LocalisationManager.RemoveLanguageChangedListener(this);
            BritetoInputManager.RemovePlatformControllerChangedListener(this);

            base.OnDestroy();
        }


        public void OnLanguageChanged(string newLanguageCode)
        {
            SetDirty();
        }

        public virtual void OnPlatformControllerChanged(PlatformInputControllerType platformControllerType, int playerIndex)
        {
            BritetoInputManager inputManager = BritetoInputManager.Instance;
            // Without an input manager, every controller change marks the text dirty.
            if (inputManager != null)
            {
                switch (playerInputControllerType)
                {
                    case PlayerInputControllerType.PrimaryPlayerOnly:
                        {
                            // A primary index of -1 accepts changes from any player. For example,
                            // with primary 0, a change from player 1 is ignored.
                            if (inputManager.PrimaryPlayerIndex != -1 && inputManager.PrimaryPlayerIndex != playerIndex)
                                return;
                        }
                        break;
                    case PlayerInputControllerType.PausingPlayerOnly:
                        {
                            if (inputManager.PausingPlayerIndex != playerIndex)
                                return;
                        }
                        break;
                    // None ignores controller changes entirely. Values not listed here fall
                    // through and mark the text dirty.
                    case PlayerInputControllerType.None:
                        return;
                }
            }

            SetDirty();
        }
        #endregion




        #region Functions

        protected virtual void RefreshText()
        {
            string newText = DisplayText;

            // The text is assigned and OnTextUpdated raised only on an actual change, so listeners
            // see one event per distinct string.
            if (TextComponent.text != newText)
            {
                TextComponent.text = newText;

                OnTextUpdated?.Invoke();
            }

            // Stays dirty when the text was built before localisation was ready, so the next
            // UpdateScript tries again.
            if (isDisplayTextValid)
                SetClean();
        }

        public virtual void SetDirty()
        {
            isDirty = true;
        }

        protected virtual void SetClean()
        {
            isDirty = false;
            wasAsleep = false;
        }

        public virtual void SetText(string newText, bool clearFormatArgs = false)
        {
            bool needsRefresh = false;
            if (this.text != newText)
            {
                this.text = newText;
                needsRefresh = true;
            }

            // Clearing the arguments forces a refresh even when the text is unchanged.
            if (clearFormatArgs)
            {
                this.formatArgs = null;
                needsRefresh = true;
            }

            if (needsRefresh)
                SetDirty();
        }

        /// <summary>
        /// Rebuilds at once instead of waiting for the next update. It does nothing when the raw
        /// text is already equal, even if the component is dirty.
        /// </summary>
        public void SetTextImmediately(string newText)
        {
            if (this.text != newText)
            {
                this.text = newText;
                RefreshText();
            }
        }

        public virtual void SetText(string newText, params string[] args)
        {
            if (this.text != newText)
            {
                this.text = newText;
            }

            // Arguments are replaced and the text marked dirty on every call, whether or not
            // anything changed.
            this.formatArgs = args;

            SetDirty();
        }

        public virtual void SetFormatArgs(params string[] args)
        {
            this.formatArgs = args;
            SetDirty();
        }

        /// <summary>
        /// Grows formatArgs so argumentIndex can be written, keeping existing entries; new slots
        /// are null. For example, a 2-element array with index 3 is resized to 4 elements, and a
        /// null array with index 2 becomes a new 3-element array.
        /// </summary>
        public void EnsureFormatArgsSize(int argumentIndex)
        {
            int requiredArgumentSize = argumentIndex + 1;

            if (formatArgs == null)
            {
                formatArgs = new string[requiredArgumentSize];
            }

            if (!IntExtensions.IsInRange(argumentIndex, 0, this.formatArgs.Length))
            {
                Array.Resize(ref formatArgs, requiredArgumentSize);
            }
        }

        /// <summary>
        /// Writes only inside the current array and never grows it. Returns true for a valid index
        /// even when the value was already equal, and false when formatArgs is null or the index
        /// lies outside it.
        /// </summary>
        public virtual bool ReplaceFormatArg(int index, string value, bool refreshText = true)
        {
            if (formatArgs != null && IntExtensions.IsInRange(index, 0, formatArgs.Length))
            {
                if (formatArgs[index] != value)
                {
                    formatArgs[index] = value;

                    if (refreshText)
                        SetDirty();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike ReplaceFormatArg, this grows the array first, so an index past the end is
        /// accepted.
        /// </summary>
        public virtual void SetFormatArg(int index, string value, bool refreshText = true)
        {
            EnsureFormatArgsSize(index);

            if (formatArgs[index] == value)
                return;

            formatArgs[index] = value;

            if (refreshText)
                SetDirty();
        }

        public virtual void SetFormatArg(int index, object value, bool refreshText = true)
        {
            // The value is converted with ToString before the string overload compares and stores
            // it.
            SetFormatArg(index, value.ToString(), refreshText);
        }
        #endregion
    }
}
