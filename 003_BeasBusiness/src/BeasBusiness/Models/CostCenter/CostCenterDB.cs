/*
 * Maps cost-center rows of the OPRC table as a read-only cost-centers resource and defines a DTO
 * that carries only the code and the name. DimCode, Locked and Active stay on the entity, so any
 * filtering on them must happen before projecting to the DTO.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.CostCenter;

[Table("OPRC")]
[PrimaryKey(nameof(Code))]
[PermissionResource("cost-centers", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
internal class CostCenterDB
{
    [Key]
    [Column("PrcCode")]
    [StringLength(8)]
    public required string Code { get; set; }

    [Column("PrcName")]
    [StringLength(30)]
    public string? Name { get; set; }

    [Column("DimCode")]
    public short? DimCode { get; set; }

    [Column("Locked")]
    [StringLength(1)]
    public string? Locked { get; set; }

    [Column("Active")]
    [StringLength(1)]
    public string? Active { get; set; }
}

public class CostCenterDto
{
    public required string Code { get; set; }
    public string? Name { get; set; }
}
