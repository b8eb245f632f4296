/*
 * Projects language database rows into lookup DTOs as an expression, trimming the identifier and
 * copying the description unchanged.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Language;

namespace BeasBusiness.Mappings.Entities.Language;

internal static class LanguageMapper
{
    public static readonly Expression<Func<LanguageDB, LanguageLookupDto>> FromDbToDto =
        db => new LanguageLookupDto
        {
            SprId = db.SprId.Trim(),
            Description = db.Description
        };
}
