namespace BeasBusiness.Models.ProductionRequest;

/// <summary>
/// Body of bundle / transfer / split. Ids is the request(s) being edited.
/// Shape is the create shape for every new order produced.
/// </summary>
public class ProductionRequestWorkOrdersRequestDto
{
    /// <summary>
    /// Not initialised; a body that omits Ids or Shape leaves them null, so callers must check
    /// before use.
    /// </summary>
    public IReadOnlyList<int> Ids { get; set; }
    public ProductionRequestShape Shape { get; set; }
}
