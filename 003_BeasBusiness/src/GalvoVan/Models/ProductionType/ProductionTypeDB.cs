using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.ProductionType;

/// <summary>
/// Code is the key and is capped by CodeMaxLength; the valuation, second valuation, price method
/// and posting type columns only hold codes that ProductionTypeDomain accepts or that were already
/// stored.
/// </summary>
[PermissionResource("production-types", Category = "Production", Module = "Master Data")]
[Auditable("ProductionType", Category = "Production")]
[Table("BEAS_FTTYP")]
[PrimaryKey(nameof(Code))]
internal class ProductionTypeDB
{
	// Primary key — nvarchar(20)
	internal const int CodeMaxLength = 20;
	/// <summary>
	/// Other code can reuse CodeMaxLength, so a change here must match the FTTYP column width.
	/// </summary>
	[Key, Column("FTTYP"), StringLength(CodeMaxLength)]
	public required string Code { get; set; }

	// nvarchar(100)
	[Column("DESCRIPTION_ID"), StringLength(100)]
	public required string Description { get; set; }

	// int
	[Column("TIMECALCULATE")]
	public int? TimeCalculate { get; set; }

	// int: 1 = locked
	[Column("SPERREN")]
	public int? Locked { get; set; }

	// int: overhead costs flag
	[Column("GEMEINKOSTEN")]
	public int? OverheadCosts { get; set; }

	// int: WIP differences flag
	[Column("WIPDIFF")]
	public int? WipDiff { get; set; }

	// int: planning flag
	[Column("PLANNINGORDER")]
	public int? PlanningOrder { get; set; }

	// nvarchar(50): close-marker image name
	[Column("BITMAPCLOSE"), StringLength(50)]
	public string? BitmapClose { get; set; }

	// nvarchar(50): lock-marker image name
	[Column("BITMAPLOCK"), StringLength(50)]
	public string? BitmapLock { get; set; }

	// int: color identifier
	[Column("COLORNR")]
	public int? ColorNumber { get; set; }

	// int: 1 = hidden
	[Column("UNVISIBLE")]
	public int? Invisible { get; set; }

	// int: edit in work order flag
	[Column("EDITINWO")]
	public int? EditInWorkOrder { get; set; }

	// int: project order flag
	[Column("PROJECTORDER")]
	public int? ProjectOrder { get; set; }

	// Production valuation — nvarchar(2)
	[Column("FERT_BBEWERTUNG"), StringLength(2)]
	public string? ProductionValuation { get; set; }

	// Second valuation — nvarchar(2)
	[Column("FERT_BBEWERTUNG2"), StringLength(2)]
	public string? ProductionValuation2 { get; set; }

	// Posting price method — nvarchar(2)
	[Column("MW_ZUBUCHEN_PRICE_E"), StringLength(2)]
	public string? PostingPriceMethod { get; set; }

	// int: expand all flag
	[Column("EXPANDALL")]
	public int? ExpandAll { get; set; }

	// int: post-in price flag
	[Column("POSTIN_PRICE")]
	public int? PostInPrice { get; set; }

	// int: choose batch number manually
	[Column("POSTIN_BATCHMANUALLY")]
	public int? PostInBatchManually { get; set; }

	// Finished-goods posting type — nvarchar(1)
	[Column("FERT_BUCHUNG_TYP"), StringLength(1)]
	public string? ProductionPostingType { get; set; }

	// nvarchar(100): freely usable text fields
	[Column("UDF1"), StringLength(100)]
	public string? UDF1 { get; set; }

	/// <summary>
	/// UDF2 to UDF4 follow the same nvarchar(100) rule as UDF1.
	/// </summary>
	[Column("UDF2"), StringLength(100)]
	public string? UDF2 { get; set; }

	[Column("UDF3"), StringLength(100)]
	public string? UDF3 { get; set; }

	[Column("UDF4"), StringLength(100)]
	public string? UDF4 { get; set; }

	// int
	[Column("CanCreateForLockedVersion")]
	public int? CanCreateForLockedVersion { get; set; }

	// Record metadata — datetime / nvarchar(25)
	[Column("ERFTSTAMP")]
	public DateTime? CreatedTimestamp { get; set; }

	/// <summary>
	/// User names are capped at 25 characters; a longer value fails the length check.
	/// </summary>
	[Column("ERFUSER"), StringLength(25)]
	public string? CreatedUser { get; set; }

	[Column("ANDTSTAMP")]
	public DateTime? ModifiedTimestamp { get; set; }

	[Column("ANDUSER"), StringLength(25)]
	public string? ModifiedUser { get; set; }
}
