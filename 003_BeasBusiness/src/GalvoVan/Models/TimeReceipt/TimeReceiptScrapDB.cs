/*
 * Maps BEAS_ARBZEIT_SCRAP rows, the scrap entries of a production-time booking, keyed by BUCHNR_ID
 * plus SCRAP_ID. Access falls under 'production-times', and the rows are not audited.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.TimeReceipt;

[NoPermissionResource("Covered by 'production-times'")]
[NotAuditable("Child rows of append-only production-time records")]
[Table("BEAS_ARBZEIT_SCRAP")]
[PrimaryKey(nameof(SystemNumber), nameof(ScrapId))]
internal class TimeReceiptScrapDB
{
    /// <summary>
    /// The key pairs this booking number with the scrap code, so one booking can own several scrap
    /// rows, one per ScrapId.
    /// </summary>
    [Column("BUCHNR_ID")]
    public int SystemNumber { get; set; }

    [Column("SCRAP_ID"), StringLength(20)]
    public string? ScrapId { get; set; }

    [Column("Quantity")]
    public decimal? Quantity { get; set; }

    [Column("PERCENT_ID")]
    public decimal? ScrapPercent { get; set; }

    [Column("SCRAPDESCRIPTION"), StringLength(255)]
    public string? ScrapReason { get; set; }

    /// <summary>
    /// Four free UDF columns of up to 50 characters each, matched by name by UDF1 to UDF4 on
    /// TimeReceiptScrapDto.
    /// </summary>
    [Column("UDF1"),StringLength(50)] public string? UDF1 { get; set; }
    [Column("UDF2"),StringLength(50)] public string? UDF2 { get; set; }
    [Column("UDF3"),StringLength(50)] public string? UDF3 { get; set; }
    [Column("UDF4"),StringLength(50)] public string? UDF4 { get; set; }
}
