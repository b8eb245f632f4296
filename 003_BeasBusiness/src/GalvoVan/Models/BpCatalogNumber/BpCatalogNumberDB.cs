/*
 * Maps OSCN for read-only lookups; the three key parts are required, non-nullable strings, and
 * only Description may be null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BpCatalogNumber;

/// <summary>
/// A business partner's catalog number for an item (OSCN), keyed by item, card and substitute.
/// </summary>
[Table("OSCN")]
[PrimaryKey(nameof(ItemCode), nameof(CardCode), nameof(Substitute))]
[NoPermissionResource("Read only by the MRP results Suppliers tab, which 'mrp-scenarios' covers")]
internal class BpCatalogNumberDB
{
    [Column("ItemCode")]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    [Column("CardCode")]
    [StringLength(15)]
    public required string CardCode { get; set; }

    [Column("Substitute")]
    [StringLength(50)]
    public required string Substitute { get; set; }

    /// <summary>
    /// The table column is spelled Descriptio, so the Column attribute must keep that spelling
    /// while the property uses the full word.
    /// </summary>
    [Column("Descriptio")]
    [StringLength(200)]
    public string? Description { get; set; }
}
