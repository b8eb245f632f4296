/*
 * Entity Framework Core entity for one personnel master record in table BEAS_PERS. Each property
 * maps to a column by name, with string lengths fixed by the schema. PersonnelDomain and
 * PersonnelDto carry most of the same fields; PersonnelDomain.Validate is where the required
 * fields and cross-field rules are checked, not here. The record also links to its attendance
 * stamps through a navigation collection.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// The audit and permission attributes file this entity under the Attendance category.
/// PersonnelEditRightDB declares no permission resource of its own and points to the 'personnel'
/// resource named here.
/// </summary>
[Auditable("Personnel", Category = "Attendance")]
[Table("BEAS_PERS")]
[PermissionResource("personnel", Category = "Attendance", Module = "Personnel")]
internal class PersonnelDB
{
    /// <summary>
    /// Single-column primary key of up to 20 characters. PersonnelDomain.Validate enforces the same
    /// limit, and BEAS_PERS_EDITRIGHTS stores this value in its own PERS_ID column.
    /// </summary>
    [Key]
    [Column("PERS_ID")]
    [StringLength(20)]
    public string PersId { get; set; }

    /// <summary>
    /// PersonnelDomain.Validate calls NAME1 the first name and NAME2 the last name, requires both
    /// and caps each at the 50 characters set here.
    /// </summary>
    [Column("NAME1")]
    [StringLength(50)]
    public string Name1 { get; set; }

    [Column("NAME2")]
    [StringLength(50)]
    public string Name2 { get; set; }

    [Column("NAME3")]
    [StringLength(50)]
    public string Name3 { get; set; }

    [Column("KSTST_ID")]
    [StringLength(20)]
    public string KststId { get; set; }

    [Column("WAGETYPE")]
    [StringLength(20)]
    public string? WageType { get; set; }

    [Column("PERSGRP_ID")]
    [StringLength(20)]
    public string PersgrpId { get; set; }

    /// <summary>
    /// Nullable short rather than bool, so the column can hold null or any small integer.
    /// </summary>
    [Column("AKTIV")]
    public short? Aktiv { get; set; }

    [Column("GEBDAT")]
    public DateTime? BirthDate { get; set; }

    [Column("SPR_ID")]
    [StringLength(4)]
    public string? SprId { get; set; }

    /// <summary>
    /// EntryDate and ExitDate are both nullable, and PersonnelDomain also treats an exit date in
    /// year 1900 or earlier as no exit date.
    /// </summary>
    [Column("EINTRDAT")]
    public DateTime? EntryDate { get; set; }

    [Column("URLAUB")]
    public decimal? Vacation { get; set; }

    [Column("SCHICHT1_ID")]
    [StringLength(20)]
    public string Shift1Id { get; set; }

    [Column("STDRGL_ID")]
    [StringLength(20)]
    public string StdRglId { get; set; }

    [Column("MAART")]
    public short? Maart { get; set; }

    [Column("STANDORT")]
    [StringLength(100)]
    public string? Standort { get; set; }

    [Column("ANGESTELLTENSTATUS")]
    public short? AngestelltenStatus { get; set; }

    [Column("ZEITEDITIERUNG")]
    [StringLength(1)]
    public string? ZeitEditierung { get; set; }

    [Column("AUSTRDAT")]
    public DateTime? ExitDate { get; set; }

    [Column("empID")]
    public int? EmpId { get; set; }

    [Column("UDF1")]
    [StringLength(100)]
    public string? UDF1 { get; set; }

    [Column("UDF2")]
    [StringLength(100)]
    public string? UDF2 { get; set; }

    [Column("UDF3")]
    [StringLength(100)]
    public string? UDF3 { get; set; }

    [Column("UDF4")]
    [StringLength(100)]
    public string? UDF4 { get; set; }

    [Column("ReportName")]
    [StringLength(20)]
    public string? ReportName { get; set; }

    [Column("KOSTENSATZ_VERWENDEN")]
    public int? KostensatzVerwenden { get; set; }

    [Column("KOSTENSATZ")]
    public decimal? Kostensatz { get; set; }

    /// <summary>
    /// APLATZ_ID is FDC resource 1. APLATZ_ID2 to APLATZ_ID6 are resources 2 to 6, which
    /// PersonnelDomain.Validate accepts only when this one is filled.
    /// </summary>
    [Column("APLATZ_ID")]
    [StringLength(20)]
    public string? AplatzId { get; set; }

    [Column("KOSTENFAKTOR")]
    public decimal? Kostenfaktor { get; set; }

    [Column("FLAG_ERROR")]
    public int? FlagError { get; set; }

    [Column("DisplayName")]
    [StringLength(100)]
    public string? DisplayName { get; set; }

    [Column("BPLId")]
    public int? BplId { get; set; }

    [Column("BPLName")]
    [StringLength(100)]
    public string? BplName { get; set; }

    [Column("BPLIds")]
    [StringLength(100)]
    public string? BplIds { get; set; }

    /// <summary>
    /// The creation and change stamp columns ERFTSTAMP, ERFUSER, ANDTSTAMP and ANDUSER also appear
    /// with the same lengths on PersonnelEditRightDB.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }

    [Column("CARDNUMBER")]
    [StringLength(100)]
    public string? CardNumber { get; set; }

    [Column("INTERNAL_K")]
    public int? InternalK { get; set; }

    [Column("KARTENNR")]
    public int? Kartennr { get; set; }

    [Column("APLATZ_ID2")]
    [StringLength(20)]
    public string? AplatzId2 { get; set; }

    [Column("APLATZ_ID3")]
    [StringLength(20)]
    public string? AplatzId3 { get; set; }

    [Column("APLATZ_ID4")]
    [StringLength(20)]
    public string? AplatzId4 { get; set; }

    [Column("APLATZ_ID5")]
    [StringLength(20)]
    public string? AplatzId5 { get; set; }

    [Column("APLATZ_ID6")]
    [StringLength(20)]
    public string? AplatzId6 { get; set; }

    [Column("ASRESOURCE")]
    [StringLength(20)]
    public string? AsResource { get; set; }

    /// <summary>
    /// The C# names of these flag columns differ from their database names: MEHRMASCHINENBEDIENUNG
    /// maps to MachineGrouping, and ZEITARTWECHSEL maps to CostElementSelectable. Search by the
    /// Column attribute when tracing a field.
    /// </summary>
    [Column("MEHRMASCHINENBEDIENUNG")]
    public int? MachineGrouping { get; set; }

    [Column("MEHRAUFTRAGSBEDIENUNG")]
    public int? WorkOrderGrouping { get; set; }

    [Column("ALLESANMELDBAR")]
    public int? AllPoolsLoggable { get; set; }

    [Column("RESSOURCENWECHSEL")]
    public int? ResourceSelectable { get; set; }

    [Column("KOSTENSTELLENWECHSEL")]
    public int? CostCenterSelectable { get; set; }

    [Column("ZEITARTWECHSEL")]
    public int? CostElementSelectable { get; set; }

    [Column("QCMeasurementRelease")]
    public int? QcMeasurementRelease { get; set; }

    /// <summary>
    /// The four ZEITTYP columns each hold a time type, with the TR, TE, TH and TN suffixes mapped
    /// to setup, processing, quality control and rework.
    /// </summary>
    [Column("ZEITTYP_TR")]
    public int? TimeTypeSetup { get; set; }

    [Column("ZEITTYP_TE")]
    public int? TimeTypeProcessing { get; set; }

    [Column("ZEITTYP_TH")]
    public int? TimeTypeQualityControl { get; set; }

    [Column("ZEITTYP_TN")]
    public int? TimeTypeRework { get; set; }

    /// <summary>
    /// INFO has no StringLength, so no length limit is declared for it here.
    /// </summary>
    [Column("INFO")]
    public string? Info { get; set; }

    [Column("MENUGROUP")]
    [StringLength(20)]
    public string? MenuGroup { get; set; }

    [Column("MENUGROUPWEB")]
    [StringLength(20)]
    public string? MenuGroupWeb { get; set; }

    [Column("WEBUSER")]
    [StringLength(50)]
    public string? WebUser { get; set; }

    [Column("WEBPWD")]
    [StringLength(50)]
    public string? WebPwd { get; set; }

    [Column("WEBPWD_DateTo")]
    public DateTime? WebPwdDateTo { get; set; }

    /// <summary>
    /// Starts as an empty collection, so a newly built entity never has a null list. Being virtual
    /// allows EF Core lazy-loading proxies to override it when they are enabled.
    /// </summary>
    public virtual ICollection<AttendanceStampDB> AttendanceStamps { get; set; } = [];
}
