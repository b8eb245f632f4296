using System.Linq;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Views;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Models.ProductCostingAnalysis;
using BeasBusiness.Others.PostCalculation;
using BeasBusiness.Others.PostCalculation.Engine;
using BeasBusiness.Others.Scripting;
using BeasBusiness.Others.Shared.Translation;
using BeasBusiness.Mappings.Entities.ProductCostingAnalysis;
using PriceListDto = BeasBusiness.Models.Item.PriceList.PriceListDto;
using BeasBusiness.Others.Exceptions;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BeasBusiness.Services.Implementations.Views.ProductCostingAnalyses
{
    /// <summary>
    /// Product costing and valuation. The service loads the order context, positions,
    /// price lists and the system parameters and then delegates the valuation run to the
    /// <see cref="GalsalorEngine"/>.
    /// </summary>
    public class ProductCostingAnalysesService : IProductCostingAnalysesRepository
    {
        private readonly BeasDbContext beasContext;
        private readonly ISystemSettingsRepository settings;
        private readonly IDesktopDictionaryProvider? dictionary;
        private readonly IHttpContextAccessor? httpContextAccessor;
        private readonly ILogger<ProductCostingAnalysesService>? logger;

        public ProductCostingAnalysesService(
            BeasDbContext beasContext,
            ISystemSettingsRepository settings,
            IDesktopDictionaryProvider? dictionary = null,
            IHttpContextAccessor? httpContextAccessor = null,
            ILogger<ProductCostingAnalysesService>? logger = null)
        {
            this.beasContext = beasContext;
            this.settings = settings;
            this.dictionary = dictionary;
            this.httpContextAccessor = httpContextAccessor;
            this.logger = logger;
        }

        /// <summary>
        /// Application defaults for the selection screen: all positions of the order, the valuation
        /// switch from galsalor_bewertung ("B" default), the order switch from galsalor_bestellung_bewerten
        /// ("J" default), the period of the last ten years up to today, all price lists for the
        /// valuation rate selection, and the material-purchase switch from nakamatplan ("J").
        /// </summary>
        public async Task<ProductCostingAnalysisDefaultsDto?> GetDefaultsAsync(int docEntry, CancellationToken ct = default)
        {
            // Take(1) into a list, not FirstOrDefault, so a work order whose SalesOrder is null is
            // still told apart from a missing work order: an empty list means no order row exists.
            List<string?> sale = await beasContext.WorkOrders.AsNoTracking()
                .Where(w => w.DocEntry == docEntry)
                .Select(w => w.SalesOrder)
                .Take(1)
                .ToListAsync(ct);
            // The existence check runs before the position and price list queries, so an unknown
            // docEntry fails without loading anything else.
            if (sale.Count == 0)
                throw new EntityNotFoundException("WORK_ORDER", docEntry);

            List<ProductCostingAnalysisPositionSchemaDto>? positions = await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(p => p.DocEntry == docEntry)
                .OrderBy(p => p.LineNumber)
                .Select(p => new ProductCostingAnalysisPositionSchemaDto
                {
                    LineNumber = p.LineNumber,
                    SchemaId = p.SchemaId
                })
                .ToListAsync(ct);

            List<PriceListDto> priceLists = await beasContext.PriceLists.AsNoTracking()
                .OrderBy(p => p.ListNum)
                .Select(p => new PriceListDto
                {
                    ListNum = p.ListNum,
                    ListName = p.ListName
                })
                .ToListAsync(ct);

            IReadOnlyDictionary<string, string?> map = await settings.GetMapAsync(["galsalor_bewertung", "galsalor_bestellung_bewerten", "nakamatplan"]);
            // Unset or blank settings become empty strings, so each default below is decided by an
            // empty check and not by null.
            string valuation = (map.GetValueOrDefault("galsalor_bewertung") ?? "").Trim();
            // Upper-cased so "j", "J" and "Y" all switch order valuation on; a blank value also
            // counts as on, so only an explicit other value turns it off.
            string orders = (map.GetValueOrDefault("galsalor_bestellung_bewerten") ?? "").Trim().ToUpperInvariant();
            // nakamatplan = material at planned cost ("J")
            string materialPlanned = (map.GetValueOrDefault("nakamatplan") ?? "").Trim().ToUpperInvariant();

            // DateTime.Today is read twice; a call across midnight can give From and To based on
            // different days.
            return new ProductCostingAnalysisDefaultsDto
            {
                DocEntry = docEntry,
                Type = "A",
                Valuation = valuation == "" ? "B" : valuation,
                From = DateTime.Today.AddDays(-3650),
                To = DateTime.Today,
                IncludeOrders = orders == "" || orders == "J" || orders == "Y",
                MaterialAtPlannedCost = materialPlanned == "J",
                LineNumbers = positions.Select(p => p.LineNumber).ToList(),
                PositionSchemas = positions,
                Order = sale[0],
                PriceLists = priceLists
            };
        }

        public async Task<ProductCostingAnalysisDto> CalculateAsync(ProductCostingAnalysisRequestDto request, CancellationToken ct = default)
        {
            // Validation of the caller's request happens before any data is touched.
            await GalsalorRequestRules.EnsureRunnableAsync(beasContext, request, ct);

            GalsalorParameters parameters = ProductCostingAnalysisMapper.ToParameters(request, save: false, null!);
            GalsalorStore store = new GalsalorStore(beasContext, settings);
            // A null result from the store means the work order vanished between validation and
            // loading, and it is reported the same way as an unknown docEntry.
            GalsalorData data = await store.LoadAsync(
                parameters.DocEntry,
                parameters.CostRate,
                parameters.PeriodStart,
                parameters.PeriodEnd,
                ct)
                ?? throw new EntityNotFoundException("WORK_ORDER", parameters.DocEntry);

            // LineNumber 0 means the whole order; any other value must match a loaded position,
            // otherwise the run would valuate nothing and return an empty result instead of an
            // error.
            if (parameters.LineNumber != 0 && data.Positions.All(p => p.LineNumber != parameters.LineNumber))
                throw new EntityNotFoundException("WORK_ORDER_POSITION", parameters.DocEntry, parameters.LineNumber);

            // the valuation engine runs rule scripts for the calling user and the UI language
            data.ScriptHost = new BeasScriptHost(
                httpContextAccessor?.HttpContext?.User.FindFirst("UserCode")?.Value,
                DesktopLanguageMap.FromCulture(global::System.Globalization.CultureInfo.CurrentUICulture),
                logger);
            // ..and texts/captions in the user interface language
            data.Translate = dictionary is null ? null : await dictionary.ForUserInterfaceAsync(ct);

            // Master data lookups of the engine; they also collect missing exchange rates.
            var lookups = new GalsalorLookups(beasContext, settings, data.ContinuousInventory, data.DirectRate);
            try
            {
                // The lookups instance is shared with the engine, so MissingRates is filled only
                // after RunAsync has completed and must be read afterwards.
                ProductCostingAnalysisDto result = ProductCostingAnalysisMapper.FromResult(
                    await new GalsalorEngine(data, parameters, lookups).RunAsync(ct), parameters);
                // Sorted by currency and then date, so the reported list has a stable order
                // whatever order the engine looked the rates up in.
                result.MissingExchangeRates = lookups.MissingRates
                    .OrderBy(rate => rate.Currency).ThenBy(rate => rate.Date)
                    .Select(rate => new ProductCostingAnalysisMissingRateDto { Currency = rate.Currency, Date = rate.Date })
                    .ToList();
                return result;
            }
            // unsupported engine combinations become a business rule error
            catch (GalsalorUnsupportedException ex)
            {
                // Only GalsalorUnsupportedException is translated; any other engine exception passes
                // through unchanged.
                throw GalsalorRequestRules.ToBusinessRule(ex);
            }
        }
    }
}
