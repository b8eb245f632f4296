/*
 * Maps a material group row of BEAS_MATGRP through Entity Framework Core and defines two lighter
 * shapes of it. MaterialGroupDB is the persisted entity, keyed by Code and owning a collection of
 * surcharge rows from MaterialGroupSurchargeDB. MaterialGroupDto mirrors every entity column and
 * nests those surcharges as MaterialGroupSurchargeDto, while MaterialGroupDomain keeps only Code
 * and Description. No conversion between the shapes is defined here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.MaterialGroup
{
    /// <summary>
    /// Code is declared as key both by PrimaryKey on the class and by Key on the property, and both
    /// name the single column GRUPPE, so a group is unique by a code of at most 20 characters.
    /// </summary>
    [PermissionResource("material-groups", Category = "Master Data", Module = "Materials")]
    [Table("BEAS_MATGRP")]
    [PrimaryKey("Code")]
    [Auditable("MaterialGroup", Category = "MasterData")]
    internal class MaterialGroupDB
    {
        [Key, Column("GRUPPE"), StringLength(20)] public required string Code { get; set; }
        [Column("ZUSATZINFO"), StringLength(255)] public string? Description { get; set; }
        [Column("GEKOZUSCHLAGVK")] public decimal? FullCostsSurchargePercent { get; set; }
        [Column("GEKOZUSCHLAGGK")] public decimal? MarginalCostsSurchargePercent { get; set; }
        [Column("ACCOUNT_VK"), StringLength(15)] public string? FullCostsAccount { get; set; }
        [Column("ACCOUNT_GK"), StringLength(15)] public string? MarginalCostsAccount { get; set; }
        [Column("ACCOUNT_F"), StringLength(15)] public string? AccountF { get; set; }
        [Column("UDF1"), StringLength(50)] public string? UDF1 { get; set; }
        [Column("UDF2"), StringLength(50)] public string? UDF2 { get; set; }
        [Column("UDF3"), StringLength(50)] public string? UDF3 { get; set; }
        [Column("UDF4"), StringLength(50)] public string? UDF4 { get; set; }
        [Column("BITMAP_ID"), StringLength(50)] public string? BitmapId { get; set; }
        [Column("COLOR_ID")] public int? ColorId { get; set; }
        [Column("ERFTSTAMP")] public DateTime? CreatedTimestamp { get; set; }
        [Column("ERFUSER"), StringLength(25)] public string? CreatedUser { get; set; }
        [Column("ANDTSTAMP")] public DateTime? ModifiedTimestamp { get; set; }
        [Column("ANDUSER"), StringLength(25)] public string? ModifiedUser { get; set; }

        /// <summary>
        /// InverseProperty pairs this collection with the MaterialGroup navigation on
        /// MaterialGroupSurchargeDB, whose foreign key is MaterialGroupCode, so EF treats both
        /// sides as one relationship rather than two. The HashSet start value keeps the collection
        /// non-null on a newly built entity, but on a queried entity it stays empty until the
        /// surcharges are loaded.
        /// </summary>
        [InverseProperty("MaterialGroup")]
        public virtual ICollection<MaterialGroupSurchargeDB> Surcharges { get; set; } = new HashSet<MaterialGroupSurchargeDB>();
    }

    internal class MaterialGroupDomain
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
    }

    public class MaterialGroupDto
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
        /// <summary>
        /// Range lets null through, so a missing percent is valid, while 0 and 100 pass and 250
        /// fails. The entity's string lengths are not repeated on this Dto, so Dto validation does
        /// not catch an over-long code or account.
        /// </summary>
        [Range(0, 100)] public decimal? FullCostsSurchargePercent { get; set; }
        [Range(0, 100)] public decimal? MarginalCostsSurchargePercent { get; set; }
        public string? FullCostsAccount { get; set; }
        public string? MarginalCostsAccount { get; set; }
        public string? AccountF { get; set; }
        public string? UDF1 { get; set; }
        public string? UDF2 { get; set; }
        public string? UDF3 { get; set; }
        public string? UDF4 { get; set; }
        public string? BitmapId { get; set; }
        public int? ColorId { get; set; }
        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
        /// <summary>
        /// Defaults to an empty array, so a Dto built without surcharges reports none instead of
        /// null.
        /// </summary>
        public IEnumerable<MaterialGroupSurchargeDto> Surcharges { get; set; } = Array.Empty<MaterialGroupSurchargeDto>();
    }
}
