/*
 * Maps the BEAS_COSTCARRIER lookup table, keyed by a 20-character code, and defines a public DTO
 * with the same two fields. The entity is a read-only cost-carriers permission resource and is
 * excluded from auditing.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.CostCarrier;

[Table("BEAS_COSTCARRIER")]
[PrimaryKey(nameof(Code))]
[PermissionResource("cost-carriers", Category = "Master Data", Module = "Attendance", ReadOnly = true)]
[NotAuditable("Read-only lookup — no CUD")]
internal class CostCarrierDB
{
    [Key]
    [Column("COSTCARRIER")]
    [StringLength(20)]
    public required string Code { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string? Description { get; set; }
}

/// <summary>
/// The DTO mirrors the entity field for field.
/// </summary>
public class CostCarrierDto
{
    public required string Code { get; set; }
    public string? Description { get; set; }
}
