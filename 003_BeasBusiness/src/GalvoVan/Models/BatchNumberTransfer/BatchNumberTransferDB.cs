using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.BatchNumberTransfer;

// A batch transfer or split document. Read-only here, the batch tracing reads its document type.
// It is never written by this layer.
[Table("BEAS_BATCHNUMTRANSFER")]
[NotAuditable("Read-only here: batch tracing only reads the document type of a batch transfer or split the desktop posted")]
[NoPermissionResource("Read only by batch tracing, covered by 'batch-tracing'")]
internal class BatchNumberTransferDB
{
    /// <summary>
    /// Only DocEntry and the document type are mapped, which is all batch tracing reads from this
    /// table.
    /// </summary>
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    /// <summary>
    /// A single-character type code; mapping it to transfer or split is left to the tracing code.
    /// </summary>
    [Column("DOCTYP")]
    [StringLength(1)]
    public string? DocumentType { get; set; }
}
