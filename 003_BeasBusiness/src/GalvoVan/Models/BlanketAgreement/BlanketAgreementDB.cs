/*
 * Maps blanket agreement headers from OOAT for read-only lookups, keyed by the AbsID column
 * exposed as AgreementId. The partner's code and name sit on the header itself, and Cancelled,
 * Status, BpType and Type stay raw one-character strings.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BlanketAgreement;

[Table("OOAT")]
[PrimaryKey(nameof(AgreementId))]
[NoPermissionResource("Read only as a lookup by the MRP results view and the precalculation material line, which 'mrp-scenarios' and 'precalculations' cover")]
internal class BlanketAgreementDB
{
    [Key]
    [Column("AbsID")]
    public int AgreementId { get; set; }

    /// <summary>
    /// Number is a separate nullable column and is not part of the key.
    /// </summary>
    [Column("Number")]
    public int? Number { get; set; }

    [Column("BpCode")]
    [StringLength(15)]
    public string? CardCode { get; set; }

    [Column("BpName")]
    [StringLength(100)]
    public string? CardName { get; set; }

    [Column("Cancelled")]
    [StringLength(1)]
    public string? Cancelled { get; set; }

    [Column("Status")]
    [StringLength(1)]
    public string? Status { get; set; }

    [Column("EndDate")]
    public DateTime? EndDate { get; set; }

    [Column("BpType")]
    [StringLength(1)]
    public string? BpType { get; set; }

    [Column("Type")]
    [StringLength(1)]
    public string? Type { get; set; }
}
