/*
 * Public-facing shape of an operation type, matching OperationTypeDB field for field except that
 * the option columns appear as bool? instead of int?.
 */
namespace BeasBusiness.Models.Item.OperationType;

public class OperationTypeDto
{
    public required string Code { get; set; }

    public int? InternalId { get; set; }

    public string? Description { get; set; }

    public string? BitmapId { get; set; }

    public int? ColorId { get; set; }

    public int? ExternalId { get; set; }

    /// <summary>
    /// Being nullable keeps three states apart for each option: set, cleared, or not given.
    /// </summary>
    public bool? CreateServiceOrder { get; set; }

    public bool? CreatePurchaseOrder { get; set; }

    public bool? CreateTime { get; set; }

    public bool? CreateCosts { get; set; }

    public bool? CreateStep { get; set; }

    public bool? WithoutTime { get; set; }

    public bool? Milestone { get; set; }

    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
