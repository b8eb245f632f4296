using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.ServiceCall;

/// <summary>
/// Database model for maintenance calls (SAP table OSCL). Common attributes
/// shared by internal and external maintenance calls.
/// </summary>
[NoPermissionResource("Covered by 'internal-maintenance' and 'external-maintenance'")]
[Table("OSCL")]
class ServiceCallDB
{
    /// <summary>
    /// Maintenance call number (callID).
    /// </summary>
    [Key]
    [Column("callID")]
    public int CallId { get; set; }

    /// <summary>
    /// Call subject (subject).
    /// </summary>
    [Column("subject"), StringLength(254)]
    public string? Subject { get; set; }

    /// <summary>
    /// Customer code (customer).
    /// </summary>
    [Column("customer"), StringLength(15)]
    public string? CustomerCode { get; set; }

    /// <summary>
    /// Customer name (custmrName).
    /// </summary>
    [Column("custmrName"), StringLength(100)]
    public string? CustomerName { get; set; }

    /// <summary>
    /// Request date (createDate) — date the maintenance call was opened.
    /// </summary>
    [Column("createDate")]
    public DateTime? CreateDate { get; set; }

    /// <summary>
    /// Close date (closeDate).
    /// </summary>
    [Column("closeDate")]
    public DateTime? CloseDate { get; set; }

    /// <summary>
    /// Contract date (cntrctDate).
    /// </summary>
    [Column("cntrctDate")]
    public DateTime? ContractDate { get; set; }

    /// <summary>
    /// Resolution date (resolDate).
    /// </summary>
    [Column("resolDate")]
    public DateTime? ResolutionDate { get; set; }

    /// <summary>
    /// Status (status) — references OSCS.statusID.
    /// </summary>
    [Column("status")]
    public short? Status { get; set; }

    /// <summary>
    /// Contract ID (contractID).
    /// </summary>
    [Column("contractID")]
    public int? ContractId { get; set; }

    /// <summary>
    /// Solution (resolution).
    /// </summary>
    [Column("resolution")]
    public string? Resolution { get; set; }

}

/// <summary>
/// Lookup table for maintenance call statuses (SAP table OSCS).
/// </summary>
[NoPermissionResource("Covered by 'internal-maintenance' and 'external-maintenance'")]
[Table("OSCS")]
class ServiceCallStatusDB
{
    /// <summary>
    /// Status ID (statusID) — the lookup key.
    /// </summary>
    [Key]
    [Column("statusID")]
    public short StatusId { get; set; }

    /// <summary>
    /// Status name (Name).
    /// </summary>
    [Column("Name"), StringLength(30)]
    public string? Name { get; set; }
}
