using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Maintenance.MaintenanceSapDocument
{
    /// <summary>
    /// Request body for closing an SAP activity.
    /// </summary>
    internal sealed record SapActivityCloseBody(string Closed);
}
