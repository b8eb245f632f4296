/*
 * Maps the quality control group table to an entity and pairs it with an input model that checks
 * field lengths and with a transfer shape that adds audit stamps. The input model's limits of 20,
 * 255 and 50 characters match the column lengths on the entity, so input that passes Validate fits
 * those columns. Nullable checks are off for this file, so the compiler does not check strings for
 * null; the required keyword only forces Code to be set in object initializers.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

#nullable disable
namespace BeasBusiness.Models.QcGroup;

[Table("BEAS_QSGROUP")]
[PrimaryKey(nameof(Code))]
[Auditable("QcGroup", Category = "QualityControl")]
[PermissionResource("qc-groups", Category = "Quality Control", Module = "Master Data")]
internal class QcGroupDB
{
    [Column("GROUP_ID")]
    [StringLength(20)]
    public required string Code { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string Description { get; set; }

    [Column("BITMAP")]
    [StringLength(50)]
    public string Bitmap { get; set; }

    [Column("COLORID")]
    public int? ColorId { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string ModifiedUser { get; set; }
}

internal class QcGroupDomain
{
    public required string Code { get; set; }
    public string Description { get; set; }
    public string Bitmap { get; set; }
    public int? ColorId { get; set; }

    /// <summary>
    /// Collects every failing rule instead of stopping at the first, then throws one
    /// ValidationException whose message joins all of them with spaces; returns normally when every
    /// check passes.
    /// </summary>
    public void Validate()
    {
        List<string> errors = new List<string>();
        if (string.IsNullOrWhiteSpace(Code))
        {
            errors.Add("Code is required.");
        }

        // The null guard is needed because a null Code has already failed the check above. A
        // whitespace-only Code of 21 or more characters reports both errors.
        if (Code != null && Code.Length > 20)
        {
            errors.Add("Code must not exceed 20 characters.");
        }

        if (Description != null && Description.Length > 255)
        {
            errors.Add("Description must not exceed 255 characters.");
        }

        if (Bitmap != null && Bitmap.Length > 50)
        {
            errors.Add("Bitmap must not exceed 50 characters.");
        }

        if (errors.Count > 0)
        {
            throw new System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", errors));
        }
    }
}

public class QcGroupDto
{
    public required string Code { get; set; }
    public string Description { get; set; }
    public string Bitmap { get; set; }
    public int? ColorId { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string ModifiedUser { get; set; }
}
