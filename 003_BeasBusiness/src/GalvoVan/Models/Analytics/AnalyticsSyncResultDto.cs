/*
 * Totals from one sync pass: tenants, days and errors sent, tenants without a customer identifier,
 * failed tenants, and the last error.
 */
namespace BeasBusiness.Models.Analytics;

public class AnalyticsSyncResultDto
{
    public int TenantsSent { get; set; }
    public int DaysSent { get; set; }
    public int ErrorsSent { get; set; }
    public int TenantsWithoutCustomerIdentifier { get; set; }
    public int TenantsFailed { get; set; }
    public string? LastError { get; set; }
}
