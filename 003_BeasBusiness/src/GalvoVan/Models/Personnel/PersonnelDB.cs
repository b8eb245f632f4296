using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Maps one row of the employee master table; column names and VARCHAR lengths follow the existing
/// schema, so a renamed property must keep its Column attribute or the mapping breaks.
/// </summary>
[PermissionResource("personnel", Category = "Master Data", Module = "Personnel")]
[Auditable("Personnel", Category = "Attendance")]
[Table("BEAS_PERS")]
internal class PersonnelDB
{
    /// <summary>
    /// Primary key; the domain model caps it at 20 characters to match this column, so changing one
    /// length means changing the other.
    /// </summary>
    [Key]
    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersId { get; set; } // VARCHAR(20)

    [Column("NAME1")]
    [StringLength(50)]
    public string? Name1 { get; set; } // VARCHAR(50)

    [Column("NAME2")]
    [StringLength(50)]
    public string? Name2 { get; set; } // VARCHAR(50)

    [Column("NAME3")]
    [StringLength(50)]
    public string? Name3 { get; set; } // VARCHAR(50)

    [Column("KSTST_ID")]
    [StringLength(20)]
    public string? KststId { get; set; } // VARCHAR(20)

    [Column("WAGETYPE")]
    [StringLength(20)]
    public string? WageType { get; set; } // VARCHAR(20)

    [Column("PERSGRP_ID")]
    [StringLength(20)]
    public string? PersgrpId { get; set; } // VARCHAR(20)

    /// <summary>
    /// Stored as SMALLINT rather than bool, so any code testing for active must compare against a
    /// number.
    /// </summary>
    [Column("AKTIV")]
    public short? Aktiv { get; set; } // SMALLINT

    [Column("GEBDAT")]
    public DateTime? BirthDate { get; set; } // TIMESTAMP

    [Column("SPR_ID")]
    [StringLength(4)]
    public string? SprId { get; set; } // VARCHAR(4)

    [Column("EINTRDAT")]
    public DateTime? EntryDate { get; set; } // TIMESTAMP

    /// <summary>
    /// DECIMAL with no precision configured here, so the provider default applies.
    /// </summary>
    [Column("URLAUB")]
    public decimal? Vacation { get; set; } // DECIMAL

    [Column("SCHICHT1_ID")]
    [StringLength(20)]
    public string? Shift1Id { get; set; } // VARCHAR(20)

    [Column("STDRGL_ID")]
    [StringLength(20)]
    public string? StdRglId { get; set; } // VARCHAR(20)

    [Column("MAART")]
    public short? Maart { get; set; } // SMALLINT

    [Column("STANDORT")]
    [StringLength(100)]
    public string? Standort { get; set; } // VARCHAR(100)

    [Column("ANGESTELLTENSTATUS")]
    public short? AngestelltenStatus { get; set; } // SMALLINT

    /// <summary>
    /// Single-character flag column; the length limit of 1 means only one character can ever be
    /// stored.
    /// </summary>
    [Column("ZEITEDITIERUNG")]
    [StringLength(1)]
    public string? ZeitEditierung { get; set; } // VARCHAR(1)

    [Column("AUSTRDAT")]
    public DateTime? ExitDate { get; set; } // TIMESTAMP

    /// <summary>
    /// Column name is mixed case, unlike the upper-case columns around it; keep the exact spelling
    /// because HANA quoted identifiers are case sensitive.
    /// </summary>
    [Column("empID")]
    public int? EmpId { get; set; } // INT

    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; } // VARCHAR(100)

    [Column("UDF2")]
    [StringLength(100)]
    public string? UDF2 { get; set; } // VARCHAR(100)

    [Column("UDF3")]
    [StringLength(100)]
    public string? UDF3 { get; set; } // VARCHAR(100)

    [Column("UDF4")]
    [StringLength(100)]
    public string? UDF4 { get; set; } // VARCHAR(100)

    [Column("ReportName")]
    [StringLength(20)]
    public string? ReportName { get; set; } // VARCHAR(20)

    /// <summary>
    /// INTEGER flag stored beside the rate it qualifies; Kostensatz keeps its value even when this
    /// flag is not set.
    /// </summary>
    [Column("KOSTENSATZ_VERWENDEN")]
    public int? KostensatzVerwenden { get; set; } // INTEGER

    [Column("KOSTENSATZ")]
    public decimal? Kostensatz { get; set; } // DECIMAL

    [Column("APLATZ_ID")]
    [StringLength(20)]
    public string? AplatzId { get; set; } // VARCHAR(20)

    [Column("KOSTENFAKTOR")]
    public decimal? Kostenfaktor { get; set; } // DECIMAL

    [Column("FLAG_ERROR")]
    public int? FlagError { get; set; } // INTEGER

    [Column("DisplayName")]
    [StringLength(100)]
    public string? DisplayName { get; set; } // VARCHAR(100)

    [Column("BPLId")]
    public int? BplId { get; set; } // INT

    [Column("BPLName")]
    [StringLength(100)]
    public string? BplName { get; set; } // VARCHAR(100)

    /// <summary>
    /// Plain VARCHAR(100) next to the single BplId, so any list packed into it must fit within 100
    /// characters.
    /// </summary>
    [Column("BPLIds")]
    [StringLength(100)]
    public string? BplIds { get; set; } // VARCHAR(100)

    /// <summary>
    /// Creation and change stamps are carried as plain columns; nothing in this class sets them.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; } // TIMESTAMP

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; } // VARCHAR(25)

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; } // TIMESTAMP

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; } // VARCHAR(25)

    [Column("CARDNUMBER")]
    [StringLength(100)]
    public string? CardNumber { get; set; } // VARCHAR(100)

    [Column("INTERNAL_K")]
    public int? InternalK { get; set; } // INT

    /// <summary>
    /// Distinct from CardNumber: this is an INTEGER while CardNumber is VARCHAR(100), so the two
    /// cannot hold the same values interchangeably.
    /// </summary>
    [Column("KARTENNR")]
    public int? Kartennr { get; set; } // INTEGER

    /// <summary>
    /// Fixed slots APLATZ_ID2 to APLATZ_ID6 rather than a child table, so a seventh work place
    /// needs a schema change.
    /// </summary>
    [Column("APLATZ_ID2")]
    [StringLength(20)]
    public string? AplatzId2 { get; set; } // VARCHAR(20)

    [Column("APLATZ_ID3")]
    [StringLength(20)]
    public string? AplatzId3 { get; set; } // VARCHAR(20)

    [Column("APLATZ_ID4")]
    [StringLength(20)]
    public string? AplatzId4 { get; set; } // VARCHAR(20)

    [Column("APLATZ_ID5")]
    [StringLength(20)]
    public string? AplatzId5 { get; set; } // VARCHAR(20)

    [Column("APLATZ_ID6")]
    [StringLength(20)]
    public string? AplatzId6 { get; set; } // VARCHAR(20)

    [Column("ASRESOURCE")]
    [StringLength(20)]
    public string? AsResource { get; set; } // VARCHAR(20)

    /// <summary>
    /// These INTEGER columns act as per-employee switches; the property names differ from the
    /// German column names, so search by column when tracing SQL.
    /// </summary>
    [Column("MEHRMASCHINENBEDIENUNG")]
    public int? MachineGrouping { get; set; } // INTEGER

    [Column("MEHRAUFTRAGSBEDIENUNG")]
    public int? WorkOrderGrouping { get; set; } // INTEGER

    [Column("ALLESANMELDBAR")]
    public int? AllPoolsLoggable { get; set; } // INTEGER

    [Column("RESSOURCENWECHSEL")]
    public int? ResourceSelectable { get; set; } // INTEGER

    [Column("KOSTENSTELLENWECHSEL")]
    public int? CostCenterSelectable { get; set; } // INTEGER

    [Column("ZEITARTWECHSEL")]
    public int? CostElementSelectable { get; set; } // INTEGER

    [Column("QCMeasurementRelease")]
    public int? QcMeasurementRelease { get; set; } // INTEGER

    [Column("ZEITTYP_TR")]
    public int? TimeTypeSetup { get; set; } // INTEGER

    [Column("ZEITTYP_TE")]
    public int? TimeTypeProcessing { get; set; } // INTEGER

    [Column("ZEITTYP_TH")]
    public int? TimeTypeQualityControl { get; set; } // INTEGER

    [Column("ZEITTYP_TN")]
    public int? TimeTypeRework { get; set; } // INTEGER

    /// <summary>
    /// No StringLength and no type note, so EF Core maps it with no length limit.
    /// </summary>
    [Column("INFO")]
    public string? Info { get; set; }

    [Column("MENUGROUP")]
    [StringLength(20)]
    public string? MenuGroup { get; set; } // VARCHAR(20)

    [Column("MENUGROUPWEB")]
    [StringLength(20)]
    public string? MenuGroupWeb { get; set; } // VARCHAR(20)

    [Column("WEBUSER")]
    [StringLength(50)]
    public string? WebUser { get; set; } // VARCHAR(50)

    /// <summary>
    /// Capped at 50 characters by the column, which limits whatever form the value is stored in.
    /// </summary>
    [Column("WEBPWD")]
    [StringLength(50)]
    public string? WebPwd { get; set; } // VARCHAR(50)

    [Column("WEBPWD_DateTo")]
    public DateTime? WebPwdDateTo { get; set; } // TIMESTAMP

    /// <summary>
    /// FK: AttendanceStampDB.PersId → PersonnelDB.PersId
    /// </summary>
    public virtual ICollection<AttendanceStampDB> AttendanceStamps { get; set; } = new List<AttendanceStampDB>();
}
