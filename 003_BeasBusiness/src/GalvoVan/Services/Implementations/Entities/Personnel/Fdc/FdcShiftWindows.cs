/*
 * Converts one shift definition row into seconds since midnight: its start and end windows, up to
 * three breaks and the TagStd values. FdcTimeCalculator compares booked times against these
 * integers. From returns null unless all four window bounds are set. A break is kept only when
 * both of its ends are present, and breaks keep the order Pause1, Pause2, Pause3.
 */
namespace BeasBusiness.Services.Implementations.Entities.Personnel.Fdc;

using BeasBusiness.Models.ShiftDefinition;

/// <summary>
/// One shift's start/end windows in seconds of day, read from
/// C_Schichtleistung.
/// </summary>
internal sealed class FdcShiftWindows
{
    /// <summary>
    /// TagStd2 and TagStd3 default to 0, so callers that only have a daily target can omit them.
    /// </summary>
    public FdcShiftWindows(
        int anfVonSec,
        int anfBisSec,
        int endeVonSec,
        int endeBisSec,
        IReadOnlyList<(int Von, int Bis)> pauses,
        int tagStdSec,
        int tagStd2Sec = 0,
        int tagStd3Sec = 0)
    {
        AnfVonSec = anfVonSec;
        AnfBisSec = anfBisSec;
        EndeVonSec = endeVonSec;
        EndeBisSec = endeBisSec;
        Pauses = pauses;
        TagStdSec = tagStdSec;
        TagStd2Sec = tagStd2Sec;
        TagStd3Sec = tagStd3Sec;
    }

    public int AnfVonSec { get; }

    public int AnfBisSec { get; }

    public int EndeVonSec { get; }

    public int EndeBisSec { get; }

    /// <summary>
    /// Holds only complete (Von, Bis) pairs and may be empty. Von greater than Bis is not rejected
    /// here.
    /// </summary>
    public IReadOnlyList<(int Von, int Bis)> Pauses { get; }

    /// <summary>TagStd.</summary>
    public int TagStdSec { get; }

    /// <summary>TagStd2.</summary>
    public int TagStd2Sec { get; }

    /// <summary>TagStd3.</summary>
    public int TagStd3Sec { get; }

    public static FdcShiftWindows? From(ShiftWorkHourDB row)
    {
        // All four window bounds are required, because the calculator has no fallback for a
        // missing window.
        if (!row.AnfVon.HasValue
            || !row.AnfBis.HasValue
            || !row.EndeVon.HasValue
            || !row.EndeBis.HasValue)
        {
            return null;
        }

        // A skipped incomplete pair does not leave a gap, so Pause2 can end up at index 0.
        List<(int Von, int Bis)> pauses = new List<(int Von, int Bis)>();

        AddPause(pauses, row.Pause1Von, row.Pause1Bis);
        AddPause(pauses, row.Pause2Von, row.Pause2Bis);
        AddPause(pauses, row.Pause3Von, row.Pause3Bis);

        return new FdcShiftWindows(
            SecondsOfDay(row.AnfVon.Value),
            SecondsOfDay(row.AnfBis.Value),
            SecondsOfDay(row.EndeVon.Value),
            SecondsOfDay(row.EndeBis.Value),
            pauses,
            SecondsOfDay(row.TagStd),
            SecondsOfDay(row.TagStd2),
            SecondsOfDay(row.TagStd3));
    }

    private static void AddPause(List<(int Von, int Bis)> pauses, DateTime? von, DateTime? bis)
    {
        if (von.HasValue && bis.HasValue)
        {
            pauses.Add((SecondsOfDay(von.Value), SecondsOfDay(bis.Value)));
        }
    }

    /// <summary>
    /// Drops the date and any fractional seconds but keeps whole seconds, so 22:30:15 gives 81015.
    /// Null gives 0, which makes an unset TagStd look the same as a zero one.
    /// </summary>
    internal static int SecondsOfDay(DateTime? value) =>
        value.HasValue ? (int)value.Value.TimeOfDay.TotalSeconds : 0;
}
