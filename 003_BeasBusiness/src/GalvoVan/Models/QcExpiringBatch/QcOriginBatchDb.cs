using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.QcExpiringBatch;

/// <summary>
/// A batch a QC origin refers to (qc_origin_batches), per warehouse: the batch's OBTN AbsEntry,
/// its item, number and warehouse, and the expiry stored with the origin. Rows of a batch origin
/// carry <see cref="BnOriginType"/>.
/// </summary>
[Table("qc_origin_batches")]
[PrimaryKey(nameof(OriginType), nameof(BatchNumber), nameof(WhsCode))]
public class QcOriginBatchDb
{
    public const string BnOriginType = "BN";

    [Column("OriginType")]
    public string OriginType { get; set; } = "";

    /// <summary>The batch's AbsEntry in OBTN.</summary>
    [Column("BatchNumber")]
    public int BatchNumber { get; set; }

    [Column("ItemCode")]
    public string ItemCode { get; set; } = "";

    [Column("DistNumber")]
    public string DistNumber { get; set; } = "";

    [Column("WhsCode")]
    public string WhsCode { get; set; } = "";

    [Column("ExpDate")]
    public DateTime? ExpDate { get; set; }
}
