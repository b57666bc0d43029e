namespace Briteto.VELNETIX
{
	/// <summary>
	/// The names of the individual regions this content is used for
	/// </summary>
	public enum ApplicationVariation
	{
		TormeTiaAU = 0,
		TormeTiaNA = 1,
		TormeTiaEU = 2,
		TormeTiaJP = 3,
		Count
	}
}
