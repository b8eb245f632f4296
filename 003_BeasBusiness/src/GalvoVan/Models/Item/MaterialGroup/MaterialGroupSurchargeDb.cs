/*
 * Maps BEAS_MATGRP_ZUSCHLAG, the per-group surcharge rows, for Entity Framework Core. The
 * composite key of group code, schema id and entry number lets one material group hold several
 * rows per schema, told apart by EntryNumber. Rows are audited, and access is checked through the
 * parent's "material-groups" resource rather than through a resource of their own.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Item.MaterialGroup;

[Table("BEAS_MATGRP_ZUSCHLAG")]
[PrimaryKey(nameof(MaterialGroupCode), nameof(SchemaId), nameof(EntryNumber))]
[Auditable("MaterialGroupSurcharge", Category = "MasterData")]
[NoPermissionResource("Covered by 'material-groups'")]
internal class MaterialGroupSurchargeDB
{
    [Column("GRUPPE")]
    [StringLength(20)]
    public required string MaterialGroupCode { get; set; }

    [Column("SCHEMA_ID")]
    [StringLength(20)]
    public required string SchemaId { get; set; }

    /// <summary>
    /// This field is not nullable, so a row built without setting it gets entry number 0, and that
    /// 0 still takes part in the key.
    /// </summary>
    [Column("BUCHNR_ID")]
    public int EntryNumber { get; set; }

    [Column("GEKOZUSCHLAGVK")]
    public decimal? FullCostsSurchargePercent { get; set; }

    [Column("GRENZKOSTEN_PZ")]
    public decimal? MarginalCostsPercent { get; set; }

    [Column("VOLLKOSTEN_PZ")]
    public decimal? FullCostsPercent { get; set; }

    [Column("MARKTKST_PZ")]
    public decimal? MarketCostsPercent { get; set; }

    [Column("GRENZKOSTEN_WERT")]
    public decimal? MarginalCostsValue { get; set; }

    [Column("VOLLKOSTEN_WERT")]
    public decimal? FullCostsValue { get; set; }

    [Column("ACCOUNT_VK")]
    [StringLength(15)]
    public string? FullCostsAccount { get; set; }

    [Column("ACCOUNT_GK")]
    [StringLength(15)]
    public string? MarginalCostsAccount { get; set; }

    [Column("ACCOUNT_F")]
    [StringLength(15)]
    public string? AccountF { get; set; }

    /// <summary>
    /// The null! initializer only satisfies nullable analysis; the property stays null at runtime
    /// unless Entity Framework loads the parent or fixes it up.
    /// </summary>
    [ForeignKey(nameof(MaterialGroupCode))]
    public virtual MaterialGroupDB MaterialGroup { get; set; } = null!;
}
