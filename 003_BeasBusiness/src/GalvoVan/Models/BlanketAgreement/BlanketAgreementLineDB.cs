/*
 * Maps blanket agreement lines from OAT1 under a composite key of agreement and line number,
 * giving a unit price and currency per item line.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BlanketAgreement;

[Table("OAT1")]
[PrimaryKey(nameof(AgreementId), nameof(LineNumber))]
[NoPermissionResource("Read only as a lookup by the precalculation material line, which 'precalculations' covers")]
internal class BlanketAgreementLineDB
{
    /// <summary>
    /// Named like the header's AgreementId, but no navigation or foreign key is declared, so any
    /// join to OOAT is written by the querying code.
    /// </summary>
    [Column("AgrNo")]
    public int AgreementId { get; set; }

    [Column("AgrLineNum")]
    public int LineNumber { get; set; }

    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("UnitPrice")]
    public decimal? UnitPrice { get; set; }

    [Column("Currency")]
    [StringLength(3)]
    public string? Currency { get; set; }
}
