namespace BeasBusiness.Models.CompanyInfo;

public class CompanyInfoDto
{
    // wartość "N" -> false, każda inna (także null) -> true
    public bool ContinuousInventory { get; set; }
}

internal static class ContinuousInventory
{
    /// <summary>
    /// The comparison is case-sensitive and trims first: " N" gives false, and "n" gives true.
    /// </summary>
    public static bool IsOn(string? contInvnt) => contInvnt?.Trim() != "N";
}
