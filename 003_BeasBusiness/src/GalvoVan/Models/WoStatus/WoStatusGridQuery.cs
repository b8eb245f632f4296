using BeasBusiness.Others.Shared;
using Microsoft.AspNetCore.Mvc;

namespace BeasBusiness.Models.WoStatus;

/// <summary>
/// Query model for the Work Order Status endpoint, extending the common
/// <see cref="GridQuery"/> pipeline with WO-specific search parameters.
/// </summary>
public class WoStatusGridQuery : GridQuery
{
    /// <summary>
    /// Optional sales order number.
    /// </summary>
    public int? SoNumber { get; set; }

    /// <summary>
    /// Optional row number within the sales order.
    /// </summary>
    public int? SalesOrderLine { get; set; }

    /// <summary>
    /// Optional Business Partner Card Code.
    /// </summary>
    public string? CardCode { get; set; }

    /// <summary>
    /// Optional sales order document entry.
    /// </summary>
    public int? SoDocEntry { get; set; }

    /// <summary>
    /// Optional base document type.
    /// </summary>
    public string? BaseType { get; set; }

    /// <summary>
    /// Open/closed status filter; <c>true</c> by default.
    /// </summary>
    public bool OnlyOpen { get; set; } = true;
}
