/*
 * Maps the surcharge rows of BEAS_MATGRP_ZUSCHLAG that belong to a material group, and defines the
 * flat MaterialGroupSurchargeDto that MaterialGroupDto nests. Each row is tied to its parent
 * through MaterialGroupCode, which sits in the same GRUPPE column that keys the parent.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.MaterialGroup
{
    [Table("BEAS_MATGRP_ZUSCHLAG")]
    [PrimaryKey("MaterialGroupCode", "SchemaId", "EntryNumber")]
    [Auditable("MaterialGroupSurcharge", Category = "MasterData")]
    [NoPermissionResource("Covered by 'material-groups'")]
    internal class MaterialGroupSurchargeDB
    {
        [Column("GRUPPE"), StringLength(20)] public required string MaterialGroupCode { get; set; }
        [Column("SCHEMA_ID"), StringLength(20)] public required string SchemaId { get; set; }
        [Column("BUCHNR_ID")] public int EntryNumber { get; set; }

        [Column("GEKOZUSCHLAGVK")] public decimal? FullCostsSurchargePercent { get; set; }
        [Column("GRENZKOSTEN_PZ")] public decimal? MarginalCostsPercent { get; set; }
        [Column("VOLLKOSTEN_PZ")] public decimal? FullCostsPercent { get; set; }
        [Column("MARKTKST_PZ")] public decimal? MarketCostsPercent { get; set; }
        [Column("GRENZKOSTEN_WERT")] public decimal? MarginalCostsValue { get; set; }
        [Column("VOLLKOSTEN_WERT")] public decimal? FullCostsValue { get; set; }
        [Column("ACCOUNT_VK"), StringLength(15)] public string? FullCostsAccount { get; set; }
        [Column("ACCOUNT_GK"), StringLength(15)] public string? MarginalCostsAccount { get; set; }
        [Column("ACCOUNT_F"), StringLength(15)] public string? AccountF { get; set; }

        /// <summary>
        /// Names MaterialGroupCode as the foreign key and is the other end of Surcharges on
        /// MaterialGroupDB. It is nullable because it is only filled when the parent is loaded.
        /// </summary>
        [ForeignKey("MaterialGroupCode")]
        public virtual MaterialGroupDB? MaterialGroup { get; set; }
    }

    public class MaterialGroupSurchargeDto
    {
        /// <summary>
        /// Carries the parent's code but no parent object, so a group's Dto nests its surcharges
        /// without a back-reference.
        /// </summary>
        public required string MaterialGroupCode { get; set; }
        public required string SchemaId { get; set; }
        public int EntryNumber { get; set; }
        public decimal? FullCostsSurchargePercent { get; set; }
        public decimal? MarginalCostsPercent { get; set; }
        public decimal? FullCostsPercent { get; set; }
        public decimal? MarketCostsPercent { get; set; }
        public decimal? MarginalCostsValue { get; set; }
        public decimal? FullCostsValue { get; set; }
        public string? FullCostsAccount { get; set; }
        public string? MarginalCostsAccount { get; set; }
        public string? AccountF { get; set; }
    }
}
