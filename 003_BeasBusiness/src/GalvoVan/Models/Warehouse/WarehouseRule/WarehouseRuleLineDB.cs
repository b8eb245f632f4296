/*
 * Maps each warehouse rule line to BEAS_OWHS_BINDEFLINE for Entity Framework Core, keyed by
 * BinGroup, BinType and LINEID. A line's first two key values match the Code and Type of its
 * header in BEAS_OWHS_BINDEF. The line is audited as "WarehouseRuleLine" and has no permission
 * resource of its own, because "warehouse-rules" covers it. Its OnlyQc and OnlyPostOut columns are
 * nullable ints, while WarehouseRuleLineDomain uses bools for them.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Warehouse.WarehouseRule
{
    [Table("BEAS_OWHS_BINDEFLINE")]
    [PrimaryKey(nameof(Code), nameof(Type), nameof(LineId))]
    [Auditable("WarehouseRuleLine", Category = "MasterData")]
    [NoPermissionResource("Covered by 'warehouse-rules'", CoveredBy = "warehouse-rules")]
    internal class WarehouseRuleLineDB
    {
        /// <summary>
        /// Maps to BEAS_OWHS_BINDEFLINE.BinGroup — logical name "Code" preserved.
        /// </summary>
        [Key]
        [Column("BinGroup", Order = 0)]
        [StringLength(50)]
        public required string Code { get; set; }

        /// <summary>
        /// Maps to BEAS_OWHS_BINDEFLINE.BinType — logical name "Type" preserved.
        /// </summary>
        [Key]
        [Column("BinType", Order = 1)]
        [StringLength(1)]
        public required string Type { get; set; }

        /// <summary>
        /// LineId is the key within a rule. SortId is a separate, nullable column that is not part
        /// of the key.
        /// </summary>
        [Key]
        [Column("LINEID", Order = 2)]
        public required int LineId { get; set; }

        [Column("SortId")]
        public int? SortId { get; set; }

        /// <summary>
        /// RuleId holds at most 20 characters. WarehouseRuleLineDomain.Validate requires it and
        /// applies the same limit.
        /// </summary>
        [Column("RuleId")]
        [StringLength(20)]
        public string? RuleId { get; set; }

        [Column("DESCRIPTION")]
        [StringLength(255)]
        public string? Description { get; set; }

        /// <summary>
        /// WarehouseRuleLineDomain.Validate accepts only QCGOOD, QCBAD or WONEW for DocType.
        /// </summary>
        [Column("DocType")]
        [StringLength(20)]
        public string? DocType { get; set; }

        [Column("CardCode")]
        [StringLength(20)]
        public string? CardCode { get; set; }

        [Column("PrjCode")]
        [StringLength(20)]
        public string? ProjectCode { get; set; }

        [Column("WhsCode")]
        [StringLength(20)]
        public string? WarehouseCode { get; set; }

        [Column("FromWhsCode")]
        [StringLength(20)]
        public string? FromWarehouseCode { get; set; }

        /// <summary>
        /// The domain requires ToWarehouseCode, and ApplyRules fills it from WarehouseCode when it
        /// is blank.
        /// </summary>
        [Column("TOWHSCODE")]
        [StringLength(20)]
        public string? ToWarehouseCode { get; set; }

        /// <summary>
        /// The 228-character limit matches the domain check. ApplyRules clears this value when
        /// OnlyPostOut is true.
        /// </summary>
        [Column("TOBINCODE")]
        [StringLength(228)]
        public string? ToBinCode { get; set; }

        /// <summary>
        /// Stored as a nullable int marked ZeroOneFlag. The domain and DTO hold a bool instead.
        /// </summary>
        [Column("OnlyQC")]
        [ZeroOneFlag]
        public int? OnlyQc { get; set; }

        [Column("OnlyPostOut")]
        [ZeroOneFlag]
        public int? OnlyPostOut { get; set; }

        [Column("WMS_PRODLINE")]
        [StringLength(50)]
        public string? ProductionLine { get; set; }

        /// <summary>
        /// BinCodeFilter and BinCodeOrder each allow up to 512 characters.
        /// </summary>
        [Column("BinCodeFilter")]
        [StringLength(512)]
        public string? BinCodeFilter { get; set; }

        [Column("BinCodeOrder")]
        [StringLength(512)]
        public string? BinCodeOrder { get; set; }

        /// <summary>
        /// DEPRECATED: replaced by BinCodeFilter + BinCodeOrder.
        /// </summary>
        [Column("BinCodeScript")]
        public string? BinCodeScript { get; set; }

        /// <summary>
        /// The domain also caps Bitmap at 50 characters.
        /// </summary>
        [Column("BITMAPNAME")]
        [StringLength(50)]
        public string? Bitmap { get; set; }

        [Column("COLORID")]
        public int? ColorId { get; set; }

        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }
    }
}
