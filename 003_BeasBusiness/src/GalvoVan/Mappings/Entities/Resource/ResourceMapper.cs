/*
 * Converts resource records through two steps: a database row becomes a DTO, and the DTO becomes a
 * lighter domain object. The first step is an expression tree, so a LINQ query provider can turn
 * it into a query projection, or it can be compiled to run in memory. The second step is an
 * ordinary method that runs on DTOs already loaded. There is no shared state beyond the static,
 * read-only projection, and the DTO step must come first for the domain object to get a trimmed
 * code.
 */
using BeasBusiness.Models.Resource;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Resource
{
    /// <summary>
    /// Internal and static, so it is reachable only inside this assembly and holds no per-instance
    /// data.
    /// </summary>
    internal static class ResourceMapper
    {
        /// <summary>
        /// Copies every listed column one to one, including cost, user-defined and audit fields,
        /// and only Code is changed on the way: trailing and leading blanks are removed, so "R01  "
        /// becomes "R01". When a query provider translates this, Trim becomes part of the generated
        /// query. When compiled and run on objects in memory, a row whose Code is null throws
        /// NullReferenceException at that Trim call.
        /// </summary>
        public static readonly Expression<Func<ResourceDB, ResourceDto>> FromDbToDto = db => new ResourceDto()
        {
            Code = db.Code.Trim(),
            Description = db.Description,
            ResourceType = db.ResourceType,
            CostCenterId = db.CostCenterId,
            ProcessingTimePercent = db.ProcessingTimePercent,
            SetupTimePercent = db.SetupTimePercent,
            FullCostProcessing = db.FullCostProcessing,
            OverheadProcessing = db.OverheadProcessing,
            FullCostSetup = db.FullCostSetup,
            OverheadSetup = db.OverheadSetup,
            CapacityHoursPerDay = db.CapacityHoursPerDay,
            MachinePersonCount = db.MachinePersonCount,
            TimeEfficiency = db.TimeEfficiency,
            Group = db.Group,
            ResponsiblePerson = db.ResponsiblePerson,
            Location = db.Location,
            MarginalDirectLabor = db.MarginalDirectLabor,
            MarginalIndirectLabor = db.MarginalIndirectLabor,
            MarginalOtherLabor = db.MarginalOtherLabor,
            MarginalDepreciationLabor = db.MarginalDepreciationLabor,
            MarginalAllocationLabor = db.MarginalAllocationLabor,
            FixedDirectLabor = db.FixedDirectLabor,
            FixedIndirectLabor = db.FixedIndirectLabor,
            FixedOtherLabor = db.FixedOtherLabor,
            FixedDepreciationLabor = db.FixedDepreciationLabor,
            FixedAllocationLabor = db.FixedAllocationLabor,
            CostExtended = db.CostExtended,
            ProcessingFullCost = db.ProcessingFullCost,
            ProcessingOverhead = db.ProcessingOverhead,
            ProcessingTimeTypeId = db.ProcessingTimeTypeId,
            SetupTimeTypeId = db.SetupTimeTypeId,
            PostProcessingFullCost = db.PostProcessingFullCost,
            PostProcessingOverhead = db.PostProcessingOverhead,
            PostProcessingTimeTypeId = db.PostProcessingTimeTypeId,
            AuxiliaryFullCost = db.AuxiliaryFullCost,
            AuxiliaryOverhead = db.AuxiliaryOverhead,
            AuxiliaryTimeTypeId = db.AuxiliaryTimeTypeId,
            PersonalCostActive = db.PersonalCostActive,
            PersonalCostOverhead = db.PersonalCostOverhead,
            PersonalCostFullCost = db.PersonalCostFullCost,
            PersonalTimeTypeId = db.PersonalTimeTypeId,
            CostValidFrom = db.CostValidFrom,
            Outsourcing = db.Outsourcing,
            TransitionTime = db.TransitionTime,
            IsGroupResource = db.IsGroupResource,
            CapacityCheckLimit = db.CapacityCheckLimit,
            PoolLimit = db.PoolLimit,
            MultiOrderOperation = db.MultiOrderOperation,
            SingleUser = db.SingleUser,
            SameStartEndTime = db.SameStartEndTime,
            PreamblerId = db.PreamblerId,
            Image1 = db.Image1,
            Image2 = db.Image2,
            Image3 = db.Image3,
            Documents = db.Documents,
            MinLotSize = db.MinLotSize,
            MaxLotSize = db.MaxLotSize,
            ApsView = db.ApsView,
            CapacityPlanning = db.CapacityPlanning,
            ColorId = db.ColorId,
            OptimizedSort = db.OptimizedSort,
            OptimizedId = db.OptimizedId,
            Active = db.Active,
            NotDivideTime = db.NotDivideTime,
            BitmapId = db.BitmapId,
            LayerPlan = db.LayerPlan,
            BranchId = db.BranchId,
            BranchName = db.BranchName,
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
            Remark = db.Remark,
            PurchaseOrderWarehouse = db.PurchaseOrderWarehouse,
            WmsProductionLine = db.WmsProductionLine,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

        /// <summary>
        /// Keeps eight capacity and identity properties and drops all cost, scheduling, document,
        /// user-defined and audit data. Code is passed through as the DTO holds it, with no second
        /// Trim, so a DTO built some other way keeps its untrimmed code. A null dto throws
        /// NullReferenceException on the first property read.
        /// </summary>
        public static ResourceDomain FromDtoToDomain(ResourceDto dto)
        {
            // A new domain instance is built on each call, so changing the result never alters the
            // DTO's value-type fields.
            return new ResourceDomain()
            {
                Code = dto.Code,
                Description = dto.Description,
                CapacityHoursPerDay = dto.CapacityHoursPerDay,
                MachinePersonCount = dto.MachinePersonCount,
                TimeEfficiency = dto.TimeEfficiency,
                TransitionTime = dto.TransitionTime,
                PoolLimit = dto.PoolLimit,
                IsGroupResource = dto.IsGroupResource
            };
        }

    }
}
