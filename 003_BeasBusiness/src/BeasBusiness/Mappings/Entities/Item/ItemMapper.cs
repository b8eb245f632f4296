/*
 * Converts item records through three shapes: a database row becomes an ItemDto inside a query, an
 * ItemDto becomes an ItemDomain, and an ItemDomain becomes a flat name-to-value body for an
 * outbound item request. The steps chain only by type, since each one takes the output type of the
 * one before, and no state is shared between them. The first step is an expression tree, so it
 * runs inside a query provider or after Compile, not as a plain method. The DTO-to-domain step has
 * no logic beyond copying and renaming, and the request step drops every entry whose value is
 * null.
 */
using BeasBusiness.Models.Item;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace BeasBusiness.Mappings.Entities.Item;

/// <summary>
/// Holds no fields but the read-only projection, so concurrent callers cannot interfere with each
/// other. Being internal, it is reachable only from its own assembly. FromDtoToDomain copies only
/// the editable master data, so stock, price and movement figures and the looked-up display names
/// in the DTO, such as ManufacturerName, never reach the domain or the request body.
/// </summary>
internal static class ItemMapper
{
    /// <summary>
    /// Declared as an Expression so a LINQ provider can turn it into query columns and joins.
    /// Navigation lookups use explicit "!= null ? … : null" because C# does not allow the ?.
    /// operator inside an expression tree. ProcurementMethod falls back to "B" when the column is
    /// null, and three code fields are trimmed of padding. CountingUoM prefers the code from the
    /// linked unit and otherwise keeps the raw column. The work-order rounding defaults need both
    /// InventoryUoM and its UnitOfMeasureBeas link, or they come out null. Calling it in memory
    /// requires Compile() first.
    /// </summary>
    public static readonly Expression<Func<ItemDB, ItemDto>> FromDbToDto =
            db => new ItemDto()
            {
                ItemCode = db.ItemCode,
                ItemName = db.ItemName,
                ForeignName = db.ForeignName,
                MatchCode = db.MatchCode,
                FirmCode = db.FirmCode,
                ManufacturerName = db.Manufacturer != null ? db.Manufacturer.ManufacturerName : null,
                ItemsGroupCode = db.ItemsGroupCode,

                Series = db.Series,
                CountryOrigin = db.CountryOrigin,

                AdditionalIdentifier = db.AdditionalIdentifier,
                ShippingType = db.ShippingType,
                StandardItemIdentification = db.StandardItemIdentification,
                CommodityClassification = db.CommodityClassification,

                ActiveFrom = db.ActiveFrom,
                ActiveTo = db.ActiveTo,
                ActiveRemarks = db.ActiveRemarks,

                InactiveFrom = db.InactiveFrom,
                InactiveTo = db.InactiveTo,
                InactiveRemarks = db.InactiveRemarks,

                ItemRemarks = db.ItemRemarks,

                // === ITEM MASTER ===
                BarCode = db.BarCode,
                OnHand = db.OnHand,
                IsCommitted = db.IsCommitted,
                OnOrder = db.OnOrder,
                InventoryUoM = db.InventoryUoMCode,
                UgpEntry = db.UoMGroupEntry,
                ProcurementMethod = db.ProcurementMethod ?? "B",
                TreeType = db.TreeType,
                ItemType = db.ItemType,
                DefaultWarehouse = db.DefaultWarehouse,
                PreferredVendor = db.PreferredVendor,
                LeadTime = db.LeadTime,
                AvgPrice = db.AvgPrice,
                LastPurchasePrice = db.LastPurchasePrice,
                LastPurchaseCurrency = db.LastPurchaseCurrency,
                LastMovementDate = db.LastMovementDate,
                LastValuatedPrice = db.LastValuatedPrice,
                LastValuationDate = db.LastValuationDate,
                NetWeight = db.NetWeight,
                ManageBatchNumbers = db.ManageBatchNumbers,
                ManageSerialNumbers = db.ManageSerialNumbers,
                Valid = db.Valid,
                Frozen = db.Frozen,
                CreateDate = db.CreateDate,
                UpdateDate = db.UpdateDate,

                ScrapTable = db.ScrapTableCode,
                Scrap = db.Scrap * 1,
                IVersion = db.IVersionCode,
                RawMaterial = db.RawMaterialCode,
                MaterialGroup = db.MaterialGroupCode,
                WareHouseRule = db.WareHouseRuleCode,
                CalculationSchema = db.CalculationSchemaCode,
                PictureName = db.PictureName,

                SellItem = db.SellItem,
                PurchaseItem = db.PurchaseItem,
                InventoryItem = db.InventoryItem,
                PlanningSystem = db.PlanningSystem,
                IssueMethod = db.IssueMethod,
                Phantom = db.Phantom,
                MinOrderQuantity = db.MinOrderQuantity,
                OrderMultiple = db.OrderMultiple,
                ReorderQuantity = db.ReorderQuantity,
                SetGlAccountsBy = db.SetGlAccountsBy != null
                                ? db.SetGlAccountsBy.Trim()
                                : null,
                ValuationMethod = db.ValuationMethod != null
                                ? db.ValuationMethod.Trim()
                                : null,

                ManageInventoryByWarehouse = db.ManageInventoryByWarehouse != null
                                           ? db.ManageInventoryByWarehouse.Trim()
                                           : null,

                InventoryUoMName = db.InventoryUoM != null
                                 ? db.InventoryUoM.UomName
                                 : null,

                CountingUoM = db.CountingUoMRef != null
                            ? db.CountingUoMRef.UomCode
                            : db.CountingUoM,

                CountingUoMName = db.CountingUoMRef != null
                                ? db.CountingUoMRef.UomName
                                : null,

                ItemsPerCountingUnit = db.ItemsPerCountingUnit,
                InventoryWeight1 = db.InventoryWeight1,

                InventoryWeight1Unit = db.InventoryWeight1Unit != null
                                         ? db.InventoryWeight1Unit.UnitName
                                         : null,

                InventoryWeight1UnitId = db.InventoryWeight1UnitId,

                InventoryWeight2 = db.InventoryWeight2,
                InventoryWeight2Unit = db.InventoryWeight2Unit != null
                                         ? db.InventoryWeight2Unit.UnitName
                                         : null,

                InventoryWeight2UnitId = db.InventoryWeight2UnitId,
                MinInventory = db.MinLevel,
                MaxInventory = db.MaxLevel,

                PurchaseUoM = db.PurchaseUoM,
                SalesUoM = db.SalesUoM,

                PurchaseLengthUoM = db.PurchaseLengthUnit != null
                                  ? db.PurchaseLengthUnit.UnitDisplay
                                  : null,

                PurchaseWidthUoM = db.PurchaseWidthUnit != null
                                 ? db.PurchaseWidthUnit.UnitDisplay
                                 : null,

                PurchaseHeightUoM = db.PurchaseHeightUnit != null
                                  ? db.PurchaseHeightUnit.UnitDisplay
                                  : null,

                LotSize = db.LotSize,
                CalcLotSize = db.CalcLotSize,
                CalcLotSizeProductionUnit = db.CalcLotSizeProductionUnit,
                DinStandard = db.DinStandard,
                DrawingNumber = db.DrawingNumber,
                BeasLeadTime = db.BeasLeadTime,
                Disposition = db.Disposition,
                ResponsiblePerson = db.ResponsiblePerson,
                CostCenter = db.CostCenter,
                LotSizeProductionUoM = db.LotSizeProductionUoM,
                BatchSerialDetermination = db.BatchSerialDetermination,
                ProductionRelease = db.ProductionRelease,
                MPS = db.MPS,
                Priority = db.Priority,
                SpecificGravity = db.SpecificGravity,
                GrossWeight = db.GrossWeight,
                CountryOfOrigin = db.CountryOfOrigin,
                ShelfLife = db.ShelfLife,
                CalculationPrice = db.CalculationPrice,
                VersionControl = db.VersionControl,
                Accumulation = db.Accumulation,
                ProductionUoM = db.ProductionUoM,
                ShortVariantDefinitionsRaw = db.ShortVariantDefinitionsRaw,

                UoMGroupEntry = db.UoMGroupEntry,
                PurchaseLength = db.PurchaseLength,
                PurchaseWidth = db.PurchaseWidth,
                PurchaseHeight = db.PurchaseHeight,
                PurchaseConversionFactor = db.PurchaseConversionFactor,
                SA = db.SA,
                AdvancedRuleType = db.AdvancedRuleType,
                AutoSerialOnReceipt = db.AutoSerialOnReceipt,
                SalesConversionFactor = db.SalesConversionFactor,
                PurchaseUoMEntry = db.PurchaseUoMEntry,
                SalesUoMEntry = db.SalesUoMEntry,
                NoDiscountGroups = db.NoDiscountGroups,
                IssuePrimarilyBy = db.IssuePrimarilyBy,
                ManagementMethod = db.ManagementMethod,
                PricingUnit = db.PricingUnit,
                InventoryUoMEntry = db.InventoryUoMEntry,

                TaxCodeAR = db.TaxCodeAR,

                PurchaseHeight2 = db.PurchaseHeight2,
                PurchaseLength2 = db.PurchaseLength2,
                PurchaseWidth2 = db.PurchaseWidth2,
                PurchaseVolume = db.PurchaseVolume,
                PurchaseWeight1 = db.PurchaseWeight1,
                PurchaseWeight2 = db.PurchaseWeight2,

                PurchaseHeight2UnitId = db.PurchaseHeight2UnitId,
                PurchaseLength2UnitId = db.PurchaseLength2UnitId,
                PurchaseWidth2UnitId = db.PurchaseWidth2UnitId,
                PurchaseVolumeUnitId = db.PurchaseVolumeUnitId,
                PurchaseWeight1UnitId = db.PurchaseWeight1UnitId,
                PurchaseWeight2UnitId = db.PurchaseWeight2UnitId,
                PurchasePackagingUoM = db.PurchasePackagingUoM,

                PurchaseQuantityPerPackage = db.PurchaseQuantityPerPackage,

                SalesHeight1 = db.SalesHeight1,
                SalesHeight2 = db.SalesHeight2,
                SalesLength1 = db.SalesLength1,
                SalesLength2 = db.SalesLength2,
                SalesWidth1 = db.SalesWidth1,
                SalesWidth2 = db.SalesWidth2,
                SalesVolume = db.SalesVolume,
                SalesWeight2 = db.SalesWeight2,

                SalesHeight1UnitId = db.SalesHeight1UnitId,
                SalesHeight2UnitId = db.SalesHeight2UnitId,
                SalesLength1UnitId = db.SalesLength1UnitId,
                SalesLength2UnitId = db.SalesLength2UnitId,
                SalesWidth1UnitId = db.SalesWidth1UnitId,
                SalesWidth2UnitId = db.SalesWidth2UnitId,
                SalesVolumeUnitId = db.SalesVolumeUnitId,
                SalesWeight1UnitId = db.SalesWeight1UnitId,
                SalesWeight2UnitId = db.SalesWeight2UnitId,
                SalesPackagingUoM = db.SalesPackagingUoM,
                SalesQuantityPerPackage = db.SalesQuantityPerPackage,

                WorkOrderRoundTypeDefault =
                    db.InventoryUoM != null && db.InventoryUoM.UnitOfMeasureBeas != null
                        ? db.InventoryUoM.UnitOfMeasureBeas.BomRoundingType
                        : null,

                WorkOrderRoundDecDefault =
                    db.InventoryUoM != null && db.InventoryUoM.UnitOfMeasureBeas != null
                        ? db.InventoryUoM.UnitOfMeasureBeas.BomRoundingDecimals
                        : null
            };

    // ==========================================================
    // ✅ Map ItemDto → ItemDomain
    // ==========================================================
    public static ItemDomain FromDtoToDomain(ItemDto dto) => new ItemDomain
    {
        ItemCode = dto.ItemCode,
        Series = dto.Series,
        ItemName = dto.ItemName,
        ForeignName = dto.ForeignName,
        MatchCode = dto.MatchCode,
        ItemsGroupCode = dto.ItemsGroupCode,
        BarCode = dto.BarCode,
        InventoryUoMCode = dto.InventoryUoM,
        ProcurementMethod = dto.ProcurementMethod,
        TreeType = dto.TreeType,
        DefaultWarehouse = dto.DefaultWarehouse,
        PreferredVendor = dto.PreferredVendor,
        LeadTime = dto.LeadTime,
        NetWeight = dto.NetWeight,
        ManageBatchNumbers = dto.ManageBatchNumbers,
        ManageSerialNumbers = dto.ManageSerialNumbers,
        PictureName = dto.PictureName,
        SellItem = dto.SellItem,
        PurchaseItem = dto.PurchaseItem,
        InventoryItem = dto.InventoryItem,
        PlanningSystem = dto.PlanningSystem,
        IssueMethod = dto.IssueMethod,
        Phantom = dto.Phantom,
        MinOrderQuantity = dto.MinOrderQuantity,
        ReorderQuantity = dto.ReorderQuantity,
        SetGlAccountsBy = dto.SetGlAccountsBy,
        ValuationMethod = dto.ValuationMethod,
        ManageInventoryByWarehouse = dto.ManageInventoryByWarehouse,
        CountingUoM = dto.CountingUoM,
        ItemsPerCountingUnit = dto.ItemsPerCountingUnit,
        MinInventory = dto.MinInventory,
        MaxInventory = dto.MaxInventory,
        PurchaseUoM = dto.PurchaseUoM,
        SalesUoM = dto.SalesUoM,
        ScrapTableCode = dto.ScrapTable,
        Scrap = dto.Scrap,
        IVersionCode = dto.IVersion,
        RawMaterialCode = dto.RawMaterial,
        MaterialGroupCode = dto.MaterialGroup,
        WareHouseRuleCode = dto.WareHouseRule,
        CalculationSchemaCode = dto.CalculationSchema,
        LotSize = dto.LotSize,
        CalcLotSize = dto.CalcLotSize,
        CalcLotSizeProductionUnit = dto.CalcLotSizeProductionUnit,
        DinStandard = dto.DinStandard,
        DrawingNumber = dto.DrawingNumber,
        BeasLeadTime = dto.BeasLeadTime,
        Disposition = dto.Disposition,
        ResponsiblePerson = dto.ResponsiblePerson,
        CostCenter = dto.CostCenter,
        LotSizeProductionUoM = dto.LotSizeProductionUoM,
        BatchSerialDetermination = dto.BatchSerialDetermination,
        ProductionRelease = dto.ProductionRelease,
        MPS = dto.MPS,
        Priority = dto.Priority,
        SpecificGravity = dto.SpecificGravity,
        GrossWeight = dto.GrossWeight,
        CountryOfOrigin = dto.CountryOfOrigin,
        ShelfLife = dto.ShelfLife,
        CalculationPrice = dto.CalculationPrice,
        VersionControl = dto.VersionControl,
        Accumulation = dto.Accumulation,
        Valid = dto.Valid,
        ActiveFrom = dto.ActiveFrom,
        ActiveTo = dto.ActiveTo,
        ActiveRemarks = dto.ActiveRemarks,
        Frozen = dto.Frozen,
        InactiveFrom = dto.InactiveFrom,
        InactiveTo = dto.InactiveTo,
        InactiveRemarks = dto.InactiveRemarks,
        ItemRemarks = dto.ItemRemarks,
    };


    /// <summary>
    /// Field names here differ from the domain names in places, so a maintainer must edit the key,
    /// not the property, to change what the receiver sees: PreferredVendor goes out as
    /// "Mainsupplier", NetWeight as "SalesUnitWeight1", ReorderQuantity as "DesiredInventory",
    /// ItemRemarks as "User_Text", and the Active and Inactive periods as Valid and Frozen. Keys
    /// starting with "U_" carry the item's add-on fields. Dates are sent as text of the form
    /// four-digit year, two-digit month and two-digit day, with time of day dropped.
    /// </summary>
    public static Dictionary<string, object> BuildSapSLRequest(ItemDomain domain)
    {
        // The index initializer assigns through the indexer, so a key written twice keeps the last
        // value and raises no error; keep each key unique when adding fields. The ?. before each
        // ToString("yyyy-MM-dd") leaves an unset date as null instead of throwing, which lets the
        // filter below remove it. Values are boxed into object, so the declared type of each
        // domain property decides the JSON-style type the receiver gets, for example a number
        // stays numeric rather than becoming text.
        var body = new Dictionary<string, object>
        {
            ["ItemCode"] = domain.ItemCode,
            ["Series"] = domain.Series,
            ["ItemName"] = domain.ItemName,
            ["ForeignName"] = domain.ForeignName,
            ["ItemsGroupCode"] = domain.ItemsGroupCode,
            ["BarCode"] = domain.BarCode,
            ["InventoryUOM"] = domain.InventoryUoMCode,
            ["ProcurementMethod"] = domain.ProcurementMethod,
            ["TreeType"] = domain.TreeType,
            ["DefaultWarehouse"] = domain.DefaultWarehouse,
            ["Mainsupplier"] = domain.PreferredVendor,
            ["LeadTime"] = domain.LeadTime,
            ["SalesUnitWeight1"] = domain.NetWeight,
            ["ManageBatchNumbers"] = domain.ManageBatchNumbers,
            ["ManageSerialNumbers"] = domain.ManageSerialNumbers,

            ["Valid"] = domain.Valid,
            ["ValidFrom"] = domain.ActiveFrom?.ToString("yyyy-MM-dd"),
            ["ValidTo"] = domain.ActiveTo?.ToString("yyyy-MM-dd"),
            ["ValidRemarks"] = domain.ActiveRemarks,

            ["Frozen"] = domain.Frozen,
            ["FrozenFrom"] = domain.InactiveFrom?.ToString("yyyy-MM-dd"),
            ["FrozenTo"] = domain.InactiveTo?.ToString("yyyy-MM-dd"),
            ["FrozenRemarks"] = domain.InactiveRemarks,

            ["User_Text"] = domain.ItemRemarks,

            ["SalesItem"] = domain.SellItem,
            ["PurchaseItem"] = domain.PurchaseItem,
            ["InventoryItem"] = domain.InventoryItem,
            ["PlanningSystem"] = domain.PlanningSystem,
            ["IssueMethod"] = domain.IssueMethod,
            ["IsPhantom"] = domain.Phantom,
            ["MinOrderQuantity"] = domain.MinOrderQuantity,
            ["MinInventory"] = domain.MinInventory,
            ["MaxInventory"] = domain.MaxInventory,
            ["DesiredInventory"] = domain.ReorderQuantity,
            ["ManageStockByWarehouse"] = domain.ManageInventoryByWarehouse,
            ["PurchaseUnit"] = domain.PurchaseUoM,
            ["SalesUnit"] = domain.SalesUoM,

            ["U_verschn"] = domain.ScrapTableCode,
            ["U_aussch"] = domain.Scrap,
            ["U_beas_ver"] = domain.IVersionCode,
            ["U_wst_id"] = domain.RawMaterialCode,
            ["U_gruppe"] = domain.MaterialGroupCode,
            ["U_beas_BinGroup"] = domain.WareHouseRuleCode,
            ["U_kalksche"] = domain.CalculationSchemaCode,
            ["U_losgr"] = domain.LotSize,
            ["U_losgr_ka"] = domain.CalcLotSize,
            ["U_beas_CalcLotsizeWoUnit"] = domain.CalcLotSizeProductionUnit,
            ["U_din"] = domain.DinStandard,
            ["U_znr"] = domain.DrawingNumber,
            ["U_wbz"] = domain.BeasLeadTime,
            ["U_dispo"] = domain.Disposition,
            ["U_sachb_id"] = domain.ResponsiblePerson,
            ["U_prccode"] = domain.CostCenter,
            ["U_beas_prlotsizeU"] = domain.LotSizeProductionUoM,
            ["U_batchroh"] = domain.BatchSerialDetermination,
            ["U_beas_prodrelease"] = domain.ProductionRelease,
            ["U_beas_mps"] = domain.MPS,
            ["U_beasprio"] = domain.Priority,
            ["U_spezgew"] = domain.SpecificGravity,
            ["U_brgew"] = domain.GrossWeight,
            ["U_uland"] = domain.CountryOfOrigin,
            ["U_haltbark"] = domain.ShelfLife,
            ["U_kalk_pr"] = domain.CalculationPrice,
            ["U_beas_VerControl"] = domain.VersionControl,
            ["U_beas_kumulierung"] = domain.Accumulation
        };

        // Removes every entry whose value is null, so an unset property is left out of the body
        // entirely instead of being sent as an explicit null. Values that are set but empty or
        // zero, such as an empty string, 0 or false, are not null and stay in. For example, if
        // ActiveFrom is unset, ValidFrom maps to null in the initializer and is dropped here,
        // while Valid is still sent. A side effect is that this body cannot be used to clear a
        // field on the receiver by sending null. The source is already a dictionary, so
        // ToDictionary cannot hit a duplicate key.
        return body.Where(kvp => kvp.Value != null).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }
}
