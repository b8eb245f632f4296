using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.PurchaseRequest
{
    /// <summary>
    /// Database entity for purchase request headers (<c>OPRQ</c>).
    /// </summary>
    [Table("OPRQ")]
    [PrimaryKey(nameof(DocEntry))]
    // Read only by the MRP results view, which 'mrp-scenarios' covers.
    [NoPermissionResource("Read only by the MRP results view, which 'mrp-scenarios' covers")]
    internal class PurchaseRequestDB
    {
        /// <summary>Object key (<c>DocEntry</c>).</summary>
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        /// <summary>Visible document number (<c>DocNum</c>).</summary>
        [Column("DocNum")]
        public int DocNum { get; set; }

        /// <summary>Business partner code (<c>CardCode</c>).</summary>
        [Column("CardCode")]
        [StringLength(15)]
        public string? CardCode { get; set; }

        /// <summary>Request status (<c>DocStatus</c>): 'O' open, 'C' closed.</summary>
        [Column("DocStatus")]
        [StringLength(1)]
        public string? DocStatus { get; set; }

        /// <summary>Confirmed flag (<c>Confirmed</c>): 'Y' or 'N'.</summary>
        [Column("Confirmed")]
        [StringLength(1)]
        public string? Confirmed { get; set; }
    }
}
