using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Account;

/// <summary>
/// Minimal EF projection of SAP B1's OACT used only to surface the U_beas_wip
/// UDF for each account code.
/// </summary>
[NoPermissionResource("Read-only GL account WIP flag")]
[NotAuditable("Read-only projection of OACT — GlAccountDB owns the account lookup")]
internal class GlAccountWipFlagDB
{
    /// <summary>
    /// No key is declared, so this type can only be read, not tracked for updates.
    /// </summary>
    [Column("AcctCode"), StringLength(15)]
    public string? AcctCode { get; set; }

    /// <summary>
    /// The WIP user field is a single character, and null where the field is unset.
    /// </summary>
    [Column("U_beas_wip"), StringLength(1)]
    public string? Flag { get; set; }
}
