// Stand-in for UIWidgets' Calendar: keeps the date, its range and open state; raises OnDateChanged; closing hides its canvas group.
using System;
using Briteto;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace UIWidgets
{
	[Serializable]
	public class CalendarDateEvent : UnityEvent<DateTime> { }

	public class Calendar : MonoBehaviour
	{
		public string Format = "yyyy-MM-dd";
		public TMP_Text DateText;
		public bool isCalendarOpen;
		public CalendarDateEvent OnDateChanged = new CalendarDateEvent();

		private DateTime date = DateTime.Today;
		private DateTime dateMin = DateTime.MinValue;
		private DateTime dateMax = DateTime.MaxValue;

		// The shown date as text in Format.
		public string currentDate
		{
			get => date.ToString(Format);
			set => date = Clamp(DateTime.ParseExact(value, Format, null));
		}

		public DateTime Date
		{
			get => date;
			set
			{
				value = Clamp(value);
				if (value == date) return;
				date = value;
				OnDateChanged.Invoke(date);
			}
		}

		public void SetDateRange(DateTime min, DateTime max)
		{
			dateMin = min;
			dateMax = max;
			date = Clamp(date);
		}

		public void CloseCalendar(bool instant)
		{
			isCalendarOpen = false;
			CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
			if (canvasGroup != null)
				canvasGroup.SetCanvasActive(false);
		}

		private DateTime Clamp(DateTime value) => value < dateMin ? dateMin : value > dateMax ? dateMax : value;
	}
}
