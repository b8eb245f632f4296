/*
 * Reads configurator definitions and per-work-order data from the database and turns them into
 * read-only snapshots for the configurator. LoadDefinitionsAsync needs no filter and copies the
 * formula, formula variable, body variable, origin and variant parameter tables into a
 * CaftDefinitionSet. LoadDataSourceAsync collects the item codes tied to one work order, plus
 * extra codes from the caller, and builds case-insensitive lookups of item data, position
 * parameters, item parameters and entered variables for a CaftDataSource. All queries run with
 * AsNoTracking, so the context does not track the loaded entities.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Configurator.ConfiguratorFormulaVariable;
using BeasBusiness.Models.Configurator.ConfiguratorVariable;
using BeasBusiness.Models.Configurator.ConfiguratorVariableOrigin;
using BeasBusiness.Models.Configurator.ConfiguratorVariantParameter;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.Configurator
{
    /// <summary>
    /// Loads the configurator's definitions (formulas, formula variables,
    /// body variables, variable origins and variant parameters) from the
    /// database into a detached <see cref="CaftDefinitionSet"/> snapshot.
    /// </summary>
    internal static class CaftDataLoader
    {
        /// <summary>Loads the filter-free configurator definition tables.</summary>
        internal static async Task<CaftDefinitionSet> LoadDefinitionsAsync(BeasDbContext beasContext,
            CancellationToken ct)
        {
            // A null formula definition becomes an empty expression, and a null column length
            // falls back to 6 decimals.
            var formulas = await beasContext.ConfiguratorFormulas.AsNoTracking()
                .Select(f => new CaftFormulaDefinition
                {
                    Name = f.Formula,
                    Expression = f.FormulaDefinition ?? string.Empty,
                    ColumnType = f.ColumnType,
                    Decimals = f.ColumnLength ?? 6
                })
                .ToListAsync(ct);

            // Rows are sorted by formula, then SortId, then variable name, so each formula's
            // variables stay in this order in the list of pairs built below.
            var variables = await beasContext.ConfiguratorFormulaVariables.AsNoTracking()
                .OrderBy(v => v.Formula)
                .ThenBy(v => v.SortId)
                .ThenBy(v => v.Variable)
                .ToListAsync(ct);

            // Body variables are loaded whole and mapped in memory below with the same defaults as
            // the formula variables.
            var bodyParams = await beasContext.ConfiguratorVariables.AsNoTracking().ToListAsync(ct);

            var origins = await beasContext.ConfiguratorVariableOrigins.AsNoTracking()
                .Select(o => new CaftOriginDefinition
                {
                    Name = o.OriginName,
                    Kind = o.OriginKind,
                    Value = o.OriginValue,
                    Script = o.OriginScript
                })
                .ToListAsync(ct);

            // Only variant, parameter and content are fetched, and they are passed on as tuples.
            var bodyVariants = await beasContext.ConfiguratorVariantParameters.AsNoTracking()
                .Select(p => new { p.Variant, p.Parameter, p.Content })
                .ToListAsync(ct);

            // Each formula variable is paired with its formula name, so a formula can find its own
            // variables in the flat list.
            return new CaftDefinitionSet(
                formulas,
                variables.Select(v => (v.Formula, new CaftVariableDefinition
                {
                    Name = v.Variable,
                    Description = v.Description,
                    OriginType = v.OriginType,
                    OriginName = v.OriginName,
                    Unit = v.Unit,
                    ColumnType = v.ColumnType,
                    Decimals = v.ColumnLength ?? 6,
                    AlwaysAsk = IsYes(v.AlwaysAsk),
                    Choices = v.Choices,
                    Validity = v.Validity
                })).ToList(),
                bodyParams.Select(v => new CaftVariableDefinition
                {
                    Name = v.Variable,
                    Description = v.Description,
                    OriginType = v.OriginType,
                    OriginName = v.OriginName,
                    Unit = v.Unit,
                    ColumnType = v.ColumnType,
                    Decimals = v.ColumnLength ?? 6,
                    AlwaysAsk = IsYes(v.AlwaysAsk),
                    Choices = v.Choices,
                    Validity = v.Validity
                }).ToList(),
                origins,
                bodyVariants.Select(p => (p.Variant, p.Parameter, p.Content)).ToList());
        }

        /// <summary>
        /// Loads the item master data, position parameters, item parameters
        /// and entered configurator variables of the given work order.
        /// </summary>
        internal static async Task<ICaftDataSource> LoadDataSourceAsync(BeasDbContext beasContext, int docEntry,
            IReadOnlyCollection<string> additionalItemCodes, CancellationToken ct)
        {
            // the work order's material item codes, its positions' item codes
            // and the additionally requested item codes
            var itemCodes = await beasContext.WorkOrderMaterials.AsNoTracking()
                .Where(m => m.DocEntry == docEntry && m.ItemCode != null)
                .Select(m => m.ItemCode)
                .Distinct()
                .ToListAsync(ct);

            // Position item codes are collected the same way as the material codes: rows with null
            // codes are skipped and duplicates are removed in the database.
            var positionItemCodes = await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(p => p.DocEntry == docEntry && p.ItemCode != null)
                .Select(p => p.ItemCode)
                .Distinct()
                .ToListAsync(ct);

            // This Distinct uses the default string comparer, which is case-sensitive. For
            // example, "A1" and "a1" both remain here and only meet in the case-insensitive
            // dictionary below.
            itemCodes = itemCodes
                .Concat(positionItemCodes)
                .Concat(additionalItemCodes)
                .Distinct()
                .ToList();

            // EF Core turns Contains over the in-memory list into a membership filter, so only
            // items named by the merged codes are read.
            var items = await beasContext.Items.AsNoTracking()
                .Where(i => itemCodes.Contains(i.ItemCode))
                .Select(i => new CaftItemSnapshot
                {
                    ItemCode = i.ItemCode,
                    ItemName = i.ItemName,
                    InventoryUoM = i.InventoryUoMCode,
                    ProductionUoM = i.ProductionUoM,
                    RawMaterialCode = i.RawMaterialCode,
                    DrawingNumber = i.DrawingNumber,
                    VersionCode = i.IVersionCode,
                    Length = i.PurchaseLength,
                    Width = i.PurchaseWidth,
                    Height = i.PurchaseHeight
                })
                .ToListAsync(ct);

            // Codes are trimmed and compared ignoring case, and the first snapshot per key wins.
            // For example, "A1 " and "a1" collapse to the key "A1" if "A1 " comes first.
            var itemsByCode = items
                .GroupBy(i => i.ItemCode.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            // Only the columns needed for the key and its value are fetched for this work order.
            var bodyParams = await beasContext.WorkOrderPositionParameters.AsNoTracking()
                .Where(p => p.DocEntry == docEntry)
                .Select(p => new { p.DocEntry, p.LineNumber, p.Parameter, p.Contents })
                .ToListAsync(ct);

            // Several rows with the same key, compared ignoring case, keep only the first returned
            // row's contents, so ToDictionary never meets a duplicate key.
            var bodyParamsDict = bodyParams
                .GroupBy(p => CaftDataSource.ParameterKey(p.DocEntry, p.LineNumber, p.Parameter),
                    StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Contents, StringComparer.OrdinalIgnoreCase);

            // the item master parameters of the collected items
            var itemParams = await beasContext.ItemParameters.AsNoTracking()
                .Where(p => itemCodes.Contains(p.ItemCode))
                .Select(p => new { p.ItemCode, p.Parameter, p.Contents })
                .ToListAsync(ct);

            // Item parameters are keyed by item and parameter through ItemParameterKey, and
            // duplicates are handled the same way, keeping the first row's contents.
            var itemParamsDict = itemParams
                .GroupBy(p => CaftDataSource.ItemParameterKey(p.ItemCode, p.Parameter),
                    StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Contents, StringComparer.OrdinalIgnoreCase);

            // Entered configurator variables are read per position, with VariableId in the place
            // that the parameter name takes for position parameters.
            var bodyVars = await beasContext.WorkOrderConfigVarEntries.AsNoTracking()
                .Where(v => v.DocEntry == docEntry)
                .Select(v => new { v.DocEntry, v.LineNumber, v.VariableId, v.Entry })
                .ToListAsync(ct);

            // The same ParameterKey builds this key as for position parameters, so both
            // dictionaries are looked up by document, line and name.
            var bodyVarsDict = bodyVars
                .GroupBy(v => CaftDataSource.ParameterKey(v.DocEntry, v.LineNumber, v.VariableId),
                    StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Entry, StringComparer.OrdinalIgnoreCase);

            // The four dictionaries are passed in this fixed order: items, position parameters,
            // item parameters, entered variables.
            return new CaftDataSource(itemsByCode, bodyParamsDict, itemParamsDict, bodyVarsDict);
        }

        /// <summary>
        /// Null counts as empty, and the flag is trimmed and compared with "J" ignoring case, so "
        /// j " gives true while null or "N" gives false.
        /// </summary>
        private static bool IsYes(string? flag) =>
            string.Equals((flag ?? string.Empty).Trim(), "J", StringComparison.OrdinalIgnoreCase);
    }
}
