using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.PurchaseReturn
{
    /// <summary>
    /// Database entity for the SAP purchase return lines (<c>RPD1</c>); see
    /// <see cref="PurchaseReturnDB"/>.
    /// <c>BaseEntry</c>/<c>BaseLine</c> point at the delivery note lines a return line
    /// returns - the link the chain flow reads.
    /// </summary>
    [Table("RPD1")]
    [PrimaryKey(nameof(DocEntry), nameof(LineNum))]
    // Covered by 'purchase-returns' (the owning resource of this chain entity).
    [NoPermissionResource("Covered by 'purchase-returns'")]
    internal class PurchaseReturnLineDB
    {
        /// <summary>Object key (part 1, non-nullable).</summary>
        [Key]
        [Column("DocEntry", Order = 0)]
        public int DocEntry { get; set; }

        /// <summary>Line number (part 2) - the row number within the document (0-based).</summary>
        [Key]
        [Column("LineNum", Order = 1)]
        public int LineNum { get; set; }

        /// <summary>Item number (<c>ItemCode</c>).</summary>
        [Column("ItemCode")]
        [StringLength(50)]
        public string? ItemCode { get; set; }

        /// <summary>Quantity in purchasing UoM (<c>Quantity</c>).</summary>
        [Column("Quantity")]
        [Precision(19, 6)]
        public decimal? Quantity { get; set; }

        /// <summary>Row order (<c>VisOrder</c>).</summary>
        [Column("VisOrder")]
        public int VisOrder { get; set; }

        /// <summary>Quantity in inventory UoM (<c>InvQty</c>).</summary>
        [Column("InvQty")]
        [Precision(19, 6)]
        public decimal? InventoryQuantity { get; set; }

        /// <summary>Line status (<c>LineStatus</c>): 'O' open, 'C' closed.</summary>
        [Column("LineStatus")]
        [StringLength(1)]
        public string? LineStatus { get; set; }

        /// <summary>Source document object type (<c>BaseType</c>): 20 for a delivery note.</summary>
        [Column("BaseType")]
        public int? BaseType { get; set; }

        /// <summary>Source document key (<c>BaseEntry</c>): the returned delivery note.</summary>
        [Column("BaseEntry")]
        public int? BaseEntry { get; set; }

        /// <summary>Source document line (<c>BaseLine</c>): the returned delivery note line number.</summary>
        [Column("BaseLine")]
        public int? BaseLine { get; set; }

        /// <summary>BEAS base document type (<c>U_beas_basetype</c>).</summary>
        [Column("U_beas_basetype")]
        [StringLength(20)]
        public string? BeasBaseType { get; set; }

        /// <summary>BEAS base document key (<c>U_beas_basedocentry</c>).</summary>
        [Column("U_beas_basedocentry")]
        public int? BeasBaseDocEntry { get; set; }

        /// <summary>BEAS base document line (<c>U_beas_baseline</c>).</summary>
        [Column("U_beas_baseline")]
        public int? BeasBaseLine { get; set; }

        /// <summary>Production order key carried by the return line (<c>U_belnrid</c>).</summary>
        [Column("U_belnrid")]
        public int? WoId { get; set; }

        /// <summary>Production order line (<c>U_belposid</c>).</summary>
        [Column("U_belposid")]
        public int? WoPosId { get; set; }

        /// <summary>Production order operation (<c>U_posid</c>).</summary>
        [Column("U_posid")]
        public int? WoOperationId { get; set; }

        /// <summary>BEAS item version (<c>U_beas_ver</c>).</summary>
        [Column("U_beas_ver")]
        [StringLength(50)]
        public string? Version { get; set; }

        /// <summary>Produced quantity carried from the production order (<c>U_beas_fpq</c>).</summary>
        [Column("U_beas_fpq")]
        [Precision(19, 6)]
        public decimal? WoProduceQuantity { get; set; }
    }
}
