/*
 * Maps complaint origin master data in BEAS_RECLAMATION_MD_CAUSER, keyed by Code and marked
 * auditable under the complaint-origins permission resource. The entity stores the three usage
 * flags as nullable ints, while the domain object uses bools. Validate checks code and description
 * limits that match the column lengths and requires at least one usage flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.ComplaintOrigin;

[Table("BEAS_RECLAMATION_MD_CAUSER")]
[PrimaryKey(nameof(Code))]
[Auditable("ComplaintOrigin", Category = "Complaint")]
[PermissionResource("complaint-origins", Category = "Complaint", Module = "Master Data")]
internal class ComplaintOriginDB
{
    [Column("CAUSER_ID")]
    [StringLength(25)]
    public required string Code { get; set; }

    [Column("SHORTDESCRIPTION")]
    [StringLength(100)]
    public string? Description { get; set; }

    /// <summary>
    /// Nullable int flag; this class does not show how it relates to the domain's bool.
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

internal class ComplaintOriginDomain
{
    public required string Code { get; set; }
    public string? Description { get; set; }
    public bool ForSales { get; set; }
    public bool ForPurchase { get; set; }
    public bool ForInternal { get; set; }

    /// <summary>
    /// All failures are joined into one exception message rather than stopping at the first.
    /// </summary>
    public void Validate()
    {
        var msg = new List<string>();

        // The required keyword only forces Code to be assigned when the object is created; an
        // empty or blank string still reaches this check.
        if (string.IsNullOrWhiteSpace(Code)) msg.Add("Code is required.");
        if (Code != null && Code.Length > 25) msg.Add("Code must not exceed 25 characters.");

        if (string.IsNullOrWhiteSpace(Description)) msg.Add("Description is required.");
        if (Description != null && Description.Length > 100) msg.Add("Description must not exceed 100 characters.");

        // At least one flag must be set. If all three are false, this message is added even when
        // Code and Description are valid.
        if (!ForSales && !ForPurchase && !ForInternal)
            msg.Add("At least one of Sales, Purchase or Internal must be set.");

        if (msg.Count > 0) throw new ValidationException(string.Join(" ", msg));
    }
}
