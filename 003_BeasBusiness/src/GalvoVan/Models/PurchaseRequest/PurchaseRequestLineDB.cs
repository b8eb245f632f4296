using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// Database entity for purchase request lines (<c>PRQ1</c>): quantities, vendor, price,
    /// warehouse and item dimension fields.
    /// </summary>
    [Table("PRQ1")]
    [PrimaryKey(nameof(DocEntry), nameof(LineNum))]
    // Covered by the purchase request header ('purchase-requests').
    [NoPermissionResource("Covered by the purchase request header")]
    internal class PurchaseRequestLineDB
    {
        /// <summary>Object key (part 1).</summary>
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        /// <summary>Line number (part 2) - the row number within the document (0-based).</summary>
        [Key]
        [Column("LineNum")]
        public int LineNum { get; set; }

        /// <summary>Item number (<c>ItemCode</c>), null for free text lines.</summary>
        [Column("ItemCode")]
        [StringLength(50)]
        public string? ItemCode { get; set; }

        /// <summary>Line status (<c>LineStatus</c>): 'O' open, 'C' closed.</summary>
        [Column("LineStatus")]
        [StringLength(1)]
        public string? LineStatus { get; set; }

        /// <summary>Vendor code (<c>LineVendor</c>).</summary>
        [Column("LineVendor")]
        [StringLength(15)]
        public string? LineVendor { get; set; }

        /// <summary>Quantity in request UoM (<c>Quantity</c>).</summary>
        [Column("Quantity")]
        [Precision(19, 6)]
        public decimal? Quantity { get; set; }

        /// <summary>
        /// Open quantity in request UoM (<c>OpenQty</c>): the amount not yet converted into a
        /// purchase order or quotation.
        /// </summary>
        [Column("OpenQty")]
        [Precision(19, 6)]
        public decimal? OpenQuantity { get; set; }

        /// <summary>Conversion factor (<c>NumPerMsr</c>).</summary>
        [Column("NumPerMsr")]
        [Precision(19, 6)]
        public decimal? NumPerMsr { get; set; }

        /// <summary>Required date (<c>PQTReqDate</c>).</summary>
        [Column("PQTReqDate")]
        public DateTime? RequiredDate { get; set; }

        /// <summary>Unit price (<c>Price</c>).</summary>
        [Column("Price")]
        [Precision(19, 6)]
        public decimal? Price { get; set; }

        /// <summary>Document currency (<c>Currency</c>), 3-character code or blank for system currency.</summary>
        [Column("Currency")]
        [StringLength(3)]
        public string? Currency { get; set; }

        /// <summary>Warehouse code (<c>WhsCode</c>).</summary>
        [Column("WhsCode")]
        [StringLength(8)]
        public string? WarehouseCode { get; set; }

        /// <summary>BEAS base request line key (<c>U_beas_basedocentry</c>).</summary>
        [Column("U_beas_basedocentry")]
        public int? BaseRequestEntry { get; set; }

        /// <summary>BEAS base request object type (<c>U_beas_basetype</c>).</summary>
        [Column("U_beas_basetype")]
        [StringLength(2)]
        public string? BaseRequestType { get; set; }

        /// <summary>Project reference (<c>Project</c>), null when unset.</summary>
        [Column("Project")]
        [StringLength(20)]
        public string? Project { get; set; }

        /// <summary>BEAS item version (<c>U_beas_ver</c>), null when unset.</summary>
        [Column("U_beas_ver")]
        [StringLength(20)]
        public string? Version { get; set; }

        /// <summary>Item length (<c>Length1</c>), null when unset.</summary>
        [Column("Length1")]
        [Precision(19, 6)]
        public decimal? Length { get; set; }

        /// <summary>Item width (<c>Width1</c>), null when unset.</summary>
        [Column("Width1")]
        [Precision(19, 6)]
        public decimal? Width { get; set; }

        /// <summary>Item height (<c>Height1</c>), null when unset.</summary>
        [Column("Height1")]
        [Precision(19, 6)]
        public decimal? Height { get; set; }

        /// <summary>BEAS source document key (<c>U_belnrid</c>), null when unset.</summary>
        [Column("U_belnrid")]
        public int? WoId { get; set; }

        /// <summary>BEAS source document line (<c>U_belposid</c>), null when unset.</summary>
        [Column("U_belposid")]
        public int? WoPosId { get; set; }
    }
}
