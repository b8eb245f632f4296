/*
 * Describes a resource for the cockpit with its status, capacity and a summary of its work orders.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Cockpit;

public class ResourceDto
{
    public string Id { get; set; } = string.Empty;
    public string? Description { get; set; }

    /// <summary>
    /// Not mapped to a column. ResourceWOsTotalDto and ResourceWOsResultDto both carry ResourceId,
    /// so their rows can be matched to a resource to supply this count and the operation labels in
    /// Results.
    /// </summary>
    [NotMapped]
    public ResourceWOsDto WorkOrders { get; set; } = new ResourceWOsDto();

    public string Status { get; set; } = string.Empty;

    public string Capacity { get; set; } = string.Empty;
}

public class ResourceWOsDto
{
    public int Total { get; set; }
    public List<string> Results { get; set; } = [];
}

public class ResourceWOsTotalDto
{
    public string? ResourceId { get; set; }
    public int Total { get; set; }
}

public class ResourceWOsResultDto
{
    public string? ResourceId { get; set; }
    public string OperationLabel { get; set; } = string.Empty;
}
