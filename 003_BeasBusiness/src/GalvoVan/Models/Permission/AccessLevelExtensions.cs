/*
 * Maps AccessLevel to and from the single-letter codes F, R and N used in permission rows and
 * DTOs, and compares two levels by their enum values.
 */
namespace BeasBusiness.Models.Permission
{
    /// <summary>
    /// Single-character persistence codes for access levels.
    /// </summary>
    public static class AccessLevelExtensions
    {
        public static string ToCode(this AccessLevel level) => level switch
        {
            AccessLevel.None => "N",
            AccessLevel.Read => "R",
            AccessLevel.FullControl => "F",
            _ => "N"
        };

        /// <summary>
        /// The match is case-sensitive, so null, "f" and any unknown code all read as None.
        /// </summary>
        public static AccessLevel ParseCode(string? code) => code switch
        {
            "F" => AccessLevel.FullControl,
            "R" => AccessLevel.Read,
            "N" => AccessLevel.None,
            _ => AccessLevel.None
        };

        public static bool Satisfies(this AccessLevel actual, AccessLevel required)
            => actual >= required;
    }
}
