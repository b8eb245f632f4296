/*
 * Holds a company's required database name plus optional name and version.
 */
namespace BeasBusiness.Models.SBOCommon;

public class SBOCompanyDto
{
	required public string Database { get; set; }
	public string? Company { get; set; }
	public string? Version { get; set; }
}
