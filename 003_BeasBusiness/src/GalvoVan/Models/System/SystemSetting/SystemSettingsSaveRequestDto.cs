/*
 * Shapes a save request: a non-empty list of settings, each with an identifier of 1 to 50
 * characters.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.System.SystemSetting;

public class SystemSettingWriteDto
{
    [Required, StringLength(50, MinimumLength = 1)]
    public required string VariableId { get; set; }

    /// <summary>
    /// AllowEmptyStrings lets an empty string pass Required, so a setting can be saved as empty, up
    /// to 1000 characters, while null is still rejected.
    /// </summary>
    [Required(AllowEmptyStrings = true), StringLength(1000)]
    public required string Value { get; set; }
}

public class SystemSettingsSaveRequestDto
{
    [Required, MinLength(1)]
    public required List<SystemSettingWriteDto> Settings { get; set; }
}
