/*
 * Maps one row of the BEAS_MRP table through Entity Framework Core attributes, holding per-item
 * quantities, prices, supplier data, dates and eighteen numbered week buckets. Rows are keyed by
 * scenario, item code and item version, so each scenario holds at most one row per item version.
 * Nearly every value column is nullable, so a NULL in the table stays distinct from zero. The
 * class also carries NotAuditable and NoPermissionResource markers, each with a reason string.
 */
using System;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.MrpResult
{
    /// <summary>
    /// The Column strings are the table's own column names, several of them German, and the
    /// properties give them English names. Renaming a property is harmless, but changing a Column
    /// string breaks the mapping.
    /// </summary>
    [Table("BEAS_MRP")]
    [PrimaryKey(nameof(ScenarioId), nameof(ItemCode), nameof(ItemVersion))]
    [NotAuditable("MRP run result rows; rewritten on every MRP run")]
    [NoPermissionResource("Covered by 'mrp-scenarios' (MRP Wizard results view)")]
    internal class MrpResultDB
    {
        /// <summary>
        /// The NR column holds the scenario number. It is the first part of the composite key.
        /// </summary>
        [Column("NR")]
        public int ScenarioId { get; set; }

        /// <summary>
        /// The required modifier forces object initializers to set this, and StringLength caps it
        /// at 50 characters.
        /// </summary>
        [Column("ItemCode")]
        [StringLength(50)]
        public required string ItemCode { get; set; }

        /// <summary>
        /// This is capped at 21 characters and is also required, since it is part of the key.
        /// </summary>
        [Column("ItemVersion")]
        [StringLength(21)]
        public required string ItemVersion { get; set; }

        /// <summary>
        /// With Precision(19, 6), each quantity column holds 6 digits after the point and at most
        /// 13 before it. For example, 1234.5 is stored as 1234.500000.
        /// </summary>
        [Column("FERTIGUNG_ZUGANG")]
        [Precision(19, 6)]
        public decimal? ProductionInflow { get; set; }

        [Column("FERTIGUNG_ABGANG")]
        [Precision(19, 6)]
        public decimal? ProductionOutflow { get; set; }

        [Column("BESTELLUNGEN")]
        [Precision(19, 6)]
        public decimal? PurchaseInflow { get; set; }

        [Column("AUFTRAEGE")]
        [Precision(19, 6)]
        public decimal? SalesDemand { get; set; }

        [Column("OnHand")]
        [Precision(19, 6)]
        public decimal? OnHand { get; set; }

        [Column("SALDO")]
        [Precision(19, 6)]
        public decimal? Balance { get; set; }

        [Column("MinLevel")]
        [Precision(19, 6)]
        public decimal? MinLevel { get; set; }

        [Column("MaxLevel")]
        [Precision(19, 6)]
        public decimal? MaxLevel { get; set; }

        [Column("AUFTRAGSMENGE")]
        [Precision(19, 6)]
        public decimal? OrderQuantity { get; set; }

        [Column("ReorderQty")]
        [Precision(19, 6)]
        public decimal? ReorderQuantity { get; set; }

        [Column("RESERVATION")]
        [Precision(19, 6)]
        public decimal? Reservation { get; set; }

        [Column("Price")]
        [Precision(19, 6)]
        public decimal? Price { get; set; }

        /// <summary>
        /// The length limits on Currency (10), CardCode (15) and Project (20) are the column sizes
        /// the table uses.
        /// </summary>
        [Column("Currency")]
        [StringLength(10)]
        public string? Currency { get; set; }

        [Column("CardCode")]
        [StringLength(15)]
        public string? CardCode { get; set; }

        /// <summary>
        /// This is a plain int? with no unit stated in this code.
        /// </summary>
        [Column("LeadTime")]
        public int? LeadTime { get; set; }

        [Column("LIEFERDATUM")]
        public DateTime? DeliveryDate { get; set; }

        [Column("BEDARFSDATUM")]
        public DateTime? RequirementDate { get; set; }

        [Column("Project")]
        [StringLength(20)]
        public string? Project { get; set; }

        [Column("PURCHASE_WHSUNIT")]
        [Precision(19, 6)]
        public decimal? PurchaseFactor { get; set; }

        [Column("BEASPRIO")]
        public int? Priority { get; set; }

        [Column("LETZTESDATUM")]
        public DateTime? FirstDemand { get; set; }

        [Column("USER1")]
        [StringLength(50)]
        public string? UDF1 { get; set; }

        [Column("USER2")]
        [StringLength(50)]
        public string? UDF2 { get; set; }

        [Column("USER3")]
        [StringLength(50)]
        public string? UDF3 { get; set; }

        [Column("BPLId")]
        public int? BranchId { get; set; }

        /// <summary>
        /// KW1 to KW18 form eighteen bucket columns. That count matches the eighteen
        /// OrderProposalDay and OrderProposalTitle properties in MrpScenarioDto.
        /// </summary>
        [Column("KW1")]
        [Precision(19, 6)]
        public decimal? Week1 { get; set; }

        [Column("KW2")]
        [Precision(19, 6)]
        public decimal? Week2 { get; set; }

        [Column("KW3")]
        [Precision(19, 6)]
        public decimal? Week3 { get; set; }

        [Column("KW4")]
        [Precision(19, 6)]
        public decimal? Week4 { get; set; }

        [Column("KW5")]
        [Precision(19, 6)]
        public decimal? Week5 { get; set; }

        [Column("KW6")]
        [Precision(19, 6)]
        public decimal? Week6 { get; set; }

        [Column("KW7")]
        [Precision(19, 6)]
        public decimal? Week7 { get; set; }

        [Column("KW8")]
        [Precision(19, 6)]
        public decimal? Week8 { get; set; }

        [Column("KW9")]
        [Precision(19, 6)]
        public decimal? Week9 { get; set; }

        [Column("KW10")]
        [Precision(19, 6)]
        public decimal? Week10 { get; set; }

        [Column("KW11")]
        [Precision(19, 6)]
        public decimal? Week11 { get; set; }

        [Column("KW12")]
        [Precision(19, 6)]
        public decimal? Week12 { get; set; }

        [Column("KW13")]
        [Precision(19, 6)]
        public decimal? Week13 { get; set; }

        [Column("KW14")]
        [Precision(19, 6)]
        public decimal? Week14 { get; set; }

        [Column("KW15")]
        [Precision(19, 6)]
        public decimal? Week15 { get; set; }

        [Column("KW16")]
        [Precision(19, 6)]
        public decimal? Week16 { get; set; }

        [Column("KW17")]
        [Precision(19, 6)]
        public decimal? Week17 { get; set; }

        [Column("KW18")]
        [Precision(19, 6)]
        public decimal? Week18 { get; set; }

        /// <summary>
        /// This is a one-character string column, while MrpResultDto.Shortfall is a bool, so
        /// copying between the two needs a conversion.
        /// </summary>
        [Column("UNTERSCHREITUNG")]
        [StringLength(1)]
        public string? Shortfall { get; set; }

        /// <summary>
        /// This is also stored as one character here, but it is a bool in MrpResultDto.
        /// </summary>
        [Column("ISCROSSPRC")]
        [StringLength(1)]
        public string? IsGrossPrice { get; set; }

        /// <summary>
        /// The AgrNo column is a nullable int with no navigation property.
        /// </summary>
        [Column("AgrNo")]
        public int? BlanketAgreementId { get; set; }

        [Column("ONHANDREPLENISHMENT")]
        [Precision(19, 6)]
        public decimal? ReplenishmentStock { get; set; }

        /// <summary>
        /// This is stored as a nullable int, not a flag or a quantity.
        /// </summary>
        [Column("WHSSHORTAGE")]
        public int? WarehouseShortage { get; set; }

        /// <summary>
        /// This is the last mapped column. MrpResultDto carries the same name and type.
        /// </summary>
        [Column("DIRECT_ITEM")]
        public int? DirectItem { get; set; }
    }
}
