/*
 * Shows the weather for one event. SetWeatherForEvent hides the panel and asks DatabaseManager for
 * the event's weather; the callback then fills in the icon and temperature and shows the panel.
 * The stored eventId lets a late reply for an earlier event be dropped. On an error or a reply
 * without data the panel stays hidden.
 */
using Briteto.ContentLibrary.LocalisationModule;
using Briteto.ContentLibrary.UIModule;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto.VELNETIX
{
    /// <summary>
    /// Shows the weather at an event: its condition icon and temperature, hidden while unknown.
    /// </summary>
    public class EventWeatherUI : BritetoBehaviour
    {
        [SerializeField] private CanvasGroup weatherCanvasGroup = null;
        [SerializeField] private Image weatherIcon = null;
        [SerializeField] private BritetoTextMeshProAddOn temperatureText = null;
        [SerializeField] private TemperatureUnits temperatureUnits = TemperatureUnits.Celsius;

        private string eventId;

        public void SetWeatherForEvent(string eventId)
        {
            this.eventId = eventId;
            weatherCanvasGroup.SetCanvasActive(false);

            DatabaseManager.GetEventWeather(eventId, response =>
            {
                // this == null is true once the Unity object is destroyed; a different id means
                // another event was requested before this reply arrived.
                if (this == null || eventId != this.eventId)
                {
                    return;
                }

                Weather weather = response.Error == WWWError.None && response.result == (int)WebResults.Basic.HasData ? response.GetJsonData<Weather>() : null;
                ShowWeather(weather);
            });
        }

        private void ShowWeather(Weather weather)
        {
            if (weather == null)
            {
                return;
            }

            // Without a StaticReferences instance or a matching sprite the icon is disabled
            // instead of showing an empty image.
            Sprite sprite = Singleton<StaticReferences>.Instance != null ? Singleton<StaticReferences>.Instance.GetWeatherConditionSprite(weather.WeatherIcon) : null;
            weatherIcon.sprite = sprite;
            weatherIcon.enabled = sprite != null;

            if (weather.Temperature != null && weather.Temperature.HasValidTemperature())
            {
                string temperature = weather.Temperature.GetTemperature(temperatureUnits).ToString(temperatureUnits.GetFormatString());
                // The text is the temperature, formatted by the unit's format string, followed by
                // the localised unit text.
                temperatureText.SetText("{0}" + LocalisationManager.Get(temperatureUnits.GetLocalisationCode(), false), temperature);
            }
            else
            {
                // A dash is shown when the temperature is missing or invalid.
                temperatureText.SetText("-", true);
            }

            weatherCanvasGroup.SetCanvasActive(true);
        }
    }
}
