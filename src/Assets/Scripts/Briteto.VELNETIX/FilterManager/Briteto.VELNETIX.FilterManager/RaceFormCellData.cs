namespace Briteto.VELNETIX
{
    /// <summary>
    /// Used to populate the race form views. Abstracts horse form data and break between dates
    /// </summary>
    public class RaceFormCellData
    {
        public RaceHorse Horse { get; private set; }
        public HorseForm Form { get; private set; }
        public int BreakDays { get; private set; }

        public RaceFormCellData(RaceHorse horse, HorseForm form)
        {
            this.Horse = horse;
            this.Form = form;
        }

        public RaceFormCellData(RaceHorse horse, int breakDays)
        {
            this.Horse = horse;
            this.BreakDays = breakDays;
        }
    }
}
