/*
 * Settings screen that copies the active profile's distance and weight units and default stake,
 * plus the current language, into spinners each time it is enabled, and writes them back when
 * applied. The default stake is shown as one decimal digit per dial: SetDefaultStakeSpinnerValue
 * splits the amount into zero-padded digits, and DefaultStakeValueChanged rebuilds the integer
 * from every dial whenever one changes. A change-password panel checks three input fields, sends
 * the request through DatabaseManager, and shows a progress panel until ProcessResetResponse hides
 * it or reopens the form with an error. Awake has to run before Enable because it builds
 * supportedlanguages and the dial value buffer.
 */
using System;
using System.Linq;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class ScreenSettings : ALVATIAScreen
    {
        /// <summary>
        /// ShowInputError fades a graphic from this color to one of the two defaults below: the
        /// placeholder color for empty fields, the input text color for fields with bad content.
        /// </summary>
        [SerializeField] private Color errorTextColor = Color.red;
        [SerializeField] private Color defaultPlaceholderTextColor = new Color(0f, 0f, 0f, 80f / 255f);
        [SerializeField] private Color defaultInputTextColor = new Color(0f, 0f, 0f, 1f);

        [Header("GeneralTab")]
        [SerializeField] private BritetoUISpinnerInt languageSpinner;
        [SerializeField] private BritetoUISpinnerInt distanceSpinner;
        [SerializeField] private BritetoUISpinnerInt weightSpinner;
        [SerializeField] private DialSpinner[] defaultStakeSpinners;

        [Header("Change Password")]
        [SerializeField] private CanvasGroup changePasswordPanel;
        [SerializeField] private BritetoTextMeshProAddOn errorText;
        [SerializeField] private TMP_InputField[] inputFields;
        [SerializeField] private TMP_InputField oldPasswordField;
        [SerializeField] private TMP_InputField newPasswordField;
        [SerializeField] private TMP_InputField confirmPasswordField;

        [Header("Changing Password")]
        [SerializeField] private CanvasGroup changingPasswordPanel;

        /// <summary>
        /// Filled in Awake; spinner value i selects element i, so the order here defines the
        /// language spinner's order.
        /// </summary>
        private LocalisationLanguage[] supportedlanguages;

        private LocalisationLanguage selectedLanguage;
        private DistanceUnits selectedDistanceUnit;
        private WeightUnits selectedWeightUnit;

        /// <summary>
        /// Starts at 100 until LoadSettings reads the profile, then tracks the dials on every
        /// change.
        /// </summary>
        private int defaultStakeAmount = 100;
        /// <summary>
        /// One entry per dial, in the same order as defaultStakeSpinners.
        /// </summary>
        private int[] defaultStakeDialValues;

        protected override void Awake()
        {
            base.Awake();

            LocalisationManager localisationManager = LocalisationManager.Instance;
            if (localisationManager != null)
            {
                // Falls back to an empty array so later Length checks and the index range below
                // still work.
                supportedlanguages = localisationManager.SupportedLanguages ?? new LocalisationLanguage[0];

                languageSpinner.AddTextOverrideForIntRange(0, supportedlanguages.Length, (int x) => "Language_" + (supportedlanguages[x]).ToString());
            }

            // Enum values from Metres up to Count are used directly as spinner ints, which is why
            // LoadSettings and ApplySettings can cast between them.
            distanceSpinner.AddTextOverrideForEnumValues<DistanceUnits>(DistanceUnits.Metres, DistanceUnits.Count, (DistanceUnits x) => DistanceUnitsExtensions.GetLocalisationCode(x));
            weightSpinner.AddTextOverrideForEnumValues<WeightUnits>(WeightUnits.Kilograms, WeightUnits.Count, (WeightUnits x) => WeightUnitsExtensions.GetLocalisationCode(x));


            int numDialValues = defaultStakeSpinners.Length;
            // Each dial reports to the same handler, which re-reads all dials rather than using
            // the single changed value.
            for (int i = 0; i < numDialValues; ++i) { defaultStakeSpinners[i].OnValueChanged.AddListener(DefaultStakeValueChanged); }
            defaultStakeDialValues = new int[numDialValues];

            changePasswordPanel.SetCanvasActive(false);
            changingPasswordPanel.SetCanvasActive(false);
        }

        public override void Enable(bool instant = false)
        {
            base.Enable(instant);
            // Reloading on every Enable discards spinner changes that were left unapplied the last
            // time the screen was open.
            LoadSettings();
        }

        private void LoadSettings()
        {
            Profile active = ProfileManager.Active;

            // With no active profile the spinners keep whatever values they last had.
            if (active != null)
            {
                // Language comes from LocalisationManager's current index, not from the profile.
                languageSpinner.Value = LocalisationManager.Instance.CurrentSupportedLanguageIndex;
                distanceSpinner.Value = (int)active.DistanceUnits;
                weightSpinner.Value = (int)active.WeightUnits;
                defaultStakeAmount = active.DefaultStake;
                SetDefaultStakeSpinnerValue();
            }
        }

        public void ApplySettings()
        {
            // Guards the array index; an out-of-range spinner value leaves the language unchanged.
            if (languageSpinner.Value < supportedlanguages.Length)
            {
                LocalisationLanguage newLanguage = supportedlanguages[languageSpinner.Value];
                LocalisationManager.Instance.ChangeLanguage(newLanguage.ToCode());
            }

            selectedDistanceUnit = (DistanceUnits)distanceSpinner.Value;
            selectedWeightUnit = (WeightUnits)weightSpinner.Value;

            // Weight is written before distance, then the stake, and only after all three is the
            // screen closed.
            WeightUnitChangedButtonPressed(selectedWeightUnit);
            DistanceUnitChangedButtonPressed(selectedDistanceUnit);
            ApplyDefaultStakeToProfile();

            Disable();
        }

        private void DistanceUnitChangedButtonPressed(DistanceUnits newDistanceUnit)
        {
            ProfileManager.Active.SetDefaultDistanceUnit(newDistanceUnit);
        }

        private void WeightUnitChangedButtonPressed(WeightUnits newWeightUnit)
        {
            ProfileManager.Active.SetDefaultWeightUnit(newWeightUnit);
        }

        private void DefaultStakeValueChanged(int newValue)
        {
            int numDialValues = defaultStakeSpinners.Length;
            // The incoming value is ignored; the full amount is recomputed from every dial.
            for (int i = 0; i < numDialValues; ++i) { defaultStakeDialValues[i] = defaultStakeSpinners[i].Value; }
            // The digits are joined into one string and parsed, so the first dial is the most
            // significant digit.
            string stringNum = defaultStakeDialValues.JoinToString(skipNull: false);

            defaultStakeAmount = Int32.Parse(stringNum);
        }

        private void SetDefaultStakeSpinnerValue()
        {
            int numInputs = defaultStakeSpinners.Length;

            // The "0000" format pads to at least four digits, e.g. 100 becomes "0100" and fills
            // dials 0,1,0,0. If there are fewer dials than characters, only the leading characters
            // are used (12345 on four dials shows 1,2,3,4); extra dials keep their previous
            // values.
            char[] charArray = defaultStakeAmount.ToString("0000").ToCharArray();
            int charIndex = 0;
            // Default stake is always positive, skipping checking for negatives (Except it using the default UI pos dial anyway so it cant go negative)
            for (int i = 0; i < charArray.Length; i++)
            {
                char value = charArray[i];

                if (value != '.' && charIndex < numInputs && charIndex >= 0)
                {
                    defaultStakeDialValues[charIndex] = Int32.Parse(value.ToString());
                    defaultStakeSpinners[charIndex].Value = defaultStakeDialValues[charIndex];

                    charIndex++;
                }
            }

        }

        public void ApplyDefaultStakeToProfile()
        {
            Profile active = ProfileManager.Active;
            if (active != null)
            {
                // The stake is stored as its absolute value, so the profile never receives a
                // negative stake from here.
                active.SetDefaultStake(Mathf.Abs(defaultStakeAmount));
            }
        }

        private void ResetInputsAndErrors()
        {
            if (errorText != null) { errorText.SetText(string.Empty); }

            for (int i = 0; i < inputFields.Length; ++i)
            {
                // Clears every field so a reopened form starts empty.
                if (inputFields[i].text != null)
                {
                    inputFields[i].text = string.Empty;
                }
            }
        }
        private bool CheckAllInputFieldsSet()
        {
            // Every field is checked even after one fails, so each empty field gets its own error
            // flash; whitespace-only text counts as empty. A null text only logs and does not fail
            // the check.
            bool allInputsSet = true;
            for (int i = 0; i < inputFields.Length; i++)
            {
                if (inputFields[i].text == null)
                {
                    FF7Debug.LogError("Input Field array value missing!");
                }
                else if (String.IsNullOrEmpty(inputFields[i].text.Trim()))
                {
                    ShowInputError(inputFields[i], true);
                    allInputsSet = false;
                }
            }

            return allInputsSet;
        }

        /// <summary>
        /// Used for fields whose content is invalid rather than empty, so the typed text flashes
        /// instead of the placeholder.
        /// </summary>
        private void ShowInputError(TMP_InputField inputField)
        {
            ShowInputError(inputField, false);
        }

        private void ShowInputError(TMP_InputField inputField, bool emptyString)
        {
            // An empty field shows its placeholder, so that is the graphic flashed; otherwise the
            // typed text is.
            Graphic graphic = emptyString ? inputField.placeholder : inputField.textComponent;
            Color finalColor = emptyString ? defaultPlaceholderTextColor : defaultInputTextColor;

            if (graphic != null)
            {
                graphic.StopAllCoroutines();
                TransitionManager.StartTransition(graphic, (object x) =>
                {
                    // t runs from 0 to 1 over a 0.2 duration with TransitionSquared easing; the
                    // placeholder also shrinks from 1.2x scale at t=0 to 1x at t=1 (1.1x at
                    // t=0.5).
                    float t = (float)x;
                    graphic.color = Color.Lerp(errorTextColor, finalColor, t);
                    if (emptyString)
                    {
                        graphic.transform.localScale = Vector3.one * (1f + 0.2f * (1f - t));
                    }
                }, new object[] { 0f, 1f }, 0.2f, TransitionManager.TransitionSquared, onStart: () =>
                {
                    graphic.color = finalColor;
                    graphic.transform.localScale = Vector3.one;
                });
            }
        }
        private void RequestPasswordChange()
        {
            if (CheckAllInputFieldsSet())
            {
                string oldPassword = oldPasswordField.text;
                string newPassword = newPasswordField.text;
                string confirmPassword = confirmPasswordField.text;

                // The literal 8 is passed as the error text's argument; the validity rule itself
                // lives in UtilityPassword.IsValidPassword.
                if (!UtilityPassword.IsValidPassword(newPassword))
                {
                    SetErrorText("ui_input_error_shortPassword", 8.ToString());
                    ShowInputError(newPasswordField);
                    return;
                }

                // Ordinal comparison, so the match is exact and case-sensitive.
                if (!String.Equals(newPassword, confirmPassword, StringComparison.Ordinal))
                {
                    SetErrorText("ui_input_error_matchpasswords");
                    ShowInputError(newPasswordField);
                    ShowInputError(confirmPasswordField);
                    return;
                }

                // The request is sent first and the panels are swapped straight after;
                // ProcessResetResponse undoes the swap when the reply arrives.
                DatabaseManager.ChangePassword(oldPassword, newPassword, ProcessResetResponse);

                changePasswordPanel.SetCanvasActive(false);
                changingPasswordPanel.SetCanvasActive(true);
            }
        }

        private void ProcessResetResponse(WWWDataResponse response)
        {
            // On success only the progress panel closes; the form was already hidden when the
            // request was sent.
            if (response.result == (int)WebResults.Basic.Successful)
            {
                changingPasswordPanel.SetCanvasActive(false);
            }
            else
            {
                // On failure the form reopens with the fields' text left in place so the user can
                // correct it.
                changePasswordPanel.SetCanvasActive(true);
                changingPasswordPanel.SetCanvasActive(false);
                // Falls back to the generic "error" key when the response carries no token.
                if (String.IsNullOrEmpty(response.LocalisedErrorToken))
                {
                    SetErrorText("error");
                }
                else
                {
                    SetErrorText(response.LocalisedErrorToken);
                }
            }
        }

        private void SetErrorText(string error, params string[] args)
        {
            errorText.SetText(error, args);
        }

        public void ButtonEvent_ApplySettings()
        {
            ApplySettings();
        }

        public void ButtonEvent_CloseSettings()
        {
            Disable();
        }

        public void ButtonEvent_OpenChangePassword()
        {
            // Guest accounts are sent to a separate screen and never see the form.
            if (ProfileManager.Active.UserAccountDetails.Guest)
            {
                ScreenManagerTormeTia.EnableScreen(GameConstants.ScreenGuestDisallowedNameHash);
            }
            else
            {
                // Clears old input and error text before each opening.
                ResetInputsAndErrors();
                changePasswordPanel.SetCanvasActive(true);
            }
        }

        public void ButtonEvent_CloseChangePasswordPanel()
        {
            changePasswordPanel.SetCanvasActive(false);
        }

        public void ButtonEvent_ConfirmChangePassword()
        {
            RequestPasswordChange();
        }

    }
}
