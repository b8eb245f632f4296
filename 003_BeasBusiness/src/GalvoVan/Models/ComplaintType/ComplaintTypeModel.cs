/*
 * Maps complaint type master data in BEAS_RECLAMATION_MD_TYP, keyed by Code, auditable, and
 * guarded by the complaint-types permission resource. It mirrors the complaint origin model,
 * except that the code column TYP_ID allows 20 characters instead of 25. The domain object
 * validates the code, the description and at least one usage flag, and throws one combined
 * ValidationException.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ComplaintType;

[Table("BEAS_RECLAMATION_MD_TYP")]
[PrimaryKey(nameof(Code))]
[Auditable("ComplaintType", Category = "Complaint")]
[PermissionResource("complaint-types", Category = "Complaint", Module = "Master Data")]
internal class ComplaintTypeDB
{
    [Column("TYP_ID")]
    [StringLength(20)]
    public required string Code { get; set; }

    [Column("SHORTDESCRIPTION")]
    [StringLength(100)]
    public string? Description { get; set; }

    /// <summary>
    /// Stored as a nullable int; the domain object exposes it as a bool.
    /// </summary>
    [Column("FORSALE")]
    public int? ForSales { get; set; }

    [Column("FORBUY")]
    public int? ForPurchase { get; set; }

    [Column("FORWORKORDER")]
    public int? ForInternal { get; set; }

    /// <summary>Creation timestamp.</summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    /// <summary>Last-modified timestamp.</summary>
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}

internal class ComplaintTypeDomain
{
    public required string Code { get; set; }
    public string? Description { get; set; }
    public bool ForSales { get; set; }
    public bool ForPurchase { get; set; }
    public bool ForInternal { get; set; }

    /// <summary>
    /// For example, Code "ABC", Description null and all flags false yields "Description is
    /// required. At least one of Sales, Purchase or Internal must be set."
    /// </summary>
    public void Validate()
    {
        var msg = new List<string>();

        if (string.IsNullOrWhiteSpace(Code)) msg.Add("Code is required.");
        // A 20-character code passes and a 21-character one fails, matching StringLength(20) on
        // TYP_ID.
        if (Code != null && Code.Length > 20) msg.Add("Code must not exceed 20 characters.");

        if (string.IsNullOrWhiteSpace(Description)) msg.Add("Description is required.");
        if (Description != null && Description.Length > 100) msg.Add("Description must not exceed 100 characters.");

        if (!ForSales && !ForPurchase && !ForInternal)
            msg.Add("At least one of Sales, Purchase or Internal must be set.");

        if (msg.Count > 0) throw new ValidationException(string.Join(" ", msg));
    }
}
