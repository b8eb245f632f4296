/*
 * Maps one row of the UDF display settings table to an Entity Framework Core entity. The composite
 * key on EntityName and FieldName allows at most one settings row per field of an entity. The
 * row's label, visibility, edit flags and data type are the values that UdfConfigDto carries to
 * callers.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.UdfConfig;

/// <summary>
/// Backing row of the BEASWEB_UDF_CONFIG table: one record per (entity, UDF column) pair,
/// describing how that UDF is displayed.
/// </summary>
[Table("BEASWEB_UDF_CONFIG")]
[PrimaryKey(nameof(EntityName), nameof(FieldName))]
[NotAuditable("UDF metadata configuration (display labels, visibility)")]
[NoPermissionResource("Covered by 'admin.udf-config'")]
internal class UdfConfigDB
{
    [Column("ENTITYNAME")]
    [StringLength(50)]
    public required string EntityName { get; set; }

    [Column("FIELDNAME")]
    [StringLength(20)]
    public required string FieldName { get; set; }

    [Column("LABEL")]
    [StringLength(100)]
    public string? Label { get; set; }

    /// <summary>
    /// Visible, VisibleInEditView and Editable are stored as int columns, not bool, and the entity
    /// puts no range on them.
    /// </summary>
    [Column("VISIBLE")]
    public int Visible { get; set; }

    [Column("VISIBLEEDIT")]
    public int VisibleInEditView { get; set; }

    [Column("EDITABLE")]
    public int Editable { get; set; }

    /// <summary>
    /// New instances created in code start with "text"; a row read from the table replaces it with
    /// the stored value.
    /// </summary>
    [Column("DATATYPE")]
    [StringLength(20)]
    public string DataType { get; set; } = "text";
}
