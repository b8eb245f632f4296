/*
 * Because BEAS_OBPL and OBPL are both keyed by BPLId, each extension row matches at most one
 * BusinessPlaceDB row. Its rows are excluded from auditing, and access falls under
 * 'business-places'.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BusinessPlace;

/// <summary>
/// A branch appearance extension (BEAS_OBPL), keyed by the branch's BPLId.
/// </summary>
[Table("BEAS_OBPL")]
[PrimaryKey(nameof(BranchId))]
[NotAuditable("Read-only BEAS branch appearance extension; written by BEAS backend, not this service")]
[NoPermissionResource("Covered by 'business-places'")]
internal class BeasBusinessPlaceDB
{
    [Key]
    [Column("BPLId")]
    public required int BranchId { get; set; }

    [Column("BITMAPNAME")]
    [StringLength(100)]
    public string? BitmapName { get; set; }

    /// <summary>
    /// Kept as a raw nullable integer, read as stored.
    /// </summary>
    [Column("COLORID")]
    public int? ColorId { get; set; }
}
