namespace BeasBusiness.Models.ProductionRequest;

/// <summary>
/// Result of a bundle / transfer / split. Created names every new order with the
/// request ids it covers; Failed names the request whose run was rejected, or is
/// null.
/// </summary>
public class ProductionRequestWorkOrdersResultDto
{
    /// <summary>
    /// Created can hold entries even when Failed is set, because orders made before the rejected
    /// run are still reported.
    /// </summary>
    public List<ProductionRequestWorkOrderDto> Created { get; set; } = new();
    public ProductionRequestFailureDto? Failed { get; set; }
}

public class ProductionRequestWorkOrderDto
{
    public int DocEntry { get; set; }
    public string? DocNum { get; set; }
    /// <summary>
    /// One order may cover several requests after a bundle, hence a list.
    /// </summary>
    public List<int> RequestIds { get; set; } = new();
}

public class ProductionRequestFailureDto
{
    public int RequestId { get; set; }
    /// <summary>
    /// Required, so every failure always carries a message.
    /// </summary>
    public required string Message { get; set; }
}
