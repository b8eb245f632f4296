/*
 * Maps a calculation script database row to its DTO, copying only the script ID and description,
 * as a query-translatable expression.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.CalculationScript;

namespace BeasBusiness.Mappings.Entities.CalculationScript;

internal static class CalculationScriptMapper
{
    public static readonly Expression<Func<CalculationScriptDB, CalculationScriptDto>> FromDbToDto =
        db => new()
        {
            ScriptId = db.ScriptId,
            Description = db.Description
        };
}
