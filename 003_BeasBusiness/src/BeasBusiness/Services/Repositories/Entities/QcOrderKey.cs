namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Identity of one ordered inspection.
/// </summary>
public sealed record QcOrderKey(string ChargeId, int DocumentNumber, string NodeId);
