namespace BeasBusiness.Models.ShiftDefinition;

/// <summary>
/// Data Transfer Object for a shift-model work-hours row (BEAS_RGLARBZEIT) — nested inside ShiftDefinitionDto.
/// </summary>
public class ShiftWorkHourDto
{
    /// <summary>Day-Template identifier (TAGMUSTER_ID) — part of the primary key.</summary>
    public required string TagmusterId { get; set; }

    /// <summary>Shift identifier (SCHICHT_ID) — part of the primary key; references BEAS_RGLARBZEIT_HEADER.</summary>
    public string? SchichtId { get; set; }

    /// <summary>Planned start (ANF_VON) — time part only; NULL = not planned.</summary>
    public string? AnfVon { get; set; }

    /// <summary>Planned end of shift start window (ANF_BIS) — time part only; NULL = not planned.</summary>
    public string? AnfBis { get; set; }

    /// <summary>Break 1 start (PAUSE1_VON) — time part only; NULL = not planned.</summary>
    public string? Pause1Von { get; set; }

    /// <summary>Break 1 end (PAUSE1_BIS) — time part only; NULL = not planned.</summary>
    public string? Pause1Bis { get; set; }

    /// <summary>Break 2 start (PAUSE2_VON) — time part only; NULL = not planned.</summary>
    public string? Pause2Von { get; set; }

    /// <summary>Break 2 end (PAUSE2_BIS) — time part only; NULL = not planned.</summary>
    public string? Pause2Bis { get; set; }

    /// <summary>Break 3 start (PAUSE3_VON) — time part only; NULL = not planned.</summary>
    public string? Pause3Von { get; set; }

    /// <summary>Break 3 end (PAUSE3_BIS) — time part only; NULL = not planned.</summary>
    public string? Pause3Bis { get; set; }

    /// <summary>Planned end-of-shift start window from (ENDE_VON) — time part only; NULL = not planned.</summary>
    public string? EndeVon { get; set; }

    /// <summary>Planned end-of-shift window end (ENDE_BIS) — time part only; NULL = not planned.</summary>
    public string? EndeBis { get; set; }

    /// <summary>Daily hours (TAG_STD) — time part only.</summary>
    public string? TagStd { get; set; }

    /// <summary>Daily hours 2 (TAG_STD2) — time part only.</summary>
    public string? TagStd2 { get; set; }

    /// <summary>Daily hours 3 (TAG_STD3) — time part only.</summary>
    public string? TagStd3 { get; set; }

    /// <summary>Wage type (WAGETYPE).</summary>
    public string? Wagetype { get; set; }

    /// <summary>Creation timestamp.</summary>
    public DateTime? CreatedTimestamp { get; set; }

    /// <summary>Created by user.</summary>
    public string? CreatedUser { get; set; }

    /// <summary>Last modification timestamp.</summary>
    public DateTime? ModifiedTimestamp { get; set; }

    /// <summary>Last modified by user.</summary>
    public string? ModifiedUser { get; set; }
}
