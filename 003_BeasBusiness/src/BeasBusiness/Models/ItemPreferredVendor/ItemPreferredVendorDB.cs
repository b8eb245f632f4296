using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ItemPreferredVendor;

/// <summary>SAP preferred vendor↔item link (ITM2) — read by the MRP Wizard's Suppliers tab
/// helpers and <c>ItemPreferredVendorController</c>. No permission resource of its own — every
/// consumer is covered by 'mrp-scenarios' or 'items'. Only ever read, never written, by BEAS.</summary>
[Table("ITM2")]
[PrimaryKey(nameof(ItemCode), nameof(VendorCode))]
[NoPermissionResource("Read only by the MRP results Suppliers tab, which 'mrp-scenarios' covers")]
internal class ItemPreferredVendorDB
{
    /// <summary>
    /// Composite key with VendorCode, so an item lists each vendor at most once.
    /// </summary>
    [Column("ItemCode"), StringLength(50)]
    public required string ItemCode { get; set; }

    [Column("VendorCode"), StringLength(15)]
    public required string VendorCode { get; set; }
}
