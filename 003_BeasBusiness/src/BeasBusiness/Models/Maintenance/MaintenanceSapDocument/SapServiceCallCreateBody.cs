using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Maintenance.MaintenanceSapDocument
{
    /// <summary>
    /// Request body for SAP's <c>POST /ServiceCalls</c>.
    /// </summary>
    internal sealed record SapServiceCallCreateBody(string CustomerCode, string Subject);
}
