/*
 * Reads QUT1 lines by DocEntry and LineNum with only the U_beas_precalcnr value mapped, and is
 * excluded from both permissions and auditing.
 */
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.SalesOrder;

#region Line

[Table("QUT1")]
[PrimaryKey(nameof(DocEntry), nameof(LineNum))]
[NoPermissionResource("Read only to guard precalculation deletes")]
[NotAuditable("SAP document lines are written by SAP, not by this service")]
internal class SalesQuotationLineDB
{
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("LineNum")]
    public int LineNum { get; set; }

    /// <summary>
    /// Null when the line has no value in this column.
    /// </summary>
    [Column("U_beas_precalcnr")]
    public int? PrecalculationNumber { get; set; }
}

#endregion
