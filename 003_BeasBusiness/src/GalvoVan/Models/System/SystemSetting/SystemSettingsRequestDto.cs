using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.System.SystemSetting;

public class SystemSettingsRequestDto
{
    /// <summary>
    /// At least one variable id must be requested.
    /// </summary>
    [Required, MinLength(1)]
    public required List<string> VariableIds { get; set; }

    /// <summary>
    /// User-scoped reads fall back to the company-wide value when no
    /// per-user row exists.
    /// </summary>
    public string? User { get; set; }
}
