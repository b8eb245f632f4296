/*
 * Maps the OCRG table to a read-only entity that pairs a short GroupCode key with its GroupName.
 * It is registered as permission resource card-groups.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BusinessPartner;

[PermissionResource("card-groups", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
[Table("OCRG")]
[PrimaryKey(nameof(GroupCode))]
internal class CardGroupDB
{
    /// <summary>
    /// This short key has the same type as BusinessPartnerDB.GroupCode.
    /// </summary>
    [Key]
    [Column("GroupCode")]
    public required short GroupCode { get; set; }

    [Column("GroupName")]
    [StringLength(100)]
    public string GroupName { get; set; } = null!;
}
