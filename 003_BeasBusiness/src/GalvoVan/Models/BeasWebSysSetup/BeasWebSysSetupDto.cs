/*
 * Carries web client settings outward, exposing only TablePageSize as an integer.
 */
namespace BeasBusiness.Models.BeasWebSysSetup;

public class BeasWebSysSetupDto
{
	public int TablePageSize { get; set; }
}
