/*
 * Maps the OBPL table to a read-only entity holding a branch id and name. It is registered as
 * business-places, the resource named in the reason string on BeasBusinessPlaceDB.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BusinessPlace;

[PermissionResource("business-places", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
[Table("OBPL")]
[PrimaryKey(nameof(BranchId))]
internal class BusinessPlaceDB
{
    [Key]
    [Column("BPLId")]
    public int BranchId { get; set; }

    /// <summary>
    /// BranchName maps to BPLName and is required by EF because the string is non-nullable.
    /// </summary>
    [Column("BPLName")]
    [StringLength(200)]
    public string BranchName { get; set; } = null!;
}
