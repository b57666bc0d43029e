/*
 * Fills a country drop down from a serialized list of country codes, shown by their localised
 * names, and a state drop down from the chosen country's state list. The drop down index and the
 * list index match because the options are added in list order. Changing the country rebuilds the
 * state options. Derived classes read the choice back as a country code and a state name, each
 * empty when there is none.
 */
using System;
using System.Collections.Generic;
using Briteto.ContentLibrary.LocalisationModule;
using TMPro;
using UnityEngine;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// A login screen panel that asks for the user's country and, where the country has them, state.
    /// </summary>
    public class PanelRegion : LoginScreenPanel
    {
        [Serializable]
        private class CountryStates
        {
            // ISO 3166 code, as CountryInfo reads it
            public string countryCode;
            /// <summary>
            /// Null or empty means the country has no states, and the state drop down is then
            /// hidden.
            /// </summary>
            public string[] states;
        }

        [Header("Region")]
        [SerializeField]
        TMP_Dropdown countryDropdown;

        [SerializeField]
        TMP_Dropdown stateDropdown;

        [SerializeField]
        CountryStates[] countries = new CountryStates[0];

        protected override void Awake()
        {
            base.Awake();

            List<string> countryNames = new List<string>();
            foreach (CountryStates country in countries)
                countryNames.Add(LocalisationManager.Get(CountryInfo.GetCountryByCode(country.countryCode).CountryNameLocalisedCode));

            countryDropdown.ClearOptions();
            countryDropdown.AddOptions(countryNames);
            // The initial value gets its states from the direct call that follows, since no change
            // event has come for it yet.
            countryDropdown.onValueChanged.AddListener(RefreshStates);
            RefreshStates(countryDropdown.value);
        }

        private void RefreshStates(int countryIndex)
        {
            string[] states = GetStates(countryIndex);

            stateDropdown.ClearOptions();
            stateDropdown.AddOptions(new List<string>(states));
            // A new country's list starts at its first state, so an index kept from the previous
            // country cannot point past the end.
            stateDropdown.value = 0;
            stateDropdown.gameObject.SetActive(states.Length > 0);
        }

        private string[] GetStates(int countryIndex)
        {
            // An index beyond the list, as with an empty list, falls back to no states rather than
            // throwing.
            if (countryIndex < countries.Length && countries[countryIndex].states != null)
                return countries[countryIndex].states;

            return new string[0];
        }

        protected string GetSelectedCountry()
        {
            return countryDropdown.value < countries.Length ? countries[countryDropdown.value].countryCode : string.Empty;
        }

        protected string GetSelectedState()
        {
            // The states are looked up again for the current country, so the state index is read
            // against the list it was picked from.
            string[] states = GetStates(countryDropdown.value);

            return stateDropdown.value < states.Length ? states[stateDropdown.value] : string.Empty;
        }
    }
}
