/*
 * Maps the SAP company table OADM as a keyless entity exposing the main currency, the G/L account
 * setting and the continuous-inventory flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.CompanyInfo;

[Keyless]
[Table("OADM")]
[NoPermissionResource("SAP company info; read-only system data")]
internal class CompanyInfoDB
{
    [Column("MainCurncy")]
    public string? MainCurrency { get; set; }

    [Column("GLMethod")]
    public string? SetGlAccountsBy { get; set; }

    /// <summary>
    /// This is a one-character flag. ContinuousInventory.IsOn treats any value other than a trimmed
    /// "N", null included, as on.
    /// </summary>
    [Column("ContInvnt")]
    [StringLength(1)]
    public string? ContinuousInventory { get; set; }
}
