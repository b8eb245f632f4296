using System.Collections.Generic;

namespace BeasBusiness.Models.Permission
{
    /// <summary>
    /// Levels carries persistence codes rather than enum values, so the frontend reads the same
    /// "F"/"R"/"N" strings that are stored.
    /// </summary>
    public class EffectivePermissionsDto
    {
        /// <summary>True for superusers.</summary>
        public bool IsSuperuser { get; set; }

        /// <summary>
        /// Resource code → access level code ("F"/"R"/"N").
        /// </summary>
        public Dictionary<string, string> Levels { get; set; } = new();
    }
}
