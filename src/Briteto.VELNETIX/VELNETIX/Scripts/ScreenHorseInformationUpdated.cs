/*
 * Fills a horse information panel for one horse of a race. It shows the name with number and
 * barrier, prize money, silks, sire and dam, age with foaling date, colour and sex, jockey,
 * trainer, owners, breeder, weight and country. It also shows recent starts, a placement pie chart
 * and per-category win statistics. SetData stores the race and horse and hooks the horse selector,
 * so picking another index swaps the horse; RefreshScreen then rewrites every field from the
 * selected horse. The pie chart's values, labels and colours are three parallel four-element
 * arrays ordered unplaced, third, second, first.
 */
using System;
using Briteto.ContentLibrary;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;

#nullable enable
namespace Briteto.VELNETIX
{
    public class ScreenHorseInformationUpdated : BritetoBehaviour
    {
        [SerializeField] private CanvasGroup? horseInformationCanvasGroup;

        [Header("Horse Information")]
        [SerializeField] private BritetoTextMeshProAddOn? nameField = null;
        [SerializeField] private StartsPlacementHistoryDisplay? startsField = null;
        [SerializeField] private BritetoTextMeshProAddOn? winningsField = null;
        [SerializeField] private BritetoTextMeshProAddOn? colorsField = null;
        [SerializeField] private BritetoTextMeshProAddOn? sireField = null;
        [SerializeField] private BritetoTextMeshProAddOn? dameField = null;
        [SerializeField] private BritetoTextMeshProAddOn? ageField = null;
        [SerializeField] private BritetoTextDateTimeArgument? ageFieldDateArg = null;
        [SerializeField] private BritetoTextMeshProAddOn? colorSexField = null;
        [SerializeField] private GameObject? jockeyDataRow = null;
        [SerializeField] private BritetoTextMeshProAddOn? jockeyField = null;
        [SerializeField] private BritetoTextMeshProAddOn? trainersField = null;
        public BritetoTextMeshProAddOn? ownersField = null;
        [SerializeField] private GameObject? breederDataRow = null;
        [SerializeField] private BritetoTextMeshProAddOn? breederField = null;
        [SerializeField] private GameObject? countryText = null;

        [Header("Win Stats")]
        [SerializeField] [EnumArray(typeof(Stats.StatType))] private BritetoTextMeshProAddOn[]? statsDisplay = null;
        [SerializeField] private WeightUnitTextArgument? weightField = null;
        [SerializeField] private BritetoTextMeshProAddOn? countryField = null;

        [SerializeField] private HorseSelectorUpdated? horseSelector;

        /// <summary>
        /// Shown for a missing sire, dam or trainer.
        /// </summary>
        private const string NO_VALUE_FIELD = "-";        
        public Transform? pieGraphParent = null;

        /// <summary>
        /// Labels resolved once for the class, in the same order as the values from
        /// GetPlacementValues and the colours in piePlacementColors.
        /// </summary>
        private static string[] PLACEMENT_FIELD_NAMES = new string[] {
                LocalisationManager.Parse("ui_noplacement"),
                LocalisationManager.Parse("ui_Ordinal_Third"),
                LocalisationManager.Parse("ui_Ordinal_Second"),
                LocalisationManager.Parse("ui_Ordinal_First")
        };


        /// <summary>
        /// Static, so every instance shares it; Awake fills it from GameConstants, and
        /// RefreshScreen replaces it from the form grid colour scheme on each refresh.
        /// </summary>
        private static Color[]? piePlacementColors;
        
        private RaceHorse? selectedHorse = null;
        private RaceData? selectedRace = null;

        /// <summary>
        /// Created on the first refresh that has start history and updated in place afterwards.
        /// </summary>
        private WMG_Pie_Graph? piePlacementGraph = null;

        public MonoBehaviour MonoBehaviour => this;

        protected override void Awake()
        {
            base.Awake();
            // Position colour indices 4, 2, 1 and 0 line up with the unplaced, third, second and
            // first labels.
            piePlacementColors = new Color[] {
                GameConstants.RacePositionColours[4],
                GameConstants.RacePositionColours[2],
                GameConstants.RacePositionColours[1],
                GameConstants.RacePositionColours[0],
            };
        }

        public void SetData(RaceHorse newHorseData, RaceData newRaceData)
        {
            selectedHorse = newHorseData;
            selectedRace = newRaceData;

            // Without a selector the horse passed in is shown as given. With one, the horse's
            // index in the race is looked up and the horse is taken from the race at that index.
            if (null != horseSelector)
            {
                //Find index of horse
                int index = -1;
                // Linear search by reference; the index stays -1 when the horse is not in the
                // race.
                for (int i = 0; i < selectedRace.Horses!.Length; i++)
                {
                    if (selectedRace.Horses![i] == selectedHorse)
                    {
                        index = i;
                        break;
                    }
                }

                SelectHorseByIndex(index);

                //Register callback
                if (null != horseSelector)
                {
                    // The callback is registered after the first selection, so later selector
                    // picks go through SelectHorseByIndex.
                    horseSelector.InitialiseCallbacks(SelectHorseByIndex);
                }
            }

            RefreshScreen();
        }

        public void EnableView()
        {
            horseInformationCanvasGroup!.SetCanvasActive(true);
        }

        public void DisableView()
        {
            horseInformationCanvasGroup!.SetCanvasActive(false);
        }

        private void SelectHorseByIndex(int index)
        {
            // Takes the horse from the stored race and redraws every field.
            selectedHorse = selectedRace!.Horses[index];
            RefreshScreen();
        }

        private void RefreshScreen()
        {
            piePlacementColors = new Color[] {
                Singleton<StaticReferences>.Instance.GetFormGridColorScheme(4, "Position"),
                Singleton<StaticReferences>.Instance.GetFormGridColorScheme(2, "Position"),
                Singleton<StaticReferences>.Instance.GetFormGridColorScheme(1, "Position"),
                Singleton<StaticReferences>.Instance.GetFormGridColorScheme(0, "Position"),
            };

            // Without a program number the title reads "name (barrier)"; otherwise it reads
            // "number - name (barrier)".
            if(string.IsNullOrEmpty(selectedHorse!.ProgramNumber))
            {
                nameField!.SetText("{0} ({1})", selectedHorse!.GetDisplayName()!, selectedHorse!.BarrierNumber.ToString());
            }
            else
            {
                nameField!.SetText("{0} - {1} ({2})", selectedHorse!.GetDisplayNumber(), selectedHorse!.GetDisplayName()!, selectedHorse!.BarrierNumber.ToString());
            }
            
            // Prize money gets thousands grouping and no decimals; 1234567 shows as 1,234,567
            // under a culture that groups with commas.
            winningsField!.SetText($@"{selectedHorse!.PrizeMoneySymbol}{selectedHorse!.PrizeMoneyWon.ToString("#,##0")}", clearFormatArgs: false);
            colorsField!.SetText("{0}", selectedHorse!.SilkColours);
            sireField!.SetText((selectedHorse!.Sire.HasValue ? selectedHorse!.Sire.Value.Name : NO_VALUE_FIELD)!, clearFormatArgs: false);
            dameField!.SetText((selectedHorse!.Dam.HasValue ? selectedHorse!.Dam.Value.Name : NO_VALUE_FIELD)!, clearFormatArgs: false);

            // The age text may end in a "({0})" placeholder, which the date argument fills with
            // the foaling date when one exists.
            ageField!.SetText(GetAgeDescription(selectedHorse!.Age, selectedHorse!.FoalingDate), clearFormatArgs: false);
            if (selectedHorse!.FoalingDate.HasValue)
            {
                ageFieldDateArg!.SetDate(selectedHorse!.FoalingDate!.Value);
            }


            colorSexField!.SetText(selectedHorse!.HorseColour.GetLocalisedCode() + " / " + selectedHorse!.Sex.GetLocalisedCode(), clearFormatArgs: false);

            // A missing or unnamed jockey hides the whole row, while a missing trainer keeps its
            // row and shows the dash.
            if (null == selectedHorse!.Jockey || string.IsNullOrEmpty(selectedHorse!.Jockey.Name)) 
            {
                jockeyDataRow!.SetActive(false);
            }
            else
            {
                jockeyDataRow!.SetActive(true);
                if (selectedHorse.Jockey.Affiliation == Affilation.None)
                {
                    jockeyField!.SetText("{0}", selectedHorse!.Jockey.Name);
                }
                else
                {
                    // The affiliation's localisation code is built into the format string around
                    // the {0} name placeholder.
                    jockeyField!.SetText("{0} (" + selectedHorse!.Jockey.Affiliation.GetLocalisationCode() + ")", selectedHorse!.Jockey.Name);
                }
            }

            if (null == selectedHorse!.Trainer || string.IsNullOrEmpty(selectedHorse!.Trainer.Name))
            {
                trainersField!.SetText(NO_VALUE_FIELD, false);
            }
            else if (selectedHorse.Trainer!.Affiliation == Affilation.None)
            {
                trainersField!.SetText("{0}", selectedHorse!.Trainer.Name);
            }
            else
            {
                trainersField!.SetText("{0} (" + selectedHorse!.Trainer.Affiliation.GetLocalisationCode()!+ ")", selectedHorse!.Trainer.Name);
            }

            ownersField!.SetText("{0}", selectedHorse!.Owners);

            if (string.IsNullOrEmpty(selectedHorse!.Breeder))
            {
                breederDataRow!.SetActive(false);
            }
            else
            {
                breederDataRow!.SetActive(true);
                breederField!.SetFormatArgs(selectedHorse!.Breeder);
            }

            weightField!.SetUnit(selectedHorse!.Weight!.ToWeight());
            // Whether the country label shows is decided by the field's text after this call, not
            // by the Country value directly.
            countryField!.SetText("{0}", selectedHorse!.Country);

            // hide country text if country is empty
            if (countryField!.TextComponent!.text == "")
            {
                countryText!.gameObject.SetActive(false);
            }
            else
            {
                countryText!.gameObject.SetActive(true);
            }


            startsField!.SetPlacements(selectedHorse!.LastTwentyStarts);

            //get placements
            float[] pieValues = GetPlacementValues(selectedHorse);

            // The chart appears only when the horse has a last-twenty-starts string. Otherwise its
            // parent is hidden, and any existing graph is left in place.
            if (!string.IsNullOrEmpty(selectedHorse!.LastTwentyStarts))
            {
                if (!pieGraphParent!.gameObject.activeSelf)
                {
                    pieGraphParent!.gameObject.SetActive(true);
                }

                if (null == piePlacementGraph)
                {
                    // First creation stretches the graph to its parent, pads it ten units left and
                    // right, and hides its background. Later refreshes only pass new values,
                    // labels and colours.
                    piePlacementGraph = Singleton<GraphManager>.Instance.CreatePieGraph(pieGraphParent!
                                                                                , pieValues
                                                                                , PLACEMENT_FIELD_NAMES
                                                                                , piePlacementColors!
                                                                                , createLabel: true);
                    piePlacementGraph.stretchToParent(piePlacementGraph.gameObject);
                    piePlacementGraph.leftRightPadding = new Vector2(10.0f, 10.0f);
                    piePlacementGraph.background!.SetActive(false);
                }
                else if (null != piePlacementGraph)
                {
                    Singleton<GraphManager>.Instance.UpdatePieGraph(piePlacementGraph, pieValues, PLACEMENT_FIELD_NAMES, piePlacementColors);
                }
            }
            else
            {
                pieGraphParent!.gameObject.SetActive(false);
            }


            //Update the stats
            if (null != statsDisplay && selectedHorse.Statistics != null)
            {
                // Each display slot index is a Stats.StatType value, and the matching statistic is
                // found by comparing its type as an int with the index. A new Stats stands in when
                // the horse has none of that type, so every slot still receives total, firsts,
                // seconds and thirds.
                for (int i = 0; i < statsDisplay!.Length; i++)
                {
                    if (null != statsDisplay[i])
                    {
                        var stat = selectedHorse.Statistics!.Find((x) => (int)x.Type == i);
                        if (stat == null) stat = new Stats();

                        statsDisplay[i].SetFormatArgs(stat.Total.ToString(),
                                                      stat.Firsts.ToString(),
                                                      stat.Seconds.ToString(),
                                                      stat.Thirds.ToString());
                    }
                }
            }            
        }

        /// <summary>
        /// Reads only the first statistics entry and orders the values unplaced, third, second,
        /// first to match the labels and colours; unplaced is the total minus the three placings.
        /// For Total 10, Firsts 2, Seconds 1 and Thirds 3 the result is {4, 3, 1, 2}. A horse
        /// without statistics gets all zeros.
        /// </summary>
        private float[] GetPlacementValues(RaceHorse raceHorse)
        {
            float[] values = new float[] { 0, 0, 0, 0 };

            //total +3rd+2nd+1st
            float totalPlacements = 0.0f;

            if (null != raceHorse.Statistics)
            {
                values[3] = raceHorse.Statistics[0].Firsts;
                totalPlacements += values[3];

                values[2] = raceHorse.Statistics[0].Seconds;
                totalPlacements += values[2];

                values[1] = raceHorse.Statistics[0].Thirds;
                totalPlacements += values[1];

                values[0] = raceHorse.Statistics[0].Total - totalPlacements;
            }

            return values;
        }

        /// <summary>
        /// Get the Age of horse
        /// This works the horse age out from the current date if no age is given and the horse
        /// has a foaling date set
        /// </summary>
        private string GetAgeDescription(int? age, DateTime? foalingDate)
        {

            // With neither an age nor a foaling date, a plain dash is returned without a date
            // placeholder.
            if (age == null && foalingDate == null)
            {
                return "-";
            }

            // do we have the age from the meeting?
            string ageLocalised = "-";
            if (age != null)
            {
                // The localisation key follows the number, so an age of 5 gives "5
                // ui_horseInfoYearsOld".
                ageLocalised = age.ToString() + " ui_horseInfoYearsOld";
            }
            else if (foalingDate != null)
            {
                // The season date is 1 August of the year after foaling, and the computed age
                // depends only on the year of seasonDate and today's year.
                DateTime seasonDate = new DateTime(foalingDate.Value.Year + 1, 8, 1);
                if (foalingDate.Value.Month < 8)
                {
                    seasonDate.AddYears(1);
                }

                age = DateTime.Today.Year - seasonDate.Year;
                ageLocalised = age.ToString() + " ui_horseInfoYearsOld";
            }

            // A foaling date adds the "({0})" placeholder that RefreshScreen fills through
            // ageFieldDateArg; an age of 5 with a date gives "5 ui_horseInfoYearsOld ({0})".
            if (foalingDate != null)
            {
                return ageLocalised + " ({0})";
            }

            return ageLocalised;
        }
    }
}
