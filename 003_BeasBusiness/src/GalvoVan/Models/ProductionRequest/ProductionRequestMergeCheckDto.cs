namespace BeasBusiness.Models.ProductionRequest;

/// <summary>
/// Result of a merge-compatibility check for two or more selected production
/// request candidates. Allowed means the merge rules accept the candidate set;
/// AssemblyItem carries the parent item. On a rejection Allowed is false and
/// Message explains it.
/// </summary>
public class ProductionRequestMergeCheckDto
{
    /// <summary>
    /// False on any rejection; read AssemblyItem only when this is true.
    /// </summary>
    public bool Allowed { get; set; }
    public string? AssemblyItem { get; set; }
    public string? Message { get; set; }
}
