/*
 * Maps BEASWEB_GRID_VIEW rows to an EF Core entity keyed by the string Id. The five identity and
 * ownership fields are C# required members, so any object initializer creating a row must set
 * them. StateJson has no StringLength, so its size is bounded only by the column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.GridView;

[Table("BEASWEB_GRID_VIEW")]
[PrimaryKey(nameof(Id))]
[NotAuditable("Grid view definitions (per-user UI preferences)")]
[PermissionResource("grid-shared-views", Category = "Personalization", Module = "Lists",
    Description = "Create and manage shared grid views (visible to all users)")]
internal class GridViewDB
{
    [Column("ID")]
    [StringLength(36)]
    public required string Id { get; set; }

    [Column("TABLEID")]
    [StringLength(100)]
    public required string TableId { get; set; }

    [Column("NAME")]
    [StringLength(100)]
    public required string Name { get; set; }

    [Column("OWNERCODE")]
    [StringLength(50)]
    public required string OwnerCode { get; set; }

    [Column("VISIBILITY")]
    [StringLength(20)]
    public required string Visibility { get; set; }

    /// <summary>
    /// This is nullable in the table, while GridViewDto.StateJson defaults to an empty string.
    /// </summary>
    [Column("STATEJSON")]
    public string? StateJson { get; set; }

    [Column("CREATED")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("MODIFIED")]
    public DateTime? ModifiedTimestamp { get; set; }
}
