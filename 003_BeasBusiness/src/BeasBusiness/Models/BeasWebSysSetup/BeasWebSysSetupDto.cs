/*
 * Carries one integer setting, TablePageSize, which is zero when it is not set.
 */
namespace BeasBusiness.Models.BeasWebSysSetup;

public class BeasWebSysSetupDto {

    public int TablePageSize { get; set; }

}
