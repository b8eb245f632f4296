/*
 * Builds one material line for a precalculation structure from an item record and a dictionary of
 * string settings. The position is first filled with fixed defaults and a quantity of one. If no
 * item is given, it is returned at that point. Otherwise item fields are copied onto it, and
 * read-only database lookups add the country's EU flag, the weight unit's display name and
 * milligram weight, the density, and the material group surcharges. Last, the lot size is
 * converted from the inventory unit to the production unit through the unit-of-measure service.
 * Each query runs in turn on the same context and is passed the cancellation token.
 */
#nullable disable

using BeasBusiness.Models.Country;
using BeasBusiness.Models.Item.MaterialGroup;
using BeasBusiness.Models.Item.RawMaterial;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Models.WeightUnit;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
    public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
    {
        /// <summary>
        /// Returns a new position that is not saved. PrecalculationId and BuchnrId are left at 0
        /// here, and prices stay 0 until later material pricing sets them.
        /// </summary>
        private async Task<PrecalculationStructureDB> BuildMaterialPositionAsync(
            Models.Item.ItemDB item,
            IReadOnlyDictionary<string, string> setup,
            CancellationToken ct)
        {
            // This quantity of one fills every quantity field, the input factor and the unit
            // conversion.
            const int quantity = 1;

            // QuantityPer reads the setting with 1 as the fallback, and any value not above zero
            // also gives 1. For example, 0 or -2 gives 1, while 5 gives 5.
            var pos = new PrecalculationStructureDB
            {
                // ---- Positionsidentifikation --------------------------------
                PrecalculationId = 0,
                BuchnrId = 0,
                LineType = MaterialLine,

                Description = item?.ItemName ?? "Material",
                ItemCode = string.Empty,

                CostElementKind = "K",
                BitmapName = "bmp\\item_bom.png",
                TreeOpen = 1,
                TreeSiblings = 1,
                TreeChild = 0,
                Active = 1,
                Change = "N",
                Optional = "N",
                Color = 0,
                Version = string.Empty,

                // ---- Mengen -------------------------------------------------
                InputQuantity = quantity,
                InputFactor = quantity,
                Quantity = quantity,
                QuantityInventory = quantity,
                TotalQuantity = quantity,
                TotalQuantityInventory = quantity,
                QuantityPer = setup.Int("st_stl_je", 1) > 0 ? setup.Int("st_stl_je", 1) : 1,
                UnitConversion = quantity,
                Form = "Q",

                // ---- Preise (Vorkalkulation: werden im Material-Preisbau gesetzt)
                PurchasePrice = 0M,
                TotalPurchasePrice = 0M,
            };

            // With a null item, the defaults stand, including the description "Material".
            if (item == null)
            {
                return pos;
            }

            // Stammdaten ----------------------------------------------------
            pos.DrawingNumber = item.DrawingNumber;                     // ItemDB
            pos.Din = item.DinStandard;                         // ItemDB
            pos.ToolTimeCostPer = item.FirmCode;                      // FirmCode ist das Zeitbasis-Feld der Vorkalkulation „je …"
            pos.RawMaterial = item.AdditionalIdentifier;                      // ZSTOFF: Halbzeugart ist "Zusatzkennzeichen" aus Beas_SA
            pos.AlternativeFlag = item.SA;                                  // STYPE: Artefakt aus der AZP, Beas_SA im Artikelstamm
            // A line feed is added after each carriage return. A null remark stays null.
            pos.Info = item.ItemRemarks?.Replace("\r", "\r\n");  // NOTE
            pos.CountryOfOrigin = item.CountryOfOrigin;                   // ItemDB
            // The country query runs only for a non-empty code. Its IsEu value goes into
            // TimeRecording. If no country matches, FirstOrDefaultAsync yields the type's default.
            if (!string.IsNullOrEmpty(item.CountryOfOrigin))
            {
                pos.TimeRecording = await beasContext.Countries
                    .AsNoTracking()
                    .Where(x => x.Code == item.CountryOfOrigin)
                    .Select(x => x.IsEu)
                    .FirstOrDefaultAsync(ct);
            }

            // Bestell-/Planungsdaten ----------------------------------------
            pos.OrderMultiple = (int?)item.OrderMultiple;                  // int? vs decimal? — Cast wie bisher
            pos.CardCode = item.PreferredVendor;                    // ItemDB
            pos.MatchCode = item.MatchCode;                       // ItemDB
            // Phantom items ("Y") always get planning type "S". All other items take their
            // Disposition value.
            pos.PlanningType = item.Phantom == "Y" ? "S" : item.Disposition;
            pos.MaterialGroup = item.MaterialGroupCode?.Trim();
            pos.Unit = item.ProductionUoM;                     // Artikel.EINH
            pos.InventoryUnit = item.InventoryUoMCode;                    // Artikel.EHMAT
            pos.UnitGroup = item.UoMGroupEntry;                      // EKOKE
            // The input unit is capped at five characters, so "PIECES" becomes "PIECE". Shorter or
            // null values pass through unchanged.
            pos.InputUnit = item.ProductionUoM?.Length > 5 ? item.ProductionUoM[..5] : item.ProductionUoM; // short VAREINGABE
            pos.WhsCode = item.DefaultWarehouse;                    // ItemDB
            pos.Dimension1 = item.PurchaseLength;                      // ItemDB
            pos.Dimension2 = item.PurchaseWidth;                     // ItemDB
            pos.Dimension3 = item.PurchaseHeight;
            pos.ScrapFactorPercent = item.Scrap;                           // ItemDB
            pos.ToolId = item.RawMaterialCode;                     // ItemDB
            pos.NetWeight = item.PurchaseWeight1;                     // ItemDB
            pos.GrossWeight = item.GrossWeight;                        // Item.SAP_PurchaseWeight2;

            // This overrides the Active = 1 from the initializer, judged against today's local
            // date.
            pos.Active = (short?)(IsActive(item, DateTime.Today) ? 1 : 0);

            // ---- Gewicht: Name aus WeightUnit per UnitCode statt ohne Join ----
            var weightUnitCode = item.PurchaseWeight1UnitId.HasValue && item.PurchaseWeight1UnitId != -1
                ? item.PurchaseWeight1UnitId
                : await beasContext.CompanyInfo
                .AsNoTracking()
                .Select(x => x.DefaultWeightUnit)
                .FirstOrDefaultAsync(ct);

            // The item's own weight unit is used unless it is null or -1. In those cases the first
            // CompanyInfo row's default is used. If that is also null, both weight unit fields
            // stay unset. If a code exists but no WeightUnits row matches, both become null.
            short? weightUnit = weightUnitCode;
            if (weightUnit.HasValue)
            {
                var wu = await beasContext.WeightUnits
                    .AsNoTracking()
                    .Where(x => x.UnitCode == weightUnit)
                    .Select(x => new { x.UnitDisplay, x.WeightInMg })
                    .FirstOrDefaultAsync(ct);

                pos.WeightUnit = wu?.UnitDisplay;
                pos.WeightUnitInMg = wu?.WeightInMg;
            }

            // Dichte gibt's in gleich mehrfacher Form, geat nach EKOKE
            bool kokeIsActive = (setup.String("artikel_spezgew") ?? "N").Trim().StartsWith('J') || (setup.String("artikel_spezgew") ?? "N").Trim().StartsWith('j');
            // The density source depends on the "artikel_spezgew" setting. When it trims to
            // something starting with J or j, the item's specific gravity is used. A missing
            // setting counts as "N".
            var rawMaterial = item.RawMaterialCode?.Trim();

            // Density falls back to 1 in each case: null specific gravity, empty raw material
            // code, no matching raw material row, or a null density on that row.
            pos.Density = kokeIsActive
                            ? item.SpecificGravity ?? 1M

                            : string.IsNullOrEmpty(rawMaterial)
                                ? 1M
                                : await beasContext.RawMaterials
                        .AsNoTracking()
                        .Where(x => x.Code == rawMaterial)
                        .Select(x => x.Density)
                        .FirstOrDefaultAsync(ct) ?? 1M;


            // ZUSCHLAG K + D: Materialgemeinkosten='MGK, Ersatzteilaufschlag='EAZ'
            if (!string.IsNullOrWhiteSpace(item.MaterialGroupCode))
            {
                var group = item.MaterialGroupCode.Trim();
                // The lookup uses the trimmed group code. If no group row is found, both
                // surcharges fall back to 0.
                var matGroup = await beasContext.MaterialGroups
                        .AsNoTracking()
                        .Where(x => x.Code == group)
                        .Select(x => new
                        {
                            x.MarginalCostsSurchargePercent,
                            x.FullCostsSurchargePercent
                        })
                        .FirstOrDefaultAsync(ct); ;
                pos.MarginalCostSurchargePercent = matGroup?.MarginalCostsSurchargePercent ?? 0M;
                pos.FullCostSurchargePercent = matGroup?.FullCostsSurchargePercent ?? 0M;
            }
            else
            {
                // A blank or whitespace-only group code gives zero surcharges without querying.
                pos.MarginalCostSurchargePercent = 0M;
                pos.FullCostSurchargePercent = 0M;
            }

            // ---- Losgröße aus Artikel.PROD_LOS --------------------------------
            pos.ProductionLotSize = item.LotSize ?? 0M;

            // A null or zero LotSizeProductionUoM lets conversion proceed. Any other value leaves
            // the lot size in its stored unit.
            if ((item.LotSizeProductionUoM ?? 0) == 0)   // Nur umrechnen wenn kein fester Wert hinterlegt ist
            {
                // Conversion also needs a non-zero lot size and two non-empty unit codes that
                // differ. A lot size of 0, or equal units, skips the service call.
                if ((pos.ProductionLotSize ?? 0M) != 0M
                    && !string.IsNullOrEmpty(item.InventoryUoMCode)
                    && !string.IsNullOrEmpty(item.ProductionUoM)
                    && item.InventoryUoMCode != item.ProductionUoM)
                {
                    // Missing dimensions and density are sent as 0, and a missing unit group is
                    // sent as -1. The whole lot size is passed as the quantity, so the result is
                    // the full converted amount rather than a per-unit factor.
                    var converted = await unitsOfMeasure.QtyConversionAsync(new Models.UnitOfMeasure.QtyConversionRequest
                    {
                        FromUom = item.InventoryUoMCode,
                        ToUom = item.ProductionUoM,
                        Length = pos.Dimension1 ?? 0M,
                        Width = pos.Dimension2 ?? 0M,
                        Height = pos.Dimension3 ?? 0M,
                        Density = pos.Density ?? 0M,
                        UgpEntry = item.UoMGroupEntry ?? -1,
                        // NEU: Bestand statt Einheit 1
                        Quantity = pos.ProductionLotSize.Value,
                    });

                    // The inventory-unit lot size is replaced by whatever quantity the service
                    // returns.
                    pos.ProductionLotSize = converted.Quantity;


                }

            }

            // The returned position reflects the conversion only when the conditions above were
            // all met.
            return pos;
        }
    }
}
