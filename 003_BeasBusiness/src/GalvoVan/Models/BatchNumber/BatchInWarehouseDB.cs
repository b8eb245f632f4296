using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BatchNumber;

// Reads B1's OIBT (All Batch Numbers In Warehouse). Keyless, read-only.
[Table("OIBT")]
[Keyless]
[NoPermissionResource("Covered by 'warehouses'")]
internal class BatchInWarehouseDB
{
    /// <summary>
    /// Lengths mirror the B1 column sizes; ItemCode 50, WhsCode 8, BatchNum 40.
    /// </summary>
    [Column("ItemCode")]
    [StringLength(50)]
    public string? ItemCode { get; set; }

    [Column("WhsCode")]
    [StringLength(8)]
    public string? WhsCode { get; set; }

    [Column("BatchNum")]
    [StringLength(40)]
    public string? BatchNum { get; set; }

    /// <summary>
    /// Precision 19,6 keeps six decimal places, so a quantity such as 0.000125 survives the round
    /// trip unrounded.
    /// </summary>
    [Column("Quantity")]
    [Precision(19, 6)]
    public decimal? Quantity { get; set; }

    [Column("ExpDate")]
    public DateTime? ExpDate { get; set; }

    // B1 uses PrdDate (Date of Manufacture); no MnfDate on OIBT.
    [Column("PrdDate")]
    public DateTime? PrdDate { get; set; }

    /// <summary>
    /// A single-character status code as stored by B1; the values are not interpreted here.
    /// </summary>
    [Column("Status")]
    [StringLength(1)]
    public string? Status { get; set; }
}
