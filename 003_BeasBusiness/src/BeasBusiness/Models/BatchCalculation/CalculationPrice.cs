/*
 * Maps one row of calculated item prices from the BEAS_OITM_CALCPRICE table through Entity
 * Framework Core, and defines a public DTO with the same fields. Each cost category comes as a
 * pair of marginal-cost and full-cost columns, suffixed _MC and _FC. The pairs cover material,
 * labour, production, cost of sales, net price, gross price, two surcharges and ten generic
 * values. The entity links to its batch calculation header through HeaderId and the Header
 * navigation. The DTO drops that navigation and adds two fields the table does not hold.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.BatchCalculation
{
    /// <summary>
    /// Nr alone is the primary key. The NotAuditable and NoPermissionResource attributes carry
    /// their reasons as strings, and the class is internal, so only CalculationPriceDto leaves this
    /// assembly.
    /// </summary>
    [Table("BEAS_OITM_CALCPRICE")]
    [PrimaryKey("Nr")]
    [NotAuditable("Read-only calculated price result; written by the BEAS calculation engine, not this service")]
    [NoPermissionResource("Covered by 'batch-calculations'")]
    internal class CalculationPriceDB
    {
        /// <summary>
        /// Column names differ from property names in case and language, so every property keeps an
        /// explicit Column attribute; renaming a property leaves the mapping intact only while that
        /// attribute stays.
        /// </summary>
        [Column("NR")]
        public int Nr { get; set; }
        [Column("HEADER_ID")]
        public int? HeaderId { get; set; }
        [Column("CALCDATE")]
        public DateTime? CalculationDate { get; set; }
        /// <summary>
        /// StringLength sets the maximum length EF Core uses for the column and for validation, and
        /// the limits vary per column: 20 here, 50 for ItemCode and 200 for ItemName.
        /// </summary>
        [Column("SCHEMA_ID"), StringLength(20)]
        public string? SchemaId { get; set; }
        [Column("ItemCode"), StringLength(50)]
        public string? ItemCode { get; set; }
        [Column("WhsCode"), StringLength(20)]
        public string? WarehouseCode { get; set; }
        [Column("ItemName"), StringLength(200)]
        public string? ItemName { get; set; }
        [Column("SHORTDESCRIPTION"), StringLength(200)]
        public string? ShortDescription { get; set; }
        [Column("VRI")]
        public int? Vri { get; set; }
        [Column("VERSIONID"), StringLength(20)]
        public string? VersionId { get; set; }
        [Column("StlItemCode"), StringLength(60)]
        public string? BomItemCode { get; set; }
        [Column("RoutingId"), StringLength(60)]
        public string? RoutingId { get; set; }
        /// <summary>
        /// Type and PriceList are capped at one and two characters, so longer values do not fit
        /// these columns.
        /// </summary>
        [Column("TYP"), StringLength(1)]
        public string? Type { get; set; }
        [Column("DESCRIPTION"), StringLength(100)]
        public string? Description { get; set; }
        [Column("PriceList"), StringLength(2)]
        public string? PriceList { get; set; }
        /// <summary>
        /// From here on each cost comes twice: the _MC column maps to a MarginalCost property and
        /// the _FC column to a FullCost property. All of them are nullable decimals, so an absent
        /// value is null rather than 0.
        /// </summary>
        [Column("MATERIAL_MC")]
        public decimal? MaterialMarginalCost { get; set; }
        [Column("MATERIAL_FC")]
        public decimal? MaterialFullCost { get; set; }
        [Column("LABOUR_MC")]
        public decimal? LabourMarginalCost { get; set; }
        [Column("LABOUR_FC")]
        public decimal? LabourFullCost { get; set; }
        [Column("PRODUCTION_MC")]
        public decimal? ProductionMarginalCost { get; set; }
        [Column("PRODUCTION_FC")]
        public decimal? ProductionFullCost { get; set; }
        [Column("COSTOFSALES_MC")]
        public decimal? CostOfSalesMarginalCost { get; set; }
        [Column("COSTOFSALES_FC")]
        public decimal? CostOfSalesFullCost { get; set; }
        [Column("NETPRICE_MC")]
        public decimal? NetPriceMarginalCost { get; set; }
        [Column("NETPRICE_FC")]
        public decimal? NetPriceFullCost { get; set; }
        [Column("GROSSPRICE_MC")]
        public decimal? GrossPriceMarginalCost { get; set; }
        [Column("GROSSPRICE_FC")]
        public decimal? GrossPriceFullCost { get; set; }
        [Column("MATERIALZUSCHLAG_MC")]
        public decimal? MaterialSurchargeMarginalCost { get; set; }
        [Column("MATERIALZUSCHLAG_FC")]
        public decimal? MaterialSurchargeFullCost { get; set; }
        [Column("FERTIGUNGZUSCHLAG_MC")]
        public decimal? ProductionSurchargeMarginalCost { get; set; }
        [Column("FERTIGUNGZUSCHLAG_FC")]
        public decimal? ProductionSurchargeFullCost { get; set; }
        /// <summary>
        /// VALUE1 to VALUE10 follow the same marginal and full pairing, giving twenty generic value
        /// columns that carry no further meaning in this class.
        /// </summary>
        [Column("VALUE1_MC")]
        public decimal? Value1MarginalCost { get; set; }
        [Column("VALUE1_FC")]
        public decimal? Value1FullCost { get; set; }
        [Column("VALUE2_MC")]
        public decimal? Value2MarginalCost { get; set; }
        [Column("VALUE2_FC")]
        public decimal? Value2FullCost { get; set; }
        [Column("VALUE3_MC")]
        public decimal? Value3MarginalCost { get; set; }
        [Column("VALUE3_FC")]
        public decimal? Value3FullCost { get; set; }
        [Column("VALUE4_MC")]
        public decimal? Value4MarginalCost { get; set; }
        [Column("VALUE4_FC")]
        public decimal? Value4FullCost { get; set; }
        [Column("VALUE5_MC")]
        public decimal? Value5MarginalCost { get; set; }
        [Column("VALUE5_FC")]
        public decimal? Value5FullCost { get; set; }
        [Column("VALUE6_MC")]
        public decimal? Value6MarginalCost { get; set; }
        [Column("VALUE6_FC")]
        public decimal? Value6FullCost { get; set; }
        [Column("VALUE7_MC")]
        public decimal? Value7MarginalCost { get; set; }
        [Column("VALUE7_FC")]
        public decimal? Value7FullCost { get; set; }
        [Column("VALUE8_MC")]
        public decimal? Value8MarginalCost { get; set; }
        [Column("VALUE8_FC")]
        public decimal? Value8FullCost { get; set; }
        [Column("VALUE9_MC")]
        public decimal? Value9MarginalCost { get; set; }
        [Column("VALUE9_FC")]
        public decimal? Value9FullCost { get; set; }
        [Column("VALUE10_MC")]
        public decimal? Value10MarginalCost { get; set; }
        [Column("VALUE10_FC")]
        public decimal? Value10FullCost { get; set; }
        /// <summary>
        /// Version is an int column, separate from the string VersionId above.
        /// </summary>
        [Column("Version")]
        public int? Version { get; set; }
        [Column("CALCNR_ID")]
        public int? CalculationNumberId { get; set; }

        /// <summary>
        /// This is a nullable navigation to the header row. Because HeaderId is named after it, EF
        /// Core's conventions take HeaderId as its foreign key, and the nullable HeaderId makes the
        /// link optional. The virtual modifier lets lazy-loading proxies override the navigation
        /// where they are enabled.
        /// </summary>
        public virtual BatchCalculationHeaderDB? Header { get; set; }

        /// <summary>
        /// The creation and change stamps are nullable, and both user names are capped at 25
        /// characters.
        /// </summary>
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }
        [Column("ERFUSER"), StringLength(25)]
        public string? CreatedUser { get; set; }
        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }
        [Column("ANDUSER"), StringLength(25)]
        public string? ModifiedUser { get; set; }
    }

    /// <summary>
    /// Public counterpart of CalculationPriceDB with the same names and types, minus the Header
    /// navigation. A member-by-member copy from the entity therefore fills everything except
    /// BatchCalculationId and OneLevel.
    /// </summary>
    public class CalculationPriceDto
    {
        public int Nr { get; set; }
        public int? HeaderId { get; set; }
        public DateTime? CalculationDate { get; set; }
        public string? SchemaId { get; set; }
        public string? ItemCode { get; set; }
        public string? WarehouseCode { get; set; }
        public string? ItemName { get; set; }
        public string? ShortDescription { get; set; }
        public int? Vri { get; set; }
        public string? VersionId { get; set; }
        public string? BomItemCode { get; set; }
        public string? RoutingId { get; set; }
        public string? Type { get; set; }
        public string? Description { get; set; }
        public string? PriceList { get; set; }
        public decimal? MaterialMarginalCost { get; set; }
        public decimal? MaterialFullCost { get; set; }
        public decimal? LabourMarginalCost { get; set; }
        public decimal? LabourFullCost { get; set; }
        public decimal? ProductionMarginalCost { get; set; }
        public decimal? ProductionFullCost { get; set; }
        public decimal? CostOfSalesMarginalCost { get; set; }
        public decimal? CostOfSalesFullCost { get; set; }
        public decimal? NetPriceMarginalCost { get; set; }
        public decimal? NetPriceFullCost { get; set; }
        public decimal? GrossPriceMarginalCost { get; set; }
        public decimal? GrossPriceFullCost { get; set; }
        public decimal? MaterialSurchargeMarginalCost { get; set; }
        public decimal? MaterialSurchargeFullCost { get; set; }
        public decimal? ProductionSurchargeMarginalCost { get; set; }
        public decimal? ProductionSurchargeFullCost { get; set; }
        public decimal? Value1MarginalCost { get; set; }
        public decimal? Value1FullCost { get; set; }
        public decimal? Value2MarginalCost { get; set; }
        public decimal? Value2FullCost { get; set; }
        public decimal? Value3MarginalCost { get; set; }
        public decimal? Value3FullCost { get; set; }
        public decimal? Value4MarginalCost { get; set; }
        public decimal? Value4FullCost { get; set; }
        public decimal? Value5MarginalCost { get; set; }
        public decimal? Value5FullCost { get; set; }
        public decimal? Value6MarginalCost { get; set; }
        public decimal? Value6FullCost { get; set; }
        public decimal? Value7MarginalCost { get; set; }
        public decimal? Value7FullCost { get; set; }
        public decimal? Value8MarginalCost { get; set; }
        public decimal? Value8FullCost { get; set; }
        public decimal? Value9MarginalCost { get; set; }
        public decimal? Value9FullCost { get; set; }
        public decimal? Value10MarginalCost { get; set; }
        public decimal? Value10FullCost { get; set; }
        public int? Version { get; set; }
        public int? CalculationNumberId { get; set; }
        /// <summary>
        /// BatchCalculationId and OneLevel have no column in CalculationPriceDB, so when a DTO is
        /// filled only from the entity they stay null and false.
        /// </summary>
        public int? BatchCalculationId { get; set; }
        public bool OneLevel { get; set; }

        public DateTime? CreatedTimestamp { get; set; }
        public string? CreatedUser { get; set; }
        public DateTime? ModifiedTimestamp { get; set; }
        public string? ModifiedUser { get; set; }
    }
}
