/*
 * Loads a calculation schema by code and turns it into UI-facing values: option flags, titles of
 * the user formula columns, and the automatic/actual-price template. Only LoadAsync touches the
 * database. The other methods accept a null schema and then return defaults. TemplateUnlessSent
 * takes the result of Template and lets values sent by the client override it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.CalculationSchema;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.Precalculation;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

/// <summary>
/// Схема калькуляции и ее чтение для UI.
/// </summary>
internal static class PrecalculationSchemaHeader
{
    /// <summary>Точный код.</summary>
    public static async Task<CalculationSchemaDB?> LoadAsync(BeasDbContext db, string schemaId,
        CancellationToken ct = default)
    {
        // Пустой код - из системной настройки kalk_schema, иначе Std.
        var code = schemaId?.Trim() ?? string.Empty;
        if (code.Length == 0)
        {
            // Only the global row counts, meaning the one whose trimmed user is blank; both sides
            // are trimmed before comparing.
            var fromSetting = await db.BeasSysSetup.AsNoTracking()
                .Where(s => s.User.Trim() == "" && s.VariableId.Trim() == "kalk_schema")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);
            code = fromSetting?.Trim() ?? string.Empty;
        }

        if (code.Length == 0)
        {
            code = "Std";
        }

        // Returns null when no schema has the resolved code; there is no further fallback, so
        // callers get null even after the Std default.
        return await db.CalculationSchemas.AsNoTracking().FirstOrDefaultAsync(x => x.Code == code, ct);
    }

    public static PrecalculationSchemaFlagsDto Flags(CalculationSchemaDB? schema)
    {
        // Both flags must be 1: CalculateSubassembly = 0 with SchemaBySubassembly = 1 still yields
        // false.
        var bySubassembly = schema != null
            && schema.CalculateSubassembly.GetValueOrDefault() == 1
            && schema.SchemaBySubassembly.GetValueOrDefault() == 1;
        return new PrecalculationSchemaFlagsDto
        {
            LockChange = schema != null && schema.LockChange.GetValueOrDefault() == 1,
            DisableSchemaView = schema != null && schema.DisableSchemaView.GetValueOrDefault() == 1,
            NoBestOffers = schema != null && schema.NoBestOffers.GetValueOrDefault() == 1,
            CalculateSubassembly = schema != null && schema.CalculateSubassembly.GetValueOrDefault() == 1,
            SchemaBySubassembly = bySubassembly,
        };
    }

    /// <summary>
    /// View заголовок колонки user_form_<i>N</i>, пустые выкинуты.
    /// </summary>
    public static List<PrecalculationUserFormulaTitleDto> UserFormulaTitles(CalculationSchemaDB? schema)
    {
        var list = new List<PrecalculationUserFormulaTitleDto>();
        if (schema == null)
        {
            return list;
        }

        // Index keeps the formula's position, so skipped blank texts leave gaps; for example, only
        // formulas 1 and 3 filled gives indices 1 and 3.
        for (var i = 1; i <= CalculationSchemaDomain.UserFormulaCount; i++)
        {
            var text = CalculationSchemaMapper.ReadUserFormula(schema, i).Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                continue;
            }

            list.Add(new PrecalculationUserFormulaTitleDto { Index = i, Text = text.Trim() });
        }

        return list;
    }

    /// <summary>
    /// Шаблон схемы: automatic и фактические цены. Без схемы - automatic без фактических цен.
    /// </summary>
    public static (bool Automatic, bool ActualPrice) Template(CalculationSchemaDB? schema)
    {
        // With a null schema the lifted comparison null == 1 is false, so actual price is off.
        var actualPrice = schema?.UseActualPrice.GetValueOrDefault() == 1;
        var calculateAutomatic = schema == null
                                 || PrecalculationDomain.IsAutomatic(schema.CalculateAutomatic, schema.UseActualPrice);
        // Actual prices exclude automatic: UseActualPrice = 1 forces Automatic to false whatever
        // IsAutomatic says.
        return (!actualPrice && calculateAutomatic, actualPrice);
    }

    /// <summary>
    /// Отправленные значения важнее шаблона; отправлена только цена - automatic остаётся пустым.
    /// </summary>
    public static (bool? Automatic, bool ActualPrice) TemplateUnlessSent(
        (bool Automatic, bool ActualPrice) template,
        bool? sentCalculateAutomatic, bool? sentActualPrice)
    {
        // Sent automatic true and nothing else gives (true, false). Sent price true only gives
        // (null, true). Nothing sent gives the template pair.
        var actualPrice = sentActualPrice ?? (!(sentCalculateAutomatic ?? false) && template.ActualPrice);
        var automatic = sentCalculateAutomatic ?? (sentActualPrice == null ? template.Automatic : null);
        return (automatic, actualPrice);
    }
}
