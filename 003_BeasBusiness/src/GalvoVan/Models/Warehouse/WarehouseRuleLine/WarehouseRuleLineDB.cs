/*
 * Maps BEAS_OWHS_BINDEFLINE to an EF Core entity for the lines under a warehouse rule, keyed by
 * bin group, bin type and line id. Each line holds a sort id, rule id and description. It also
 * holds document type, card, project and warehouse codes, source and target warehouses, a target
 * bin, and an OnlyQc value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Warehouse.WarehouseRuleLine
{
    [Table("BEAS_OWHS_BINDEFLINE")]
    [PrimaryKey(nameof(Code), nameof(Type), nameof(LineId))]
    [Auditable("WarehouseRuleLine", Category = "MasterData")]
    [NoPermissionResource("Covered by 'warehouses'")]
    internal class WarehouseRuleLineDB
    {
        /// <summary>
        /// Column orders 0, 1 and 2 follow the PrimaryKey order, and the first two parts equal
        /// WarehouseRuleDB's key.
        /// </summary>
        [Key, Column("BinGroup", Order = 0), StringLength(50)]
        public required string Code { get; set; }

        [Key, Column("BinType", Order = 1), StringLength(1)]
        public required string Type { get; set; }

        [Key, Column("LINEID", Order = 2)]
        public required int LineId { get; set; }

        /// <summary>
        /// Nullable and separate from LineId; nothing here orders lines by it.
        /// </summary>
        [Column("SortId")]
        public int? SortId { get; set; }

        [Column("RuleId"), StringLength(20)]
        public string? RuleId { get; set; }

        [Column("DESCRIPTION"), StringLength(255)]
        public string? Description { get; set; }

        [Column("DocType"), StringLength(20)]
        public string? DocType { get; set; }

        [Column("CardCode"), StringLength(20)]
        public string? CardCode { get; set; }

        [Column("PrjCode"), StringLength(20)]
        public string? ProjectCode { get; set; }

        [Column("WhsCode"), StringLength(20)]
        public string? WarehouseCode { get; set; }

        [Column("FromWhsCode"), StringLength(20)]
        public string? FromWarehouseCode { get; set; }

        [Column("TOWHSCODE"), StringLength(20)]
        public string? ToWarehouseCode { get; set; }

        /// <summary>
        /// Allows 228 characters, compared with 20 for the warehouse codes.
        /// </summary>
        [Column("TOBINCODE"), StringLength(228)]
        public string? ToBinCode { get; set; }

        /// <summary>
        /// A nullable int rather than a bool; its values are not interpreted here.
        /// </summary>
        [Column("OnlyQC")]
        public int? OnlyQc { get; set; }
    }
}
