/*
 * Maps the company settings table OADM and the version table CINF as keyless EF Core entities, so
 * they can be queried but not tracked or saved. Both carry NoPermissionResource with a stated
 * reason. Many OADM flags are one-character strings. ContinuousInventory offers two readings of
 * the ContInvnt flag that disagree on anything other than Y or N, and CompanyInfoDto exposes two
 * booleans.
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
    /// <summary>Main currency.</summary>
    [Column("MainCurncy")]
    public string? MainCurrency { get; set; }

    [Column("GLMethod")]
    public string? SetGlAccountsBy { get; set; }

    /// <summary>
    /// Kept as a raw one-character string; turning it into a boolean is left to the
    /// ContinuousInventory helpers.
    /// </summary>
    [Column("ContInvnt")]
    [StringLength(1)]
    public string? ContinuousInventory { get; set; }

    /// <summary>Use WIP for Production.</summary>
    [Column("UseProdWip")]
    [StringLength(1)]
    public string? UseProdWip { get; set; }

    /// <summary>Account segment separator.</summary>
    [Column("ActSep")]
    [StringLength(1)]
    public string? AccountSeparator { get; set; }

    /// <summary>Default Weight Unit.</summary>
    [Column("DefWeightU")]
    public short? DefaultWeightUnit { get; set; }

    /// <summary>Addresses from Warehouse on Delivery/Receipt.</summary>
    [Column("AdrsFromWH")]
    [StringLength(1)]
    public string? AddressFromWarehouse { get; set; }

    /// <summary>Support Multiple Branches.</summary>
    [Column("MltpBrnchs")]
    [StringLength(1)]
    public string? MultipleBranches { get; set; }

    /// <summary>Default Batch Status.</summary>
    [Column("BtchStatus")]
    [StringLength(1)]
    public string? DefaultBatchStatus { get; set; }

    /// <summary>Total/Rate/Sum/Price decimal places.</summary>
    [Column("SumDec")]
    public short? AmountDecimals { get; set; }
}

public class CompanyInfoDto
{
    public bool ContinuousInventory { get; set; }

    public bool PerpetualInventory { get; set; }
}

/// <summary>
/// Keyless like CompanyInfoDB; the only column is a nullable int.
/// </summary>
[Keyless]
[Table("CINF")]
[NoPermissionResource("SAP company version; read-only system data")]
internal class CompanyVersionDB
{
    [Column("Version")]
    public int? Version { get; set; }
}

/// <summary>
/// The comparisons are ordinal and case-sensitive after Trim. For null, null?.Trim() is null, so
/// IsOn is true and IsExactlyYes is false. For " N ", both are false. For "n" or an empty string,
/// IsOn is true and IsExactlyYes is false.
/// </summary>
internal static class ContinuousInventory
{
    /// <summary>True unless ContInvnt is exactly N.</summary>
    public static bool IsOn(string? contInvnt) => contInvnt?.Trim() != "N";

    /// <summary>True only when ContInvnt is exactly Y.</summary>
    public static bool IsExactlyYes(string? contInvnt) => contInvnt?.Trim() == "Y";
}
