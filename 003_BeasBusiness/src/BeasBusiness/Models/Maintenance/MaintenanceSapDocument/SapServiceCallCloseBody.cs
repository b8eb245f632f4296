using System.Text.Json.Serialization;

namespace BeasBusiness.Models.Maintenance.MaintenanceSapDocument
{
    /// <summary>
    /// Request body for closing an SAP service call.
    /// </summary>
    internal sealed record SapServiceCallCloseBody(int Status, string Resolution);
}
