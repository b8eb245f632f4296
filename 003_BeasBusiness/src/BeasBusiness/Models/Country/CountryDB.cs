/*
 * Maps the OCRY country table as a read-only lookup excluded from auditing, keyed by a code of at
 * most three characters. The DTO drops the IsEC flag and keeps only the code and the name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Country;

[Table("OCRY")]
[PrimaryKey(nameof(Code))]
[PermissionResource("countries", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
[NotAuditable("Reference table — read-only country lookup")]
internal class CountryDB
{
    [Key]
    [Column("Code")]
    [StringLength(3)]
    public required string Code { get; set; }

    [Column("Name")]
    [StringLength(100)]
    public string? Name { get; set; }

    /// <summary>
    /// IsEu holds the flag as a one-character string rather than a bool.
    /// </summary>
    [Column("IsEC")]
    [StringLength(1)]
    public string? IsEu { get; set; }
}

public class CountryDto
{
    public required string Code { get; set; }
    public string? Name { get; set; }
}
