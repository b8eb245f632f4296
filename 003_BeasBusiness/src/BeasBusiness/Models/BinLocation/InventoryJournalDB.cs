using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.BinLocation;

/// <summary>
/// SAP B1 inventory journal (OINM), read only: one row per stock movement. Written from its
/// caller, which joins the stock transfer movements (TransType 67) to BEAS_WHSBINJOURNAL on
/// TransNum and reads the draft's DocEntry from CreatedBy.
/// </summary>
[Table("OINM")]
[NotAuditable("Read-only SAP inventory journal")]
[NoPermissionResource("Covered by 'warehouses'")]
internal class InventoryJournalDB
{
    [Key]
    [Column("TransNum")]
    public int TransNum { get; set; }

    [Column("TransType")]
    public int? TransType { get; set; }

    [Column("CreatedBy")]
    public int? CreatedBy { get; set; }

    [Column("DocLineNum")]
    public int? DocLineNum { get; set; }
}
