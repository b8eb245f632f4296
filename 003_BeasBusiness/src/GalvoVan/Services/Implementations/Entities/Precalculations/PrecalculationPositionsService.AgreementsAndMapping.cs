/*
 * Moves precalculation position data between the editable position DTO and the stored structure
 * row, and supplies the blanket agreements that can price an item. ToDto reads a row into a DTO,
 * and Apply writes an edited DTO back onto the row, using Blank to turn whitespace-only text into
 * null and storing booleans as "J" or "N". ApplyBlanketAgreementRules compares the DTO with the
 * row's stored agreement and purchase price, so it only makes sense while the row still holds its
 * old values, before Apply overwrites them. PricingAgreements builds an untracked, ordered query
 * that runs only when enumerated, and ApplySingleSalesPrice copies the first sales price into the
 * other three slots.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BlanketAgreement;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
{
    /// <summary>
    /// Joins agreement headers to their lines on AgreementId and keeps lines for the item whose
    /// header passes every status, type and end-date filter. An agreement with several matching
    /// lines yields one row per line, ordered by agreement and then line number. itemCode must not
    /// be null, since it is trimmed before the query is built.
    /// </summary>
    private IQueryable<PrecalculationBlanketAgreementDto> PricingAgreements(
        string itemCode)
    {
        // Captured once at midnight, so an agreement whose EndDate is today still qualifies.
        var today = DateTime.Today;
        var item = itemCode.Trim();

        return beasContext.BlanketAgreements.AsNoTracking()
            .Join(beasContext.BlanketAgreementLines.AsNoTracking(),
                agreement => agreement.AgreementId,
                row => row.AgreementId,
                (agreement, row) => new { agreement, row })
            .Where(x => x.row.ItemCode == item
                && x.agreement.Cancelled == "N"
                && x.agreement.Status == "A"
                && x.agreement.EndDate >= today
                && x.agreement.Type == "S"
                && x.agreement.BpType == "S")
            .OrderBy(x => x.agreement.AgreementId)
            .ThenBy(x => x.row.LineNumber)
            .Select(x => new PrecalculationBlanketAgreementDto
            {
                AgreementId = x.agreement.AgreementId,
                CardCode = x.agreement.CardCode,
                CardName = x.agreement.CardName,
                UnitPrice = x.row.UnitPrice,
                Currency = x.row.Currency
            });
    }

    /// <summary>
    /// Example: the row holds agreement 12 at price 5.00, and the DTO keeps 12 but sends 5.50, so
    /// the link is dropped. If the DTO picks a different agreement, that choice is kept even when
    /// the price also changed.
    /// </summary>
    private static void ApplyBlanketAgreementRules(
        PrecalculationPositionDto dto,
        PrecalculationStructureDB line,
        bool supplierChanged)
    {
        // An agreement is matched by supplier and price. Once either changes
        // while the agreement is kept, the link has no basis.
        if (dto.BlanketAgreement == line.BlanketAgreement
            && (supplierChanged || dto.PurchasePrice != line.PurchasePrice))
        {
            // Clearing it here means the check below leaves the scale quantities alone for this
            // position.
            dto.BlanketAgreement = null;
        }

        // A null agreement compares as false, so only a linked agreement with a positive id clears
        // tiers 2 to 4; tier 1 and tiers 5 to 8 keep their values.
        if (dto.BlanketAgreement > 0)
        {
            dto.ScaleQuantity2 = 0;
            dto.ScaleQuantity3 = 0;
            dto.ScaleQuantity4 = 0;
        }
    }

    /// <summary>
    /// Example: ScaleSalesPrice1 of 9.80 leaves all four sales price slots at 9.80, whatever they
    /// held before.
    /// </summary>
    internal static void ApplySingleSalesPrice(
        PrecalculationStructureDB line)
    {
        // Bree V5 exposes one sales price and stores it in all four price
        // slots. Keeping the full scale group mirrored avoids stale Bree V11
        // tier prices in recalculation, cost calculation and reports.
        line.ScaleSalesPrice2 = line.ScaleSalesPrice1;
        line.ScaleSalesPrice3 = line.ScaleSalesPrice1;
        line.ScaleSalesPrice4 = line.ScaleSalesPrice1;
    }

    /// <summary>
    /// Applies an edited position to its structure line: Quantity is the
    /// input quantity times the input factor, which is 1 when the input
    /// unit equals the unit. Unit conversion itself happens in the
    /// calculation.
    /// </summary>
    private static void Apply(
        PrecalculationPositionDto dto,
        PrecalculationStructureDB line,
        bool pricesLocked)
    {
        // dto.PositionText must not be null, because it is trimmed without a null check.
        line.PositionText = dto.PositionText.Trim();
        line.Change = dto.Change ? "J" : "N";
        line.Optional = dto.Optional ? "J" : "N";
        line.Description = dto.Description;
        // Blank stores whitespace-only text as null and trims anything else, so an emptied field
        // clears the column.
        line.DrawingNumber = Blank(dto.DrawingNumber);

        line.InputQuantity = dto.InputQuantity;
        // An empty input unit falls back to the line's own unit, which then forces the factor to 1
        // below.
        line.InputUnit = Blank(dto.InputUnit) ?? line.Unit;
        // Example: input quantity 3 in "BOX" against unit "PCS" with factor 12 gives Quantity 36;
        // when the units match, the DTO's factor is ignored and 3 stays 3. A missing factor also
        // counts as 1.
        line.InputFactor = line.InputUnit == line.Unit
            ? 1
            : dto.InputFactor ?? 1;
        line.Quantity = dto.InputQuantity * line.InputFactor;

        line.QuantityPer = dto.QuantityPer;
        // A fixed surcharge is only kept when there is a quantity per; a QuantityPer of 0 stores
        // 0.
        line.Scrap = dto.QuantityPer == 0 ? 0 : dto.FixedQuantitySurcharge;
        line.ScrapPercent = dto.ScrapPercent;
        line.RoundType = dto.RoundType;
        line.RoundDecimals = dto.RoundDecimals;

        // Operation node -> Bree V5 operation code.
        line.OperationCode = Blank(dto.RoutingPosition);

        line.Dimension1 = dto.Length;
        line.Dimension2 = dto.Width;
        line.Dimension3 = dto.Height;
        line.WhsCode = Blank(dto.WarehouseCode);
        line.BinCode = Blank(dto.BinCode);
        line.ValidFrom = dto.ValidFrom;
        line.ValidTo = dto.ValidTo;

        // True stores 1; false stores 0 unless the column was null, so saving an untouched
        // position does not turn an unset value into 0.
        line.DontBookScrap = dto.DontPostScrap ? 1 : line.DontBookScrap is null ? null : 0;
        line.ShortVariant = Blank(dto.BreakdownVariant);
        line.ItemBitmapName = Blank(dto.Image);
        line.ColorId = dto.Color;
        line.CardCode = Blank(dto.SupplierCode);
        line.BlanketAgreement = dto.BlanketAgreement;
        line.BomInfo = Blank(dto.Info);
        line.Info = dto.AdditionalText;

        // Bree V5 gates the matrix expansion on the variant definition and
        // rewrites the breakdown variant from the expression on the next open.
        if (!string.IsNullOrEmpty(dto.VariantDefinition))
        {
            line.ShortVariantDefinition = dto.VariantDefinition;
        }
        line.MatchCode = Blank(dto.MatchCode);
        line.Din = Blank(dto.Din);
        line.ToolTimeCostPer = dto.Manufacturer;
        line.RawMaterial = Blank(dto.AdditionalIdentifier);
        line.ToolId = Blank(dto.RawMaterial);
        line.Density = dto.Density;
        line.MaterialGroup = Blank(dto.MaterialGroup);
        line.CountryOfOrigin = Blank(dto.CountryOfOrigin);
        // Same rule as DontBookScrap: a null column stays null when the flag is false.
        line.TimeRecording = dto.IsEu ? "J" : line.TimeRecording is null ? null : "N";
        line.PlanningType = Blank(dto.Breakdown);

        line.ScrapFactorPercent = dto.ScrapRatePercent;
        line.NetWeight = dto.NetWeight;
        line.GrossWeight = dto.GrossWeight;
        line.WeightUnit = Blank(dto.WeightUnit);
        line.OrderMultiple = dto.OrderMultiple;
        line.DescriptionText = dto.DescriptionText;
        line.ForeignLanguageText = dto.ForeignLanguageText;
        line.ProcessDescription = dto.ProcessDescription;
        // Bree V5 disables these exact controls for these cost element kinds.
        if (line.CostElementKind?.Trim() != "K")
        {
            line.ProductionLotSize = dto.ProductionLotSize;
        }
        // Kind "E" keeps its stored surcharge percentages; every other kind, including null, takes
        // the edited ones.
        if (line.CostElementKind?.Trim() != "E")
        {
            line.MarginalCostSurchargePercent = dto.MarginalCostSurchargePercent;
            line.FullCostSurchargePercent = dto.FullCostSurchargePercent;
        }
        line.Udf1 = Blank(dto.Udf1);
        line.Udf2 = Blank(dto.Udf2);
        line.Udf3 = Blank(dto.Udf3);
        line.Udf4 = Blank(dto.Udf4);
        // Missing scale quantities and prices are stored as 0, never as null.
        line.ScaleQuantity1 = dto.ScaleQuantity1 ?? 0;
        line.ScaleQuantity2 = dto.ScaleQuantity2 ?? 0;
        line.ScaleQuantity3 = dto.ScaleQuantity3 ?? 0;
        line.ScaleQuantity4 = dto.ScaleQuantity4 ?? 0;
        line.ScaleQuantity5 = dto.ScaleQuantity5 ?? 0;
        line.ScaleQuantity6 = dto.ScaleQuantity6 ?? 0;
        line.ScaleQuantity7 = dto.ScaleQuantity7 ?? 0;
        line.ScaleQuantity8 = dto.ScaleQuantity8 ?? 0;
        line.ScalePrice5 = dto.ScalePrice5 ?? 0;
        line.ScalePrice6 = dto.ScalePrice6 ?? 0;
        line.ScalePrice7 = dto.ScalePrice7 ?? 0;
        line.ScalePrice8 = dto.ScalePrice8 ?? 0;

        // When prices are locked, scale prices 1 to 4 and the purchase price keep their stored
        // values, while prices 5 to 8 above are still written.
        if (!pricesLocked)
        {
            // Bree V5 disables both scale tables for a variant expansion.
            line.ScalePrice1 = dto.ScalePrice1 ?? 0;
            line.ScalePrice2 = dto.ScalePrice2 ?? 0;
            // Scale prices 3 and 4 are stored in the schema value columns, and ToDto reads them
            // back from the same columns.
            line.SchemaValue = dto.ScalePrice3 ?? 0;
            line.SchemaValueMarginal = dto.ScalePrice4 ?? 0;
            // Bree V5: an assembly's purchase price is read-only.
            if (line.CostElementKind != "E")
            {
                line.PurchasePrice = dto.PurchasePrice;
            }
        }
    }

    /// <summary>
    /// Mirrors Apply field by field, so a row read here and written back unchanged keeps its
    /// values. Flags become true only for "J", except IsEu, which also accepts "Y". A missing input
    /// quantity falls back to Quantity and a missing input factor to 1, so the dialog always opens
    /// with usable values.
    /// </summary>
    private static PrecalculationPositionDto ToDto(
        PrecalculationStructureDB x) => new()
        {
            PrecalculationId = x.PrecalculationId,
            LineId = x.BuchnrId,
            Level = x.Level == null ? null : (int)x.Level,
            CostElementKind = x.CostElementKind?.Trim(),
            // Bree V5 vwPreCalc / spPC_GetStruPreCalc: DCostInKG = 'E' marks
            // an assembly, whose purchase price stays manual only.
            IsAssembly = x.CostElementKind?.Trim() == "E",
            PositionText = x.PositionText?.Trim(),
            Change = x.Change == "J",
            Optional = x.Optional == "J",
            ItemCode = x.ItemCode,
            Version = x.Version,
            Revision = x.Revision,
            Description = x.Description,
            DrawingNumber = x.DrawingNumber,
            // Prefer the stored input quantity. Bree V5 derived it as
            // Quantity / InputFactor, but Quantity is shown per the line's
            // QIB (per unit / total of component), so the division yields a
            // wrong value for total-of-component positions and pre-populates
            // the dialog with a composition it was never meant to be.
            InputQuantity = x.InputQuantity ?? x.Quantity,
            InputUnit = !string.IsNullOrWhiteSpace(x.InputUnit)
                ? x.InputUnit : x.Unit,
            InputFactor = x.InputFactor ?? 1m,
            QuantityPer = x.QuantityPer,
            Quantity = x.Quantity,
            Unit = x.Unit,
            FixedQuantitySurcharge = x.Scrap,
            ScrapPercent = x.ScrapPercent,
            RoundType = x.RoundType,
            RoundDecimals = x.RoundDecimals,
            RoutingPosition = x.OperationCode?.Trim(),
            Length = x.Dimension1,
            Width = x.Dimension2,
            Height = x.Dimension3,
            BomItemCode = x.BomItemCode,
            RoutingId = x.BomRoutingId,
            WarehouseCode = x.WhsCode,
            BinCode = x.BinCode,
            ValidFrom = x.ValidFrom,
            ValidTo = x.ValidTo,
            DontPostScrap = x.DontBookScrap == 1,
            BreakdownVariant = x.ShortVariant?.Trim(),
            Image = x.ItemBitmapName,
            Color = x.ColorId,
            PurchasePrice = x.PurchasePrice,
            SupplierCode = x.CardCode,
            BlanketAgreement = x.BlanketAgreement,
            ScaleQuantity1 = x.ScaleQuantity1,
            ScaleQuantity2 = x.ScaleQuantity2,
            ScaleQuantity3 = x.ScaleQuantity3,
            ScaleQuantity4 = x.ScaleQuantity4,
            ScaleQuantity5 = x.ScaleQuantity5,
            ScaleQuantity6 = x.ScaleQuantity6,
            ScaleQuantity7 = x.ScaleQuantity7,
            ScaleQuantity8 = x.ScaleQuantity8,
            ScalePrice1 = x.ScalePrice1,
            ScalePrice2 = x.ScalePrice2,
            ScalePrice3 = x.SchemaValue,
            ScalePrice4 = x.SchemaValueMarginal,
            ScalePrice5 = x.ScalePrice5,
            ScalePrice6 = x.ScalePrice6,
            ScalePrice7 = x.ScalePrice7,
            ScalePrice8 = x.ScalePrice8,
            Info = x.BomInfo,
            AdditionalText = x.Info,
            VariantDefinition = x.ShortVariantDefinition?.Trim(),
            Udf1 = x.Udf1,
            Udf2 = x.Udf2,
            Udf3 = x.Udf3,
            Udf4 = x.Udf4,
            MatchCode = x.MatchCode,
            Din = x.Din,
            Manufacturer = x.ToolTimeCostPer,
            AdditionalIdentifier = x.RawMaterial,
            RawMaterial = x.ToolId,
            Density = x.Density,
            MaterialGroup = x.MaterialGroup,
            MarginalCostSurchargePercent = x.MarginalCostSurchargePercent,
            FullCostSurchargePercent = x.FullCostSurchargePercent,
            CountryOfOrigin = x.CountryOfOrigin,
            IsEu = x.TimeRecording is "Y" or "J",
            Breakdown = x.PlanningType,

            // Bree V5 taprpPrePosV5: InventoryUOM / GroupUOMEntry.
            InventoryUnit = x.InventoryUnit,
            UnitGroup = x.UnitGroup,
            ProductionLotSize = x.ProductionLotSize,
            ScrapRatePercent = x.ScrapFactorPercent,
            NetWeight = x.NetWeight,
            GrossWeight = x.GrossWeight,
            WeightUnit = x.WeightUnit,
            OrderMultiple = x.OrderMultiple,
            DescriptionText = x.DescriptionText,
            ForeignLanguageText = x.ForeignLanguageText,
            ProcessDescription = x.ProcessDescription
        };

    /// <summary>
    /// Example: "  A1 " becomes "A1", while null, "" and "   " all become null.
    /// </summary>
    private static string? Blank(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
