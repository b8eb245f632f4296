/*
 * Maps OITB item groups keyed by a short group code, with the group name and two account codes.
 * Access is checked under the 'items' resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ItemGroup;

[Table("OITB")]
[PrimaryKey(nameof(GroupCode))]
[NoPermissionResource("Covered by 'items'")]
internal class ItemGroupDB
{
    [Key, Column("ItmsGrpCod")]
    public short GroupCode { get; set; }

    [Column("ItmsGrpNam"), StringLength(100)]
    public string? GroupName { get; set; }

    /// <summary>
    /// The account codes carry no length limit.
    /// </summary>
    [Column("WipAcct")]
    public string? WipAccount { get; set; }

    [Column("WipVarAcct")]
    public string? WipVarianceAccount { get; set; }
}
