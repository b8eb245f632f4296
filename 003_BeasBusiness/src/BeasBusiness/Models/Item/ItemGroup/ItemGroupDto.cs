/*
 * Group lookup for callers: a required short Code and an optional Name.
 */
namespace BeasBusiness.Models.Item.ItemGroup;

public class ItemGroupDto
{
    public required short Code { get; set; }

    public string? Name { get; set; }
}
