/*
 * Builds a date header row for a meeting list, holding the sort info that places it among the
 * meetings and a running count of the meetings filed under it. InitialiseAndCreateSortingInfo must
 * run first, because SetHeaderString refuses to work until SortingInfo exists; it then picks the
 * header text and a background colour from the date.
 */
using System;
using TMPro;
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    public class UIMeetingSeparator : BritetoBehaviour
    {
        [SerializeField]
        private BritetoTextMeshProAddOn SeparatorText;
        [SerializeField]
        private Image backgroundImage;

        /// <summary>
        /// Created by InitialiseAndCreateSortingInfo and null until then, so reading SortDate any
        /// earlier throws.
        /// </summary>
        public MeetingDataSortingInfo SortingInfo { get; private set; }
        public DateTime SortDate { get { return SortingInfo.SortDate; } }
        /// <summary>
        /// Changed only by AddMeetingRef and RemMeetingRef, with no lower bound.
        /// </summary>
        public int MeetingCount { get; private set; }

        public UIMeetingSeparator()
        {
            MeetingCount = 0;
        }

        public MeetingDataSortingInfo InitialiseAndCreateSortingInfo(DateTime date, string customHeader = "")
        {
            SortingInfo = new MeetingDataSortingInfo(true, date, string.Empty, string.Empty);
            // An empty custom header is turned into null so that the date-based text is built
            // instead.
            SetHeaderString(customHeader != string.Empty ? customHeader : null);
            return SortingInfo;
        }

        public void SetHeaderString(string customHeader = "")
        {
            if (SortingInfo == null)
            {
                TDebug.LogError("UIMeetingsListSeparator Not initialise. Can not set header text", gameObject);
                return;
            }

            DateTime sortDate = SortingInfo.SortDate.Date;
            DateTime todaysDate = DateTime.Today.Date;

            // Null selects the date-based header; any non-null string, the empty default included,
            // is shown as given.
            if (customHeader != null)
            {
                SeparatorText.SetText(customHeader);
            }
            else
            {
                string flag = "";

                // Only today, tomorrow and yesterday get a prefix key; a date two days ahead
                // leaves flag empty and shows just the weekday and date.
                if (sortDate.Date == todaysDate)
                {
                    flag = "ui_Today";
                }
                else if (todaysDate.AddDays(1) == sortDate)
                {
                    flag = "ui_Tomorrow";
                }
                else if (todaysDate.AddDays(-1) == sortDate)
                {
                    flag = "ui_Yesterday";
                }

                if (flag == "")
                {
                    // The weekday is the current culture's "dddd" name prefixed with ui_, e.g.
                    // "ui_Friday", and the date format string itself comes from
                    // LocalisationManager.Parse.
                    SeparatorText.SetText("{0}, {1}", "ui_" + sortDate.ToString("dddd"), sortDate.ToString(LocalisationManager.Parse("ui_Date")));
                }
                else
                {
                    SeparatorText.SetText("{0} - {1}, {2}", flag, "ui_" + sortDate.ToString("dddd"), sortDate.ToString(LocalisationManager.Parse("ui_Date")));
                }
            }

            // Today's header gets one colour and every other day gets another, whatever text was
            // set above.
            if (sortDate.Date == todaysDate)
            {
                backgroundImage.GetComponent<Image>().color = new Color(1f, 0.8f, 0f);
            }
            else
            {
                backgroundImage.GetComponent<Image>().color = new Color(0.7176471f, 0.6039216f, 0.21960784f);
            }
        }

        public void AddMeetingRef()
        {
            MeetingCount++;
        }

        public void RemMeetingRef()
        {
            MeetingCount--;
        }
    }
}
