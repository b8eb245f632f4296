using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.StockTransfer
{
    // SAP Business One standard table OIQR: inventory posting header. It has no document lines
    // that batch tracing reads, so the header matches on DocEntry alone.
    [Table("OIQR")]
    [Audit.NotAuditable("Read-only SAP inventory posting")]
    [Permission.NoPermissionResource("Read only through batch tracing")]
    internal class InventoryPostingDB
    {
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        [Column("DocNum")]
        public int? DocNum { get; set; }

        [Column("Comments")]
        [StringLength(254)]
        public string? Comments { get; set; }

        [Column("U_beas_pers_id")]
        [StringLength(20)]
        public string? PersonnelId { get; set; }

        [Column("U_beas_station")]
        [StringLength(40)]
        public string? Station { get; set; }

        [Column("U_beas_version")]
        [StringLength(20)]
        public string? BeasVersion { get; set; }
    }
}
