using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Validation;

/// <summary>
/// Allowlist for Beas codes and identifiers: values must not contain tab, =,&lt;&gt;'"&amp;ß or backtick.
/// Null and empty values are always valid; mandatory enforcement stays with [Required].
/// </summary>
public static class BeasIdentifier
{
    /// <summary>
    /// Negated character class with the * quantifier, so an empty string matches and passes; any
    /// one listed character anywhere rejects the whole value.
    /// </summary>
    public const string Pattern = @"^[^\t=,<>'""&ß`]*$";
    /// <summary>
    /// {0} is filled with the field name by ErrorMessageFor.
    /// </summary>
    public const string ErrorMessageFormat = "{0} must not contain tab, = , < > ' \" & ß or backtick";

    /// <summary>
    /// One shared compiled instance is reused for every check.
    /// </summary>
    private static readonly global::System.Text.RegularExpressions.Regex AllowedCharacters =
        new(Pattern, global::System.Text.RegularExpressions.RegexOptions.Compiled);

    /// <summary>
    /// Null passes here without a regex call; required checks live elsewhere.
    /// </summary>
    public static bool IsValid(string? value) => value is null || AllowedCharacters.IsMatch(value);

    public static string ErrorMessageFor(string fieldName) => string.Format(ErrorMessageFormat, fieldName);
}

/// <summary>
/// Marks a property as a Beas code / identifier, so incoming values must not contain
/// tab, = , &lt; &gt; ' " &amp; ß or backtick. Null and empty values are always valid;
/// combine with [Required] when the property is mandatory.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
public sealed class BeasIdentifierAttribute : RegularExpressionAttribute
{
    /// <summary>
    /// RegularExpressionAttribute treats null and empty as valid, in line with IsValid.
    /// </summary>
    public BeasIdentifierAttribute() : base(BeasIdentifier.Pattern)
    {
        // The {0} placeholder is filled with the display name of the property by the validation
        // framework.
        ErrorMessage = BeasIdentifier.ErrorMessageFormat;
    }
}
