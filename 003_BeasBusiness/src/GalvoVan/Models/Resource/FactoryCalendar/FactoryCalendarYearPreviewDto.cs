namespace BeasBusiness.Models.Resource.FactoryCalendar;

/// <summary>
/// Defaults fuer die Kalenderneubildung eines Jahres: erster Tag der Woche,
/// Jahresstart-Konstellation (erste Kalenderwoche) sowie erste und letzte Woche.
/// </summary>
public class FactoryCalendarYearPreviewDto
{
    /// <summary>
    /// Unlike the settings, these values are non-nullable because the preview always fills in
    /// defaults.
    /// </summary>
    public int FirstDayOfWeek { get; set; }
    public int FirstWeekAnchorDay { get; set; }
    /// <summary>
    /// FirstWeek and LastWeek are the calendar week numbers at the start and end of the year.
    /// </summary>
    public int FirstWeek { get; set; }
    public int LastWeek { get; set; }
}
