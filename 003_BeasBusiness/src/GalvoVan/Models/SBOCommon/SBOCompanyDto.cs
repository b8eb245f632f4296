/*
 * Public wire shape carrying the same four company registry fields.
 */
namespace BeasBusiness.Models.SBOCommon;

public class SBOCompanyDto
{
    public required string Database { get; set; }
    public string? Company { get; set; }
    public string? Version { get; set; }
    public required string Owner { get; set; }
}
