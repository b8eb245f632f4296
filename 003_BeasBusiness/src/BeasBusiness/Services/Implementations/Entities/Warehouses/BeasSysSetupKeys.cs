namespace BeasBusiness.Services.Implementations.Entities.Warehouses;

/// <summary>
/// Variable ids of BEAS_SYSSETUP rows that the warehouse service reads (written from its callers).
/// </summary>
internal static class BeasSysSetupKeys
{
    /// <summary>Rows of this variable, keyed by warehouse code in the user column, name extra G/L accounts of the warehouse.</summary>
    public const string GlAccToFertSerProtVariableId = "GlAccToFertSerProt";
}
