using Newtonsoft.Json;


namespace Briteto.VELNETIX
{
	/// <summary>
	/// A POCO class containing event entries. Useful when we want to separate the entries into a separate Json file
	/// </summary>
	public class EventEntryData
	{
		[JsonProperty(Required=Required.Always)]
		public EventIdentifier EventId { get; private set; }

		[JsonProperty(Required=Required.Always)]
		public RaceHorse[] Entries { get; private set; }

		public EventEntryData()
		{

		}
	}
}
