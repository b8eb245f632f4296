/*
 * Maps card groups from OCRG as the read-only 'card-groups' resource, keyed by a short GroupCode
 * of the same type as BusinessPartnerDB.GroupCode.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BusinessPartner;

[Table("OCRG")]
[PrimaryKey(nameof(GroupCode))]
[PermissionResource("card-groups", Category = "Master Data",
    Module = "SAP Lookups", ReadOnly = true)]
internal class CardGroupDB
{
    [Key]
    [Column("GroupCode")]
    public required short GroupCode { get; set; }

    [Column("GroupName")]
    [StringLength(100)]
    public string? GroupName { get; set; }
}
