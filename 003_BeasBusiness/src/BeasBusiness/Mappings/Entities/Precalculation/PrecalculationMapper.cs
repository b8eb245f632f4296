/*
 * Converts precalculation records between a database row, a DTO and a domain object, in the order
 * DB → DTO → domain for reads and domain → DB for writes. The DB-to-DTO mapping is an expression
 * tree, so a LINQ provider can use it as a query projection. It turns stored flags into booleans:
 * integer 1 for most flags, and the text "J" for ManualWeight. It also derives CalculateAutomatic
 * and NeedsCalculation. When the stored CalculateAutomatic is null, both follow ActualPrice, so
 * ActualPrice 1 gives automatic false and needs true. Otherwise a stored 1 gives automatic true
 * and needs false, and a stored 0 gives the reverse.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.Precalculation;

namespace BeasBusiness.Mappings.Entities.Precalculation
{
    /// <summary>
    /// Mapeo estático AOT-friendly entre PrecalculationDB (DB) y PrecalculationDto/PrecalculationDomain.
    /// </summary>
    internal static class PrecalculationMapper
    {
        /// <summary>
        /// Expresión DB→DTO con tipos primitivos (AOT-safe, traducible a SQL).
        /// </summary>
        public static readonly Expression<Func<PrecalculationDB, PrecalculationDto>> FromDbToDto =
            db => new PrecalculationDto
            {
                Id = db.Id,
                PrecalcNumber = db.PrecalcNumber,
                QuotationNumber = db.QuotationNumber,
                DocEntry = db.DocEntry,
                DocNum = db.DocNum,
                CustomerCode = db.CustomerCode,
                CustomerName = db.CustomerName,
                CompletionDate = db.CompletionDate,
                Project = db.Project,
                TaskId = db.TaskId,
                ProductionOrder = db.ProductionOrder,
                Description = db.Description,
                ItemCode = db.ItemCode,
                Version = db.Version,
                ShortVariant = db.ShortVariant,
                ConfigurationId = db.ConfigurationId,
                DrawingNumber = db.DrawingNumber,
                RoutingId = db.RoutingId,
                BomItemCode = db.BomItemCode,
                CustomerItemCode = db.CustomerItemCode,
                CustomerDrawingNumber = db.CustomerDrawingNumber,
                Info = db.Info,
                NotificationInfo = db.NotificationInfo,
                Price1 = db.Price1,
                Price2 = db.Price2,
                Price3 = db.Price3,
                Price4 = db.Price4,
                Quantity1 = db.Quantity1,
                Quantity2 = db.Quantity2,
                Quantity3 = db.Quantity3,
                Quantity4 = db.Quantity4,
                NetWeight = db.NetWeight,
                GrossWeight = db.GrossWeight,
                WeightUoM = db.WeightUoM,
                WeightFactor = db.WeightFactor,
                ManualWeight = db.ManualWeight == "J",
                SchemaId = db.SchemaId,
                MaterialValuation = db.MaterialValuation,
                MaterialValuation2 = db.MaterialValuation2,
                SpecialPrice = db.SpecialPrice == 1,
                BlanketAgreementPrice = db.BlanketAgreementPrice == 1,
                ActualPrice = db.ActualPrice == 1 ? true : false,
                CalculateAutomatic = db.CalculateAutomatic == null
                                   ? (db.ActualPrice == 1 ? false : true)
                                   : (db.CalculateAutomatic == 1 ? true : false),
                NeedsCalculation = db.CalculateAutomatic == null
                                 ? (db.ActualPrice == 1 ? true : false)
                                 : (db.CalculateAutomatic == 0 ? true : false),
                OneLevel = db.OneLevel == 1,
                DisplayUnit = db.DisplayUnit,
                WasteTable = db.WasteTable,
                ScrapPercent = db.ScrapPercent,
                Waste1 = db.Waste1,
                Waste2 = db.Waste2,
                Waste3 = db.Waste3,
                Waste4 = db.Waste4,
                ChangedBy = db.ChangedBy,
                ChangeDate = db.ChangeDate,
                ChangeReason = db.ChangeReason,
                Udf1 = db.Udf1,
                Udf2 = db.Udf2,
                Udf3 = db.Udf3,
                Udf4 = db.Udf4,
                ValuationDate = db.ValuationDate,
                BranchId = db.BranchId,
                BranchName = db.BranchName,
                WarehouseCode = db.WarehouseCode,
                CostRate = db.CostRate,
                DisplayLos = db.DisplayLos,
                DisplayQuantity = db.DisplayQuantity,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser
            };

        /// <summary>
        /// Proyecta el DTO completo al Domain.
        /// </summary>
        public static PrecalculationDomain FromDtoToDomain(PrecalculationDto dto)
        {
            // Code-like strings go through Clean, so blank values become null. Description is only
            // trimmed, so a whitespace-only description becomes an empty string, not null.
            // CustomerName, ChangeReason, Info and the Udf fields are copied unchanged.
            // CalculateAutomatic stays nullable so the write path can tell an unset value from an
            // explicit one. A null ActualPrice becomes false. Id, PrecalcNumber, ValuationDate,
            // CostRate, NeedsCalculation and the timestamps are not carried into the domain
            // object.
            return new PrecalculationDomain
            {
                ItemCode = Clean(dto.ItemCode),
                Version = Clean(dto.Version),
                ShortVariant = Clean(dto.ShortVariant),
                ConfigurationId = dto.ConfigurationId,
                BomItemCode = Clean(dto.BomItemCode),
                RoutingId = Clean(dto.RoutingId),
                SchemaId = Clean(dto.SchemaId),
                MaterialValuation = Clean(dto.MaterialValuation),
                MaterialValuation2 = Clean(dto.MaterialValuation2),
                OneLevel = dto.OneLevel,
                Description = dto.Description?.Trim(),
                DrawingNumber = Clean(dto.DrawingNumber),
                Project = Clean(dto.Project),
                TaskId = dto.TaskId,
                CustomerCode = Clean(dto.CustomerCode),
                CustomerName = dto.CustomerName,
                CustomerItemCode = Clean(dto.CustomerItemCode),
                CustomerDrawingNumber = Clean(dto.CustomerDrawingNumber),
                ChangedBy = Clean(dto.ChangedBy),
                ChangeDate = dto.ChangeDate,
                ChangeReason = dto.ChangeReason,
                Info = dto.Info,
                NotificationInfo = dto.NotificationInfo,
                CompletionDate = dto.CompletionDate,
                WarehouseCode = Clean(dto.WarehouseCode),
                BranchId = dto.BranchId,
                BranchName = Clean(dto.BranchName),
                SpecialPrice = dto.SpecialPrice,
                BlanketAgreementPrice = dto.BlanketAgreementPrice,
                ActualPrice = dto.ActualPrice ?? false,
                CalculateAutomatic = dto.CalculateAutomatic,
                DisplayUnit = Clean(dto.DisplayUnit),
                Quantity1 = dto.Quantity1,
                Quantity2 = dto.Quantity2,
                Quantity3 = dto.Quantity3,
                Quantity4 = dto.Quantity4,
                Price1 = dto.Price1,
                Price2 = dto.Price2,
                Price3 = dto.Price3,
                Price4 = dto.Price4,
                ManualWeight = dto.ManualWeight,
                NetWeight = dto.NetWeight,
                GrossWeight = dto.GrossWeight,
                WeightUoM = Clean(dto.WeightUoM),
                WeightFactor = dto.WeightFactor,
                WasteTable = Clean(dto.WasteTable),
                ScrapPercent = dto.ScrapPercent,
                Udf1 = dto.Udf1,
                Udf2 = dto.Udf2,
                Udf3 = dto.Udf3,
                Udf4 = dto.Udf4
            };
        }

        /// <summary>
        /// Writes the domain values onto an existing DB entity in place rather than building a new
        /// one. isNew decides which fields may be written: some only on creation, some on every
        /// call.
        /// </summary>
        public static void FromDomainToDb(PrecalculationDomain domain, PrecalculationDB db, bool isNew)
        {
            // The identifying fields, from ItemCode through OneLevel, are set only when the row is
            // created. On an update the stored values are kept, even if the domain object holds
            // different ones.
            if (isNew)
            {
                // The null-forgiving operator assumes ItemCode is present. Clean turns a blank
                // item code into null, so callers must supply a non-blank code for new rows.
                db.ItemCode = domain.ItemCode!;
                // A null Version is stored as an empty string instead of null.
                db.Version = domain.Version ?? string.Empty;
                db.ShortVariant = domain.ShortVariant;
                db.ConfigurationId = domain.ConfigurationId;
                db.BomItemCode = domain.BomItemCode;
                db.RoutingId = domain.RoutingId;
                db.SchemaId = domain.SchemaId;
                db.MaterialValuation = domain.MaterialValuation;
                db.MaterialValuation2 = domain.MaterialValuation2;
                // Stored as 1/0 to match the read side, where OneLevel is true only for 1.
                db.OneLevel = domain.OneLevel ? 1 : 0;
            }

            db.Description = domain.Description;
            db.DrawingNumber = domain.DrawingNumber;
            db.Project = domain.Project;
            db.TaskId = domain.TaskId;
            db.CustomerCode = domain.CustomerCode;
            db.CustomerName = domain.CustomerName;
            db.CustomerItemCode = domain.CustomerItemCode;
            db.CustomerDrawingNumber = domain.CustomerDrawingNumber;
            db.ChangedBy = domain.ChangedBy;
            db.ChangeDate = domain.ChangeDate;
            db.ChangeReason = domain.ChangeReason;
            db.Info = domain.Info;
            db.NotificationInfo = domain.NotificationInfo;
            db.CompletionDate = domain.CompletionDate;
            db.WarehouseCode = domain.WarehouseCode;
            db.BranchId = domain.BranchId;
            db.BranchName = domain.BranchName;
            // These price flags are rewritten on every call as 1/0. The DB-to-DTO mapping reads
            // them back as true only for 1.
            db.SpecialPrice = domain.SpecialPrice ? 1 : 0;
            db.BlanketAgreementPrice = domain.BlanketAgreementPrice ? 1 : 0;
            db.ActualPrice = domain.ActualPrice ? 1 : 0;

            // On an update where the domain's CalculateAutomatic is null, the stored column is
            // left untouched. A stored null then keeps deriving the DTO's flags from ActualPrice.
            if (isNew || domain.CalculateAutomatic.HasValue)
            {
                // EffectiveCalculateAutomatic supplies the value here, not the nullable
                // CalculateAutomatic itself, so a new row always gets a concrete 1 or 0.
                db.CalculateAutomatic = domain.EffectiveCalculateAutomatic ? 1 : 0;
            }

            db.DisplayUnit = domain.DisplayUnit;
            // Quantity1 is assigned without a fallback. The other quantities, the prices and
            // ScrapPercent below turn null into 0.
            db.Quantity1 = domain.Quantity1;
            db.Quantity2 = domain.Quantity2 ?? 0;
            db.Quantity3 = domain.Quantity3 ?? 0;
            db.Quantity4 = domain.Quantity4 ?? 0;
            db.Price1 = domain.Price1 ?? 0;
            db.Price2 = domain.Price2 ?? 0;
            db.Price3 = domain.Price3 ?? 0;
            db.Price4 = domain.Price4 ?? 0;
            // Stored as "J" or "N". The read side treats only "J" as true, so any other stored
            // text reads back as false.
            db.ManualWeight = domain.ManualWeight ? "J" : "N";
            db.WasteTable = domain.WasteTable;
            db.ScrapPercent = domain.ScrapPercent ?? 0;
            db.Udf1 = domain.Udf1;
            db.Udf2 = domain.Udf2;
            db.Udf3 = domain.Udf3;
            db.Udf4 = domain.Udf4;

            // Weight fields are written only for new rows or when the weight is manual. For
            // example, an update with ManualWeight false and NetWeight 5 leaves the stored
            // NetWeight unchanged.
            if (isNew || domain.ManualWeight)
            {
                // Null weights and a null factor are stored as 0. A null WeightUoM is stored as
                // null.
                db.NetWeight = domain.NetWeight ?? 0;
                db.GrossWeight = domain.GrossWeight ?? 0;
                db.WeightUoM = domain.WeightUoM;
                db.WeightFactor = domain.WeightFactor ?? 0;
            }
        }

        /// <summary>
        /// Normalises optional text: null, "" and "  " all become null, and " A1 " becomes "A1".
        /// </summary>
        private static string? Clean(string? value)
        {
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }
}
