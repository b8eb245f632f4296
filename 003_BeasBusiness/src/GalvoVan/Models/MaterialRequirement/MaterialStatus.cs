namespace BeasBusiness.Models.MaterialRequirement;

/// <summary>
/// Whether a work order material requirement is fulfilled (<c>BeasOkay</c>).
/// A closed BeasBusiness.Enums.enum would not accept the raw SAP code `"N"` here, so the
/// stored value is translated by range in BeasBusiness.Mappings.MaterialRequirementMapper
/// instead.
/// </summary>
public enum MaterialStatus
{
    /// <summary>Material is covered — no action needed.</summary>
    Ok = 0,

    /// <summary>Material is not covered.</summary>
    NotOk = 1,
}
