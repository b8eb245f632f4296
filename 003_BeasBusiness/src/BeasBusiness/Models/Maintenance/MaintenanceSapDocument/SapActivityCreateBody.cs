using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Maintenance.MaintenanceSapDocument
{
    /// <summary>
    /// Request body for SAP's <c>POST /Activities</c>.
    /// </summary>
    internal sealed record SapActivityCreateBody(string CardCode, string Details);
}
