/*
 * Updates one material line of a precalculation from a DTO and recalculates it. The stored line is
 * loaded by precalculation and line id, then validated. The DTO is applied under the
 * blanket-agreement rules and the header's read-only flag. If the supplier, the blanket agreement
 * or the sign of the input quantity changes, the line is revalued before the whole precalculation
 * is saved, recalculated and read back.
 */
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
    public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
    {
        public async Task<PrecalculationPositionDto> UpdateAsync(int precalculationId, int lineId, PrecalculationPositionDto dto,
            string? currentUser = null, CancellationToken ct = default)
        {
            // Throws KeyNotFoundException when no line matches both ids.
            var item = await beasContext.PrecalculationStructures
                .FirstOrDefaultAsync(x => x.PrecalculationId == precalculationId && x.BuchnrId == lineId, ct)
                ?? throw new KeyNotFoundException($"Line {lineId} of precalculation {precalculationId} not found.");

            if (item.LineType != MaterialLine)
            {
                throw new ValidationException("Only material lines can be edited here.");
            }

            PrecalculationPositionDomain.Validate(dto);

            // Only a positive agreement that differs from the stored one counts as a change, so
            // zero or null never does. The supplier then comes from that agreement, which can make
            // supplierChanged true as well.
            var blanketChanged = dto.BlanketAgreement > 0 && dto.BlanketAgreement != item.BlanketAgreement;
            int? blanketRequested = blanketChanged ? dto.BlanketAgreement : null;
            if (blanketChanged)
            {
                dto.SupplierCode = (await FindPricingAgreementAsync(item.ItemCode, dto.BlanketAgreement!.Value, ct)).CardCode;
            }

            var supplierChanged = Blank(dto.SupplierCode) != Blank(item.CardCode);
            // True only when both quantities are nonzero with opposite signs. For example, 5 and
            // -2 give 1 * -1 < 0, while a zero on either side gives 0.
            var flippedSign = Math.Sign(dto.InputQuantity ?? 0m) * Math.Sign(item.InputQuantity ?? 0m) < 0;
            var revalue = supplierChanged || flippedSign || blanketChanged;

            // The header counts as read-only when ActualPrice equals 1; a missing header yields
            // false.
            var readOnly = await beasContext.Precalculations.AsNoTracking()
                .Where(x => x.Id == precalculationId)
                .Select(x => x.ActualPrice == 1)
                .FirstOrDefaultAsync(ct);

            ApplyBlanketAgreementRules(dto, item, supplierChanged);
            Apply(dto, item, readOnly);

            var schemaId = await beasContext.Precalculations.AsNoTracking()
                .Where(x => x.Id == precalculationId)
                .Select(x => x.SchemaId)
                .FirstOrDefaultAsync(ct);
            var schema = await PrecalculationSchemaHeader.LoadAsync(beasContext, schemaId, ct);
            if (schema?.NoBestOffers == 1)
            {
                ApplySingleSalesPrice(item);
            }

            await StampChildSaveAsync(item, dto.Revision, currentUser, ct);

            await Input2VeAsync(item, ct);

            if (revalue)
            {
                var header = await beasContext.Precalculations.AsNoTracking()
                    .FirstAsync(x => x.Id == precalculationId, ct);
                if (blanketChanged)
                {
                    // Clearing the agreement lets ValuateLine choose one afresh, so the check
                    // below sees which agreement actually priced the line.
                    item.BlanketAgreement = null;
                }
                await ValuateLine(header, item, ct);
                // This exception is raised before SaveAndCalculateAsync runs.
                if (blanketChanged && item.BlanketAgreement != blanketRequested)
                {
                    throw new ValidationException(item.BlanketAgreement > 0
                        ? $"Blanket agreement {blanketRequested} cannot be picked: the price of this line comes from agreement {item.BlanketAgreement}. Nothing was saved."
                        : $"Blanket agreement {blanketRequested} gives this line no price. Nothing was saved.");
                }
                if (supplierChanged || blanketChanged)
                {
                    // Rounds to four places, so 1.23455 becomes 1.2346, and the purchase price
                    // then follows the scale price.
                    item.ScalePrice1 = Math.Round(item.ScalePrice1 ?? 0m, 4, MidpointRounding.AwayFromZero);
                    item.PurchasePrice = item.ScalePrice1;
                }
            }

            await SaveAndCalculateAsync(precalculationId, ct);

            // Returns a freshly read line rather than the edited entity.
            return await GetAsync(precalculationId, lineId, ct);
        }
    }
}
