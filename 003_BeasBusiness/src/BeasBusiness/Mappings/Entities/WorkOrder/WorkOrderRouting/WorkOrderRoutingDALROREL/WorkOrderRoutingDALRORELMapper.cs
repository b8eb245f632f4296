/*
 * Converts work order routing rows of type WorkOrderRoutingTUPADB into four DTO shapes (tool,
 * utility, parallel, alternative) and copies edited DTOs back onto a row. Reading goes through
 * static expression trees rather than compiled delegates, so a LINQ provider such as EF Core can
 * translate them into a SQL select list. Writing goes through one ApplyDtoToDb overload per DTO.
 * Each overload calls the private ApplyShared for the columns all four shapes have in common, then
 * sets its own extra columns. The int Active column becomes the bool IsActive on the way out and 1
 * or 0 on the way back. Key and position columns are projected but never written back, so the
 * caller must supply a row whose key columns are already set.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL
{
    /// <summary>
    /// Holds no state. The four projection fields are static readonly, so each expression tree is
    /// built once when the class is first used and shared by every query. The tool and utility
    /// shapes read Description and DrawingNumber from the row itself and ToolTypeId from the Tool
    /// navigation. The parallel and alternative shapes read Description, BitmapId and ColorId from
    /// the Resource navigation. Each shape exposes the ToolPositionId column under its own property
    /// name. The null checks on Tool and Resource yield null for those fields when no related row
    /// is present.
    /// </summary>
    internal static class WorkOrderRoutingDALRORELMapper
    {
        // Projection: WorkOrderRoutingTUPADB → ToolDto (EF Core SQL-translatable)
        public static readonly Expression<Func<WorkOrderRoutingTUPADB, WorkOrderRoutingToolDto>> ToToolDto =
            db => new WorkOrderRoutingToolDto
            {
                DocEntry = db.DocEntry,
                LineNumber = db.LineNumber,
                PosId = db.PosId,
                ToolPositionId = db.ToolPositionId,
                ResourceType = db.ResourceType,
                SortPosition = db.SortPosition,
                IsActive = db.Active == 1,
                ToolCode = db.ToolCode,
                ToolTypeId = db.Tool != null ? db.Tool.ToolTypeId : null,
                Description = db.Description,
                DrawingNumber = db.DrawingNumber,
                Quantity = db.Quantity,
                SetupTime = db.SetupTime,
                ProcessTime = db.ProcessTime,
                QuantityPer = db.QuantityPer,
                QuantityTimePer = db.QuantityTimePer,
                AdditionalInfo = db.AdditionalInfo,
                Count = db.Count,
                Yield = db.Yield,
                TimeTypeId = db.TimeTypeId,
                WaitTime = db.WaitTime,
                WaitTimeType = db.WaitTimeType,
                Share = db.Share,
                Alternative = db.Alternative,
                WorkGroupType = db.WorkGroupType,
                OptimizedId = db.OptimizedId,
                IgnoreOwnResourcePrice = db.IgnoreOwnResourcePrice,
                AllowManualChange = db.AllowManualChange,
                QuantityScrap = db.QuantityScrap,
                CapacityPlanning = db.CapacityPlanning,
                ApsView = db.ApsView,
                MarginalCostPerMinute = db.MarginalCostPerMinute,
                FullCostPerMinute = db.FullCostPerMinute,
                TimeTypeGkPercent = db.TimeTypeGkPercent,
                TimeTypeVkPercent = db.TimeTypeVkPercent,
                DeterminedTime = db.DeterminedTime,
                WTimeTypeId = db.WTimeTypeId,
                KTimeTypeId = db.KTimeTypeId,
                CostPer = db.CostPer,
                CostCenter = db.CostCenter,
                OperatingDuration = db.OperatingDuration,
                OperatingTime = db.OperatingTime,
                MaintenanceCost = db.MaintenanceCost,
                MaintenanceCostPer = db.MaintenanceCostPer,
                TimeCostGk = db.TimeCostGk,
                TimeCostVk = db.TimeCostVk,
                TimeCostTimePer = db.TimeCostTimePer,
                WTimeTypeGkPercent = db.WTimeTypeGkPercent,
                WTimeTypeVkPercent = db.WTimeTypeVkPercent,
                KTimeTypeGkPercent = db.KTimeTypeGkPercent,
                KTimeTypeVkPercent = db.KTimeTypeVkPercent,
                GoodQuantity = db.GoodQuantity,
                GoodQuantityRu = db.GoodQuantityRu,
                ScrapQuantityActual = db.ScrapQuantityActual,
                ScrapQuantityActualRu = db.ScrapQuantityActualRu,
                ReceiptCount = db.ReceiptCount,
                WorkTime = db.WorkTime,
                TimeGrade = db.TimeGrade,
                StartTime = db.StartTime,
                EndTime = db.EndTime,
                UDF1 = db.UDF1,
                UDF2 = db.UDF2,
                UDF3 = db.UDF3,
                UDF4 = db.UDF4,
                UDF5 = db.UDF5,
                UDF6 = db.UDF6,
                UDF7 = db.UDF7,
                UDF8 = db.UDF8,
                UDF9 = db.UDF9,
                UDF10 = db.UDF10,
                UDF11 = db.UDF11,
                UDF12 = db.UDF12,
                UDF13 = db.UDF13,
                UDF14 = db.UDF14,
                UDF15 = db.UDF15,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser,
            };

        // Projection: WorkOrderRoutingTUPADB → UtilityDto
        public static readonly Expression<Func<WorkOrderRoutingTUPADB, WorkOrderRoutingUtilityDto>> ToUtilityDto =
            db => new WorkOrderRoutingUtilityDto
            {
                DocEntry = db.DocEntry,
                LineNumber = db.LineNumber,
                PosId = db.PosId,
                UtilityPositionId = db.ToolPositionId,
                ResourceType = db.ResourceType,
                SortPosition = db.SortPosition,
                IsActive = db.Active == 1,
                ToolCode = db.ToolCode,
                ToolTypeId = db.Tool != null ? db.Tool.ToolTypeId : null,
                Description = db.Description,
                DrawingNumber = db.DrawingNumber,
                Quantity = db.Quantity,
                SetupTime = db.SetupTime,
                ProcessTime = db.ProcessTime,
                QuantityPer = db.QuantityPer,
                QuantityTimePer = db.QuantityTimePer,
                AdditionalInfo = db.AdditionalInfo,
                Count = db.Count,
                Yield = db.Yield,
                TimeTypeId = db.TimeTypeId,
                WaitTime = db.WaitTime,
                WaitTimeType = db.WaitTimeType,
                Share = db.Share,
                Alternative = db.Alternative,
                WorkGroupType = db.WorkGroupType,
                OptimizedId = db.OptimizedId,
                IgnoreOwnResourcePrice = db.IgnoreOwnResourcePrice,
                AllowManualChange = db.AllowManualChange,
                QuantityScrap = db.QuantityScrap,
                CapacityPlanning = db.CapacityPlanning,
                ApsView = db.ApsView,
                MarginalCostPerMinute = db.MarginalCostPerMinute,
                FullCostPerMinute = db.FullCostPerMinute,
                TimeTypeGkPercent = db.TimeTypeGkPercent,
                TimeTypeVkPercent = db.TimeTypeVkPercent,
                UDF1 = db.UDF1,
                UDF2 = db.UDF2,
                UDF3 = db.UDF3,
                UDF4 = db.UDF4,
                UDF5 = db.UDF5,
                UDF6 = db.UDF6,
                UDF7 = db.UDF7,
                UDF8 = db.UDF8,
                UDF9 = db.UDF9,
                UDF10 = db.UDF10,
                UDF11 = db.UDF11,
                UDF12 = db.UDF12,
                UDF13 = db.UDF13,
                UDF14 = db.UDF14,
                UDF15 = db.UDF15,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser,
            };

        // Projection: WorkOrderRoutingTUPADB → ParallelDto
        public static readonly Expression<Func<WorkOrderRoutingTUPADB, WorkOrderRoutingParallelDto>> ToParallelDto =
            db => new WorkOrderRoutingParallelDto
            {
                DocEntry = db.DocEntry,
                LineNumber = db.LineNumber,
                PosId = db.PosId,
                ParallelPositionId = db.ToolPositionId,
                ResourceType = db.ResourceType,
                SortPosition = db.SortPosition,
                IsActive = db.Active == 1,
                ToolCode = db.ToolCode,
                Description = db.Resource != null ? db.Resource.Description : null,
                BitmapId = db.Resource != null ? db.Resource.BitmapId : null,
                ColorId = db.Resource != null ? db.Resource.ColorId : null,
                Quantity = db.Quantity,
                SetupTime = db.SetupTime,
                ProcessTime = db.ProcessTime,
                QuantityPer = db.QuantityPer,
                QuantityTimePer = db.QuantityTimePer,
                AdditionalInfo = db.AdditionalInfo,
                Count = db.Count,
                Yield = db.Yield,
                TimeTypeId = db.TimeTypeId,
                WaitTime = db.WaitTime,
                WaitTimeType = db.WaitTimeType,
                Share = db.Share,
                Alternative = db.Alternative,
                WorkGroupType = db.WorkGroupType,
                OptimizedId = db.OptimizedId,
                IgnoreOwnResourcePrice = db.IgnoreOwnResourcePrice,
                AllowManualChange = db.AllowManualChange,
                QuantityScrap = db.QuantityScrap,
                CapacityPlanning = db.CapacityPlanning,
                ApsView = db.ApsView,
                MarginalCostPerMinute = db.MarginalCostPerMinute,
                FullCostPerMinute = db.FullCostPerMinute,
                TimeTypeGkPercent = db.TimeTypeGkPercent,
                TimeTypeVkPercent = db.TimeTypeVkPercent,
                GoodQuantity = db.GoodQuantity,
                GoodQuantityRu = db.GoodQuantityRu,
                ScrapQuantityActual = db.ScrapQuantityActual,
                ScrapQuantityActualRu = db.ScrapQuantityActualRu,
                ReceiptCount = db.ReceiptCount,
                WorkTime = db.WorkTime,
                TimeGrade = db.TimeGrade,
                StartTime = db.StartTime,
                EndTime = db.EndTime,
                UDF1 = db.UDF1,
                UDF2 = db.UDF2,
                UDF3 = db.UDF3,
                UDF4 = db.UDF4,
                UDF5 = db.UDF5,
                UDF6 = db.UDF6,
                UDF7 = db.UDF7,
                UDF8 = db.UDF8,
                UDF9 = db.UDF9,
                UDF10 = db.UDF10,
                UDF11 = db.UDF11,
                UDF12 = db.UDF12,
                UDF13 = db.UDF13,
                UDF14 = db.UDF14,
                UDF15 = db.UDF15,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser,
            };

        // Projection: WorkOrderRoutingTUPADB → AlternativeDto
        public static readonly Expression<Func<WorkOrderRoutingTUPADB, WorkOrderRoutingAlternativeDto>> ToAlternativeDto =
            db => new WorkOrderRoutingAlternativeDto
            {
                DocEntry = db.DocEntry,
                LineNumber = db.LineNumber,
                PosId = db.PosId,
                AlternativePositionId = db.ToolPositionId,
                ResourceType = db.ResourceType,
                SortPosition = db.SortPosition,
                IsActive = db.Active == 1,
                ToolCode = db.ToolCode,
                Description = db.Resource != null ? db.Resource.Description : null,
                BitmapId = db.Resource != null ? db.Resource.BitmapId : null,
                ColorId = db.Resource != null ? db.Resource.ColorId : null,
                Quantity = db.Quantity,
                SetupTime = db.SetupTime,
                ProcessTime = db.ProcessTime,
                QuantityPer = db.QuantityPer,
                QuantityTimePer = db.QuantityTimePer,
                AdditionalInfo = db.AdditionalInfo,
                Count = db.Count,
                Yield = db.Yield,
                TimeTypeId = db.TimeTypeId,
                WaitTime = db.WaitTime,
                WaitTimeType = db.WaitTimeType,
                Share = db.Share,
                Alternative = db.Alternative,
                WorkGroupType = db.WorkGroupType,
                OptimizedId = db.OptimizedId,
                IgnoreOwnResourcePrice = db.IgnoreOwnResourcePrice,
                AllowManualChange = db.AllowManualChange,
                QuantityScrap = db.QuantityScrap,
                CapacityPlanning = db.CapacityPlanning,
                ApsView = db.ApsView,
                MarginalCostPerMinute = db.MarginalCostPerMinute,
                FullCostPerMinute = db.FullCostPerMinute,
                TimeTypeGkPercent = db.TimeTypeGkPercent,
                TimeTypeVkPercent = db.TimeTypeVkPercent,
                GoodQuantity = db.GoodQuantity,
                GoodQuantityRu = db.GoodQuantityRu,
                ScrapQuantityActual = db.ScrapQuantityActual,
                ScrapQuantityActualRu = db.ScrapQuantityActualRu,
                ReceiptCount = db.ReceiptCount,
                WorkTime = db.WorkTime,
                TimeGrade = db.TimeGrade,
                StartTime = db.StartTime,
                EndTime = db.EndTime,
                UDF1 = db.UDF1,
                UDF2 = db.UDF2,
                UDF3 = db.UDF3,
                UDF4 = db.UDF4,
                UDF5 = db.UDF5,
                UDF6 = db.UDF6,
                UDF7 = db.UDF7,
                UDF8 = db.UDF8,
                UDF9 = db.UDF9,
                UDF10 = db.UDF10,
                UDF11 = db.UDF11,
                UDF12 = db.UDF12,
                UDF13 = db.UDF13,
                UDF14 = db.UDF14,
                UDF15 = db.UDF15,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser,
            };

        /// <summary>
        /// Writes a tool DTO onto an existing row: the shared columns via ApplyShared, then
        /// Description, DrawingNumber and the tool-only time and cost columns. ToolTypeId is not
        /// written because the projection reads it from the Tool navigation, not from a column of
        /// this row. Columns that ToToolDto reads but this method never sets keep whatever value
        /// the row already holds. These include GoodQuantity, ScrapQuantityActual, ReceiptCount,
        /// WorkTime, TimeGrade, StartTime, EndTime and the created and modified stamps.
        /// </summary>
        public static void ApplyDtoToDb(WorkOrderRoutingToolDto d, WorkOrderRoutingTUPADB db) {
            // None of the columns set below are also set by ApplyShared, so the two steps never
            // overwrite each other and their order does not change the result. The argument list
            // must follow ApplyShared's parameter order exactly.
            ApplyShared(db, d.SortPosition, d.IsActive, d.ToolCode, d.Quantity, d.SetupTime, d.ProcessTime, d.QuantityPer, d.QuantityTimePer, d.AdditionalInfo, d.Count, d.Yield, d.TimeTypeId, d.WaitTime, d.WaitTimeType, d.Share, d.Alternative, d.WorkGroupType, d.OptimizedId, d.IgnoreOwnResourcePrice, d.AllowManualChange, d.QuantityScrap, d.CapacityPlanning, d.ApsView, d.MarginalCostPerMinute, d.FullCostPerMinute, d.TimeTypeGkPercent, d.TimeTypeVkPercent, d.UDF1, d.UDF2, d.UDF3, d.UDF4, d.UDF5, d.UDF6, d.UDF7, d.UDF8, d.UDF9, d.UDF10, d.UDF11, d.UDF12, d.UDF13, d.UDF14, d.UDF15);
            // Description and DrawingNumber are plain columns of this row for tools and utilities;
            // a null on the DTO clears the stored value.
            db.Description = d.Description;
            db.DrawingNumber = d.DrawingNumber;
            // DeterminedTime and the W and K time type ids exist only on the tool DTO, so only
            // this overload writes them; for the other shapes they stay as loaded.
            db.DeterminedTime = d.DeterminedTime;
            db.WTimeTypeId = d.WTimeTypeId;
            db.KTimeTypeId = d.KTimeTypeId;
            // CostPer through TimeCostTimePer are copied one-to-one with no derivation between
            // them, so a change to one value on the DTO never alters another here.
            db.CostPer = d.CostPer;
            db.CostCenter = d.CostCenter;
            db.OperatingDuration = d.OperatingDuration;
            db.OperatingTime = d.OperatingTime;
            db.MaintenanceCost = d.MaintenanceCost;
            db.MaintenanceCostPer = d.MaintenanceCostPer;
            db.TimeCostGk = d.TimeCostGk;
            db.TimeCostVk = d.TimeCostVk;
            db.TimeCostTimePer = d.TimeCostTimePer;
            // The K percentages are written before the W ones, while the projection reads W first.
            // Each line targets a different column, so this order has no effect.
            db.KTimeTypeGkPercent = d.KTimeTypeGkPercent;
            db.KTimeTypeVkPercent = d.KTimeTypeVkPercent;
            db.WTimeTypeGkPercent = d.WTimeTypeGkPercent;
            db.WTimeTypeVkPercent = d.WTimeTypeVkPercent;
        }

        /// <summary>
        /// Writes a utility DTO: the shared columns plus Description and DrawingNumber. The utility
        /// projection reads neither the tool-only cost and time columns nor the actual-quantity
        /// columns, and this overload writes none of them either. Those columns therefore keep
        /// their stored values when a utility row is saved.
        /// </summary>
        public static void ApplyDtoToDb(WorkOrderRoutingUtilityDto d, WorkOrderRoutingTUPADB db) {
            ApplyShared(db, d.SortPosition, d.IsActive, d.ToolCode, d.Quantity, d.SetupTime, d.ProcessTime, d.QuantityPer, d.QuantityTimePer, d.AdditionalInfo, d.Count, d.Yield, d.TimeTypeId, d.WaitTime, d.WaitTimeType, d.Share, d.Alternative, d.WorkGroupType, d.OptimizedId, d.IgnoreOwnResourcePrice, d.AllowManualChange, d.QuantityScrap, d.CapacityPlanning, d.ApsView, d.MarginalCostPerMinute, d.FullCostPerMinute, d.TimeTypeGkPercent, d.TimeTypeVkPercent, d.UDF1, d.UDF2, d.UDF3, d.UDF4, d.UDF5, d.UDF6, d.UDF7, d.UDF8, d.UDF9, d.UDF10, d.UDF11, d.UDF12, d.UDF13, d.UDF14, d.UDF15);
            // Unlike the parallel and alternative shapes, the utility shape both reads and writes
            // Description on the row itself.
            db.Description = d.Description;
            db.DrawingNumber = d.DrawingNumber;
        }

        /// <summary>
        /// Writes a parallel DTO using only the shared columns. In ToParallelDto, Description,
        /// BitmapId and ColorId come from the related Resource row, so changing them on the DTO is
        /// not saved by this method. The actual-quantity fields that this shape projects are also
        /// left untouched.
        /// </summary>
        public static void ApplyDtoToDb(WorkOrderRoutingParallelDto d, WorkOrderRoutingTUPADB db) {
            // Only ApplyShared runs here; no column is specific to the parallel shape, and the
            // argument order matches the other overloads.
            ApplyShared(db, d.SortPosition, d.IsActive, d.ToolCode, d.Quantity, d.SetupTime, d.ProcessTime, d.QuantityPer, d.QuantityTimePer, d.AdditionalInfo, d.Count, d.Yield, d.TimeTypeId, d.WaitTime, d.WaitTimeType, d.Share, d.Alternative, d.WorkGroupType, d.OptimizedId, d.IgnoreOwnResourcePrice, d.AllowManualChange, d.QuantityScrap, d.CapacityPlanning, d.ApsView, d.MarginalCostPerMinute, d.FullCostPerMinute, d.TimeTypeGkPercent, d.TimeTypeVkPercent, d.UDF1, d.UDF2, d.UDF3, d.UDF4, d.UDF5, d.UDF6, d.UDF7, d.UDF8, d.UDF9, d.UDF10, d.UDF11, d.UDF12, d.UDF13, d.UDF14, d.UDF15);
        }

        /// <summary>
        /// Writes an alternative DTO exactly as the parallel overload does: shared columns only,
        /// with the Resource-sourced Description, BitmapId and ColorId not written back. The DTO's
        /// own Alternative value is among the shared columns and is saved.
        /// </summary>
        public static void ApplyDtoToDb(WorkOrderRoutingAlternativeDto d, WorkOrderRoutingTUPADB db) {
            ApplyShared(db, d.SortPosition, d.IsActive, d.ToolCode, d.Quantity, d.SetupTime, d.ProcessTime, d.QuantityPer, d.QuantityTimePer, d.AdditionalInfo, d.Count, d.Yield, d.TimeTypeId, d.WaitTime, d.WaitTimeType, d.Share, d.Alternative, d.WorkGroupType, d.OptimizedId, d.IgnoreOwnResourcePrice, d.AllowManualChange, d.QuantityScrap, d.CapacityPlanning, d.ApsView, d.MarginalCostPerMinute, d.FullCostPerMinute, d.TimeTypeGkPercent, d.TimeTypeVkPercent, d.UDF1, d.UDF2, d.UDF3, d.UDF4, d.UDF5, d.UDF6, d.UDF7, d.UDF8, d.UDF9, d.UDF10, d.UDF11, d.UDF12, d.UDF13, d.UDF14, d.UDF15);
        }

        /// <summary>
        /// Copies the columns common to all four DTO shapes. Parameters are positional, and many
        /// share a type: fifteen string? UDF values plus several decimal? and int? values. A
        /// swapped argument at a call site therefore still compiles and silently lands in the wrong
        /// column, so each caller must keep this exact order. Every value, including null, is
        /// written as given, so a null on the DTO clears the column rather than leaving it alone.
        /// DocEntry, LineNumber, PosId, ToolPositionId and ResourceType are not parameters, so the
        /// row's identity and resource type are never altered here.
        /// </summary>
        private static void ApplyShared(WorkOrderRoutingTUPADB db, int? sortPosition, bool isActive, string? toolCode, int? quantity, decimal? setupTime, decimal? processTime, decimal? quantityPer, int? quantityTimePer, string? additionalInfo, decimal? count, decimal? @yield, string? timeTypeId, int? waitTime, int? waitTimeType, decimal? share, int? alternative, string? workGroupType, int? optimizedId, int? ignoreOwnResourcePrice, int? allowManualChange, decimal? quantityScrap, int? capacityPlanning, int? apsView, decimal? marginalCostPerMinute, decimal? fullCostPerMinute, decimal? timeTypeGkPercent, decimal? timeTypeVkPercent, string? udf1, string? udf2, string? udf3, string? udf4, string? udf5, string? udf6, string? udf7, string? udf8, string? udf9, string? udf10, string? udf11, string? udf12, string? udf13, string? udf14, string? udf15) {
            db.SortPosition = sortPosition;
            // Active is stored as an int while the DTO carries a bool. The projections read Active
            // == 1, so a stored 1 reads as true and any other value, for example 2, reads as
            // false. Saving that DTO unchanged then writes 0, so a row stored with 2 becomes 0
            // after one round trip.
            db.Active = isActive ? 1 : 0;
            db.ToolCode = toolCode;
            // Quantity is an int? while Count and QuantityScrap are decimal?; each value passes
            // straight through with no conversion or rounding.
            db.Quantity = quantity;
            db.SetupTime = setupTime;
            db.ProcessTime = processTime;
            db.QuantityPer = quantityPer;
            db.QuantityTimePer = quantityTimePer;
            db.AdditionalInfo = additionalInfo;
            db.Count = count;
            // The @ prefix only escapes the word yield as an identifier; the value is copied like
            // any other.
            db.Yield = @yield;
            db.TimeTypeId = timeTypeId;
            db.WaitTime = waitTime;
            db.WaitTimeType = waitTimeType;
            db.Share = share;
            db.Alternative = alternative;
            db.WorkGroupType = workGroupType;
            db.OptimizedId = optimizedId;
            db.IgnoreOwnResourcePrice = ignoreOwnResourcePrice;
            db.AllowManualChange = allowManualChange;
            db.QuantityScrap = quantityScrap;
            db.CapacityPlanning = capacityPlanning;
            db.ApsView = apsView;
            db.MarginalCostPerMinute = marginalCostPerMinute;
            db.FullCostPerMinute = fullCostPerMinute;
            db.TimeTypeGkPercent = timeTypeGkPercent;
            db.TimeTypeVkPercent = timeTypeVkPercent;
            // UDF1 to UDF15 are matched by number. All four projections read all fifteen the same
            // way, so a row's user-defined fields round-trip unchanged when the DTO is not edited.
            db.UDF1 = udf1;
            db.UDF2 = udf2;
            db.UDF3 = udf3;
            db.UDF4 = udf4;
            db.UDF5 = udf5;
            db.UDF6 = udf6;
            db.UDF7 = udf7;
            db.UDF8 = udf8;
            db.UDF9 = udf9;
            db.UDF10 = udf10;
            db.UDF11 = udf11;
            db.UDF12 = udf12;
            db.UDF13 = udf13;
            db.UDF14 = udf14;
            db.UDF15 = udf15;
        }
    }
}
