/*
 * Entity Framework Core mapping for table BEAS_RECLAMATION_REPAIR, keyed by the string Code stored
 * in column REPAIR_ID. The three usage flags are nullable ints here, but RepairTypeDomain and
 * RepairTypeDto hold them as bools, so any mapping between these classes has to turn null and
 * numeric values into true or false.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.RepairType;

[Table("BEAS_RECLAMATION_REPAIR")]
[PrimaryKey(nameof(Code))]
[Auditable("RepairType", Category = "Complaint")]
[PermissionResource("repair-types", Category = "Complaint", Module = "Master Data")]
internal class RepairTypeDB
{
    /// <summary>
    /// There is no Key attribute here; the key comes only from PrimaryKey on the class. The
    /// 20-character limit matches the check in RepairTypeDomain.Validate.
    /// </summary>
    [Column("REPAIR_ID")]
    [StringLength(20)]
    public required string Code { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(200)]
    public string? Description { get; set; }

    /// <summary>
    /// Property and column names differ here: ForSales reads FORSAIL, and ForInternal below reads
    /// FORWORKORDER.
    /// </summary>
    [Column("FORSAIL")]
    public int? ForSales { get; set; }

    [Column("FORBUY")]
    public int? ForPurchase { get; set; }

    [Column("FORWORKORDER")]
    public int? ForInternal { get; set; }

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
}
