using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Flat transfer object for API responses; every member is nullable so partial rows and list views
/// can leave fields unset.
/// </summary>
public class PersonnelDto
{
    public string? PersId { get; set; }
    public string? Name1 { get; set; }
    public string? Name2 { get; set; }
    public string? Name3 { get; set; }
    public string? DisplayName { get; set; }
    public string? KststId { get; set; }
    public string? PersgrpId { get; set; }
    public short? Aktiv { get; set; }
    public DateTime? BirthDate { get; set; }
    public DateTime? EntryDate { get; set; }
    public DateTime? ExitDate { get; set; }
    public int? EmpId { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? CardNumber { get; set; }
    public int? FlagError { get; set; }
    public int? BplId { get; set; }
    public string? BplName { get; set; }
    public string? SprId { get; set; }
    public int? InternalK { get; set; }

    /// <summary>
    /// Rejects negative vacation balances during model validation; null passes because Range
    /// ignores null.
    /// </summary>
    [Range(0, double.MaxValue)]
    public decimal? Vacation { get; set; }
    public string? Shift1Id { get; set; }
    public string? StdRglId { get; set; }
    public short? Maart { get; set; }
    public string? Standort { get; set; }

    public short? AngestelltenStatus { get; set; }
    public string? ReportName { get; set; }
    public string? WageType { get; set; }
    public string? AplatzId { get; set; }
    public string? AplatzId2 { get; set; }
    public string? AplatzId3 { get; set; }
    public string? AplatzId4 { get; set; }
    public string? AplatzId5 { get; set; }
    public string? AplatzId6 { get; set; }
    public string? AsResource { get; set; }
    public decimal? Kostenfaktor { get; set; }
    public int? KostensatzVerwenden { get; set; }
    public decimal? Kostensatz { get; set; }
    public int? MachineGrouping { get; set; }
    public int? WorkOrderGrouping { get; set; }
    public int? AllPoolsLoggable { get; set; }
    public int? ResourceSelectable { get; set; }
    public int? CostCenterSelectable { get; set; }
    public int? CostElementSelectable { get; set; }
    public int? QcMeasurementRelease { get; set; }
    public int? TimeTypeSetup { get; set; }
    public int? TimeTypeProcessing { get; set; }
    public int? TimeTypeQualityControl { get; set; }
    public int? TimeTypeRework { get; set; }

    // ERP additional columns
    public string? Info { get; set; }
    public string? MenuGroup { get; set; }
    public string? MenuGroupWeb { get; set; }
    public string? WebUser { get; set; }
    public string? WebPwd { get; set; }
    public DateTime? WebPwdDateTo { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }

    // Recent attendance stamp info
    public string? SchichtId { get; set; }
    public DateTime? StampDateTime { get; set; }
    public string? PresenceType { get; set; }
    public string? PresenceDescription { get; set; }
}
