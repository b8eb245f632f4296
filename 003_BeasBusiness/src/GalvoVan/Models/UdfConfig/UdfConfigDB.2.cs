/*
 * Maps one row per entity and field name to stored display settings for that field; the composite
 * key of EntityName and FieldName allows at most one row for each pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.UdfConfig
{
  /// <summary>
  /// UDF metadata configuration stored in BEASWEB_UDF_CONFIG.
  /// Platform Admin can override default labels, visibility, and editability.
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
    /// Visible, VisibleInEditView and Editable are plain ints rather than bools, matching the
    /// stored column type.
    /// </summary>
    [Column("VISIBLE")]
    public int Visible { get; set; }

    [Column("VISIBLEEDIT")]
    public int VisibleInEditView { get; set; }

    [Column("EDITABLE")]
    public int Editable { get; set; }

    /// <summary>
    /// A new instance gets DataType "text" unless it is set explicitly.
    /// </summary>
    [Column("DATATYPE")]
    [StringLength(20)]
    public string DataType { get; set; } = "text";
  }
}
