namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Reads the BEAS item parameters table (<c>X_Parameter</c>).
/// </summary>
public interface IItemParametersRepository
{
    /// <summary>
    /// Which of the given item codes have at least one BEAS parameter carrying a value.
    /// Read-only — shared by the GS1 QualityAssurance verification block and the AI
    /// completion gate, which check the same thing against the same table.
    /// </summary>
    Task<HashSet<string>> GetItemCodesWithParametersAsync(IReadOnlyCollection<string> itemCodes);
}
