/*
 * EF Core entity for one component of a maintenance record, audited under the Service category and
 * identified by the pair of maintenance number and component number. The four ERF/AND columns hold
 * who created and last changed the row and when.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Maintenance.MaintenanceComponent;

/// <summary>
/// No permission resource of its own; access follows the internal and external maintenance
/// resources named in the attribute.
/// </summary>
[NoPermissionResource("Covered by 'internal-maintenance' and 'external-maintenance'")]
[Auditable(nameof(MaintenanceComponent), Category = "Service")]
[Table("BEAS_MAINTENANCE_COMPONENT")]
[PrimaryKey(nameof(MaintenanceNumber), nameof(ComponentNumber))]
internal class MaintenanceComponentDB
{
    [Column("MaintenanceNr")]
    public required int MaintenanceNumber { get; set; }

    [Column("ComponentNr")]
    public required int ComponentNumber { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(100)]
    public string? Description { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("SortId")]
    public int? SortId { get; set; }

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
