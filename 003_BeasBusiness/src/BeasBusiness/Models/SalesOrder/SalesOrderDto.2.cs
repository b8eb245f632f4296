using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.SalesOrder;

/// <summary>
/// Public DTO for Sales Order summary data (without line details)
/// </summary>
public class SalesOrderDto
{
    /// <summary>
    /// Summary fields only; line data comes from SalesOrderLineDB keyed on DocEntry.
    /// </summary>
    public int DocEntry { get; set; }
    public int DocNum { get; set; }
    /// <summary>
    /// Not initialised, so it is null until it is assigned even though it is declared non-nullable.
    /// </summary>
    public string CardCode { get; set; }
    public string? CardName { get; set; }
    public DateTime? DocDate { get; set; }
    public DateTime? DocDueDate { get; set; }
    public string? DocStatus { get; set; }
}
