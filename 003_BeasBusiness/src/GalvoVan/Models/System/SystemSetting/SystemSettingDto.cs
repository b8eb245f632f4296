/*
 * Carries one system setting's identifier and its value, which may be null.
 */
namespace BeasBusiness.Models.System.SystemSetting;

public class SystemSettingDto
{
    public required string VariableId {get; set;}
    public string? Value {get; set;}
}
