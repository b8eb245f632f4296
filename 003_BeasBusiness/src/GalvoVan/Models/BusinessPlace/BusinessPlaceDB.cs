/*
 * Maps branches from OBPL as the read-only 'business-places' resource, exposing BPLId and BPLName
 * as BranchId and BranchName; BeasBusinessPlaceDB uses the same key column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BusinessPlace;

[Table("OBPL")]
[PrimaryKey(nameof(BranchId))]
[PermissionResource("business-places", Category = "Master Data",
    Module = "SAP Lookups", ReadOnly = true)]
internal class BusinessPlaceDB
{
    [Key]
    [Column("BPLId")]
    public int BranchId { get; set; }

    [Column("BPLName")]
    [StringLength(200)]
    public string? BranchName { get; set; }
}
