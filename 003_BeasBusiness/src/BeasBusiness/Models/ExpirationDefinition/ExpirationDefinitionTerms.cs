/*
 * An immutable record of the period parts and the end-of-month flag as a string.
 */
namespace BeasBusiness.Models.ExpirationDefinition
{
    internal sealed record ExpirationDefinitionTerms(int? Days, int? Months, int? Years, string EndOfTheMonth);
}
