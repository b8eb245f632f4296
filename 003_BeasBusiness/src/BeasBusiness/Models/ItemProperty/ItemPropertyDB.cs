using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ItemProperty;

/// <summary>
/// SAP item property (OITG). Backs the MRP Wizard's item-property filter (see
/// <c>ItemPropertyController</c> and the 'mrp-scenarios' resource, which covers those endpoints).
/// </summary>
[Table("OITG")]
[PrimaryKey(nameof(Number))]
[NoPermissionResource("Covered by 'mrp-scenarios' (item property filter)")]
internal class ItemPropertyDB
{
    /// <summary>
    /// SMALLINT key; the property name column reuses the name ItmsGrpNam.
    /// </summary>
    [Key, Column("ItmsTypCod")]
    public short Number { get; set; }

    [Column("ItmsGrpNam"), StringLength(50)]
    public required string Name { get; set; }
}

/// <summary>
/// Both fields are required, so a property without a name cannot be represented.
/// </summary>
public class ItemPropertyDto
{
    public required short Number { get; set; }
    public required string Name { get; set; }
}
