using System;

namespace BeasBusiness.Models.Permission
{
    /// <summary>
    /// Explicitly marks a class as intentionally not governed by a permission
    /// resource. Requires a reason.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class NoPermissionResourceAttribute : Attribute
    {
        /// <summary>Why this class intentionally skips permission checks.</summary>
        public string Reason { get; }

        /// <summary>
        /// Optional: the <c>[PermissionResource]</c> that already covers this class.
        /// </summary>
        public string? CoveredBy { get; init; }

        /// <summary>
        /// A null reason is rejected, so every exemption carries an explanation.
        /// </summary>
        public NoPermissionResourceAttribute(string reason)
        {
            Reason = reason ?? throw new ArgumentNullException(nameof(reason));
        }
    }
}
