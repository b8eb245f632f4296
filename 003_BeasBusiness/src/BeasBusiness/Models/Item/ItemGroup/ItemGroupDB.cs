/*
 * Maps the OITB item-group table for Entity Framework Core, keyed by a short group code. The DTO
 * carries only code and name, not the WIP account columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ItemGroup;

/// <summary>
/// Item group (OITB) — item-group master-data lookup.
/// </summary>
[Table("OITB")]
[PrimaryKey(nameof(GroupCode))]
[NoPermissionResource("Covered by 'items'")]
internal class ItemGroupDB
{
    [Key, Column("ItmsGrpCod")]
    public short GroupCode { get; set; }

    [Column("ItmsGrpNam"), StringLength(100)]
    public string? GroupName { get; set; }

    [Column("WipAcct")]
    public string? WipAccount { get; set; }

    [Column("WipVarAcct")]
    public string? WipVarianceAccount { get; set; }
}

public class ItemGroupDto
{
    /// <summary>
    /// Short, like the ItmsGrpCod key, so a group code copies over without conversion.
    /// </summary>
    public required short Code { get; set; }
    public string? Name { get; set; }
}
