/*
 * Maps the BEAS_OBPL table, which holds a bitmap name and a colour id for a branch. It is keyed on
 * the same BPLId column name as BusinessPlaceDB, so rows can be matched by BranchId; no navigation
 * links the two here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BusinessPlace;

[NoPermissionResource("Covered by 'business-places'")]
[NotAuditable(
    "Read-only BEAS branch appearance extension; written by BEAS backend, not this service")]
[Table("BEAS_OBPL")]
[PrimaryKey(nameof(BranchId))]
internal class BeasBusinessPlaceDB
{
    /// <summary>
    /// Declared required, so code that creates the object must set BranchId, unlike the plain int
    /// key on BusinessPlaceDB.
    /// </summary>
    [Key]
    [Column("BPLId")]
    public required int BranchId { get; set; }

    [Column("BITMAPNAME")]
    [StringLength(100)]
    public string? BitmapName { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }
}
