/*
 * Applies a short variant's calculation schema and price list to a precalculation. It looks up the
 * variant by trimmed code and compares its trimmed schema and price list with the ones the
 * precalculation's positions were generated for. Inside InTransactionAsync it then clears only
 * what changed. A schema change removes variant options and structures that came from the schema
 * option. A price list change removes options from the retail price list option and replaces the
 * stored price list option with one pointing at the new list.
 */
using BeasBusiness.Data.MsSql;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.Option;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.PriceList;
using BeasBusiness.Models.ShortVariant;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.Services;
using BeasBusiness.Services.Repositories.Utilities;
using BeasBusiness.Utilities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
    public partial class PrecalculationPositionsService(BeasContext beasContext, IExceptionLogService exceptionLogService, IPrecalculationVariantOptionsRepository precalculationVariantOptionsRepository, IPrecalculationPositionVariantsRepository precalculationPositionVariantsRepository, IPrecalculationStructuresService precalculationStructuresService, IPrecalculationStructuresRepository precalculationStructuresRepository, IAppIdentityService appIdentity, ILogger<PrecalculationPositionsService> logger) : BaseService<PrecalculationPositionDB>(beasContext, exceptionLogService, appIdentity), IPrecalculationPositionsRepository
    {
        /// <summary>
        /// Učitava šemu kalkulacije i cjenovnik zadate kratke varijante i primjenjuje ih na predkalkulaciju u jednoj transakciji.
        /// </summary>
        public async Task UpdatePositionsBulkAsync(int precalculationId, string variant, CancellationToken ct)
        {
            // FirstAsync throws when no precalculation has this id, so the rest never runs for a
            // missing record; the entity is loaded before the transaction starts.
            var precalculation = await beasContext.Precalculations.FirstAsync(x => x.Id == precalculationId, ct);

            var code = variant.Trim();
            var shortVariant = await beasContext.ShortVariants.AsNoTracking()
                .Where(x => x.Code == code)
                .Select(x => new { SchemaId = x.CalculationSchema, x.PriceList })
                .FirstOrDefaultAsync(ct);

            // An unknown code or null fields become empty strings, so for an unknown variant both
            // targets are "" and a reset happens only where the precalculation still records a
            // non-empty id.
            var newSchema = shortVariant?.SchemaId?.Trim() ?? "";
            var newPriceList = shortVariant?.PriceList?.Trim() ?? "";

            await InTransactionAsync(async () =>
            {
                // Both sides are trimmed and null maps to "", so a stored " S1 " against a new
                // "S1" is not a change, and neither is null against "".
                var resetSchema = (precalculation.PositionsGeneratedForCalcSchemaId?.Trim() ?? "") != newSchema;
                var resetPriceList = (precalculation.PositionsGeneratedForPriceListId?.Trim() ?? "") != newPriceList;

                if (resetSchema)
                {
                    await precalculationVariantOptionsRepository.DeleteByPrecalculationAndFromOptionAsync(precalculationId, [OptionDB.CALC_SCHEMA_FIIC_CS_C], ct);

                    var schemaStructures = await precalculationStructuresRepository.GetByPrecalculationAndFromOptionAsync(precalculationId, [OptionDB.CALC_SCHEMA_FIIC_CS_C], ct);
                    // The null-conditional Count makes a null result compare false, which skips
                    // the loop instead of throwing.
                    if (schemaStructures?.Count > 0)
                    {
                        foreach (var st in schemaStructures)
                        {
                            // Active and Modified are set on the entity before it is passed to
                            // DeleteAsync, so the delete call receives it already deactivated and
                            // timestamped.
                            st.Active = false;
                            st.Modified = DateTime.Now;
                            await precalculationStructuresService.DeleteAsync(st, ct);
                        }
                    }
                }

                if (resetPriceList)
                {
                    await precalculationVariantOptionsRepository.DeleteByPrecalculationAndFromOptionAsync(precalculationId, [OptionDB.PRICE_LIST_RETAIL_C], ct);

                    var existingPrice = await precalculationVariantOptionsRepository.GetByPrecalculationAndGroupIdAndOptionIdAsync(precalculationId, OptionGroupDB.PRICE_LIST_ID, OptionDB.PRICE_LIST_RETAIL, ct);
                    // The price list option is replaced only when one already exists; if none is
                    // found, no option for the new price list is inserted.
                    if (existingPrice is not null)
                    {
                        existingPrice.Active = false;
                        existingPrice.Modified = DateTime.Now;
                        await precalculationVariantOptionsRepository.DeleteAsync(existingPrice, ct);

                        // The new option stores the price-list group, the new list id (which is ""
                        // when the variant has none) and a zero amount, and it marks the price
                        // list as the last option change.
                        var vo = new PrecalculationVariantOptionDB
                        {
                            PrecalculationId = precalculationId,
                            OptionGroupId = OptionGroupDB.PRICE_LIST_ID,
                            OptionId = newPriceList,
                            Amount = 0,
                            LastOptionChange = PrecalculationDB.LAST_OPT_CHANGE_PRICE_LIST,
                            Modified = DateTime.Now
                        };
                        await precalculationVariantOptionsRepository.InsertAsync(vo, ct);
                    }
                }
            }, ct);
        }
    }
}
