/*
 * Stores, reads, changes and removes operation records through the EF Core context, finding each
 * one by its string Code. Lookups read without change tracking and turn the row into a DTO by
 * compiling the mapper's expression. Create copies the DTO into a new entity, stamps the audit
 * fields, saves, and maps the saved entity back. Update loads a tracked entity, overwrites its
 * fields, stamps the modified fields and saves. Delete loads the row and removes it. Update and
 * delete throw KeyNotFoundException for an unknown code, while a lookup returns null.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Operation;
using BeasBusiness.Models.Operation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Operations
{
    /// <summary>
    /// Every method uses the one injected context and ends in its own SaveChangesAsync, so anything
    /// else already pending on that context is written by the same save.
    /// </summary>
    public class OperationsService : IOperationsRepository
    {
        /// <summary>
        /// Injected context; EF Core contexts do not support overlapping async calls, so each call
        /// on an instance should be awaited before the next starts.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public OperationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<OperationDto?> GetByKeyAsync(string code)
        {
            // AsNoTracking keeps the read-only result out of the change tracker; the lambda
            // becomes a SQL equality on Code, matched as given with no trimming.
            var resource = await beasContext.Operations.AsNoTracking().FirstOrDefaultAsync(x => x.Code == code);
            // Compile builds a fresh delegate from the mapper expression on every call. A missing
            // row yields null here rather than an exception.
            return resource == null ? null : OperationMapper.FromDbToDto.Compile().Invoke(resource);
        }

        public async Task<OperationDto?> CreateAsync(OperationDto dto, string currentUser)
        {
            // One captured local time is used for both created and modified stamps, so a new
            // record starts with equal timestamps.
            var now = DateTime.Now;

            // Only Code is trimmed, e.g. " OP10 " is stored as "OP10"; the lookup, update and
            // delete methods do not trim, so they must be given "OP10". A null Code throws
            // NullReferenceException before anything is added. All other fields are copied
            // unchanged, and the audit fields come from the arguments, not the DTO.
            var dbEntity = new OperationDB
            {
                Code = dto.Code.Trim(),
                MatchCode = dto.MatchCode,
                Description = dto.Description,
                ResourceId = dto.ResourceId,
                OperationType = dto.OperationType,
                SetupTime = dto.SetupTime,
                ProductionTime = dto.ProductionTime,
                PostProductionTime = dto.PostProductionTime,
                SingleTime = dto.SingleTime,
                SetupTime2 = dto.SetupTime2,
                Utilization = dto.Utilization,
                Quantity = dto.Quantity,
                QuantityPer = dto.QuantityPer,
                QuantityTimeUnit = dto.QuantityTimeUnit,
                NumberOfLotSizes = dto.NumberOfLotSizes,
                PartialLotSize = dto.PartialLotSize,
                OverlapLimit = dto.OverlapLimit,
                ProcessingTypeId = dto.ProcessingTypeId,
                WageGroup = dto.WageGroup,
                TimeRecordingType = dto.TimeRecordingType,
                TimeRecordingDate = dto.TimeRecordingDate,
                TimeType = dto.TimeType,
                DataCollection = dto.DataCollection,
                ScrapFactor = dto.ScrapFactor,
                QuantityScrap = dto.QuantityScrap,
                MultiMachineOccupation = dto.MultiMachineOccupation,
                MultiMachineOccupationCount = dto.MultiMachineOccupationCount,
                MultiMachineRequirement = dto.MultiMachineRequirement,
                Subcontract = dto.Subcontract,
                SubcontractItemCode = dto.SubcontractItemCode,
                SubcontractPrice = dto.SubcontractPrice,
                SubcontractPricePer = dto.SubcontractPricePer,
                SubcontractMinPrice = dto.SubcontractMinPrice,
                SubcontractTransportPrice = dto.SubcontractTransportPrice,
                SubcontractTransportPriceType = dto.SubcontractTransportPriceType,
                SubcontractCurrency = dto.SubcontractCurrency,
                CardCode = dto.CardCode,
                TimeTypeId = dto.TimeTypeId,
                ProductionTimeTypeId = dto.ProductionTimeTypeId,
                SetupTimeTypeId = dto.SetupTimeTypeId,
                ProductionTimeTypeId2 = dto.ProductionTimeTypeId2,
                PostProductionTimeTypeId = dto.PostProductionTimeTypeId,
                QcId = dto.QcId,
                ActiveFormula = dto.ActiveFormula,
                Formula = dto.Formula,
                Milestone = dto.Milestone,
                PreCalcInvisible = dto.PreCalcInvisible,
                WorkOrderInvisible = dto.WorkOrderInvisible,
                WorkOrderLock = dto.WorkOrderLock,
                MinQuantityLock = dto.MinQuantityLock,
                PostCalcInvisible = dto.PostCalcInvisible,
                Cancel = dto.Cancel,
                RawMaterialUnitId = dto.RawMaterialUnitId,
                RawMaterialFactor = dto.RawMaterialFactor,
                Flags = dto.Flags,
                CaftInfo = dto.CaftInfo,
                Image1 = dto.Image1,
                Image2 = dto.Image2,
                Image3 = dto.Image3,
                Scripts = dto.Scripts,
                Instructions = dto.Instructions,
                PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse,
                UDF1 = dto.UDF1,
                UDF2 = dto.UDF2,
                UDF3 = dto.UDF3,
                UDF4 = dto.UDF4,
                UDF5 = dto.UDF5,
                UDF6 = dto.UDF6,
                UDF7 = dto.UDF7,
                UDF8 = dto.UDF8,
                UDF9 = dto.UDF9,
                UDF10 = dto.UDF10,
                UDF11 = dto.UDF11,
                UDF12 = dto.UDF12,
                UDF13 = dto.UDF13,
                UDF14 = dto.UDF14,
                UDF15 = dto.UDF15,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            // Add only marks the entity as Added; nothing reaches the database until the save on
            // the next line, and any failure there propagates to the caller.
            beasContext.Operations.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // Maps the entity after the save, so any values the database generated and EF wrote
            // back during the save appear in the returned DTO.
            return OperationMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<OperationDto?> UpdateAsync(string code, OperationDto dto, string currentUser)
        {
            // Loaded with tracking, unlike the lookup, because the save below finds the changes by
            // comparing this tracked entity with its loaded values.
            var dbEntity = await beasContext.Operations.FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
            {
                // An unknown code raises an exception here, even though the return type allows
                // null.
                throw new KeyNotFoundException($"Operation with code '{code}' not found.");
            }

            // Code, CreatedTimestamp and CreatedUser are never assigned, so the key and the
            // creation audit survive an update. Every other field is replaced outright, including
            // with nulls or defaults from the DTO, so a partly filled DTO clears the fields it
            // leaves empty.
            dbEntity.MatchCode = dto.MatchCode;
            dbEntity.Description = dto.Description;
            dbEntity.ResourceId = dto.ResourceId;
            dbEntity.OperationType = dto.OperationType;
            dbEntity.SetupTime = dto.SetupTime;
            dbEntity.ProductionTime = dto.ProductionTime;
            dbEntity.PostProductionTime = dto.PostProductionTime;
            dbEntity.SingleTime = dto.SingleTime;
            dbEntity.SetupTime2 = dto.SetupTime2;
            dbEntity.Utilization = dto.Utilization;
            dbEntity.Quantity = dto.Quantity;
            dbEntity.QuantityPer = dto.QuantityPer;
            dbEntity.QuantityTimeUnit = dto.QuantityTimeUnit;
            dbEntity.NumberOfLotSizes = dto.NumberOfLotSizes;
            dbEntity.PartialLotSize = dto.PartialLotSize;
            dbEntity.OverlapLimit = dto.OverlapLimit;
            dbEntity.ProcessingTypeId = dto.ProcessingTypeId;
            dbEntity.WageGroup = dto.WageGroup;
            dbEntity.TimeRecordingType = dto.TimeRecordingType;
            dbEntity.TimeRecordingDate = dto.TimeRecordingDate;
            dbEntity.TimeType = dto.TimeType;
            dbEntity.DataCollection = dto.DataCollection;
            dbEntity.ScrapFactor = dto.ScrapFactor;
            dbEntity.QuantityScrap = dto.QuantityScrap;
            dbEntity.MultiMachineOccupation = dto.MultiMachineOccupation;
            dbEntity.MultiMachineOccupationCount = dto.MultiMachineOccupationCount;
            dbEntity.MultiMachineRequirement = dto.MultiMachineRequirement;
            dbEntity.Subcontract = dto.Subcontract;
            dbEntity.SubcontractItemCode = dto.SubcontractItemCode;
            dbEntity.SubcontractPrice = dto.SubcontractPrice;
            dbEntity.SubcontractPricePer = dto.SubcontractPricePer;
            dbEntity.SubcontractMinPrice = dto.SubcontractMinPrice;
            dbEntity.SubcontractTransportPrice = dto.SubcontractTransportPrice;
            dbEntity.SubcontractTransportPriceType = dto.SubcontractTransportPriceType;
            dbEntity.SubcontractCurrency = dto.SubcontractCurrency;
            dbEntity.CardCode = dto.CardCode;
            dbEntity.TimeTypeId = dto.TimeTypeId;
            dbEntity.ProductionTimeTypeId = dto.ProductionTimeTypeId;
            dbEntity.SetupTimeTypeId = dto.SetupTimeTypeId;
            dbEntity.ProductionTimeTypeId2 = dto.ProductionTimeTypeId2;
            dbEntity.PostProductionTimeTypeId = dto.PostProductionTimeTypeId;
            dbEntity.QcId = dto.QcId;
            dbEntity.ActiveFormula = dto.ActiveFormula;
            dbEntity.Formula = dto.Formula;
            dbEntity.Milestone = dto.Milestone;
            dbEntity.PreCalcInvisible = dto.PreCalcInvisible;
            dbEntity.WorkOrderInvisible = dto.WorkOrderInvisible;
            dbEntity.WorkOrderLock = dto.WorkOrderLock;
            dbEntity.MinQuantityLock = dto.MinQuantityLock;
            dbEntity.PostCalcInvisible = dto.PostCalcInvisible;
            dbEntity.Cancel = dto.Cancel;
            dbEntity.RawMaterialUnitId = dto.RawMaterialUnitId;
            dbEntity.RawMaterialFactor = dto.RawMaterialFactor;
            dbEntity.Flags = dto.Flags;
            dbEntity.CaftInfo = dto.CaftInfo;
            dbEntity.Image1 = dto.Image1;
            dbEntity.Image2 = dto.Image2;
            dbEntity.Image3 = dto.Image3;
            dbEntity.Scripts = dto.Scripts;
            dbEntity.Instructions = dto.Instructions;
            dbEntity.PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse;
            dbEntity.UDF1 = dto.UDF1;
            dbEntity.UDF2 = dto.UDF2;
            dbEntity.UDF3 = dto.UDF3;
            dbEntity.UDF4 = dto.UDF4;
            dbEntity.UDF5 = dto.UDF5;
            dbEntity.UDF6 = dto.UDF6;
            dbEntity.UDF7 = dto.UDF7;
            dbEntity.UDF8 = dto.UDF8;
            dbEntity.UDF9 = dto.UDF9;
            dbEntity.UDF10 = dto.UDF10;
            dbEntity.UDF11 = dto.UDF11;
            dbEntity.UDF12 = dto.UDF12;
            dbEntity.UDF13 = dto.UDF13;
            dbEntity.UDF14 = dto.UDF14;
            dbEntity.UDF15 = dto.UDF15;
            // Only the modified stamp moves forward, using local time like the create path.
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            // EF issues an UPDATE only for columns whose values differ from those loaded; if
            // nothing changed, no command is sent.
            await beasContext.SaveChangesAsync();
            // Returns the updated entity mapped the same way as the lookup.
            return OperationMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        /// <summary>
        /// Loads the entity first so it is tracked, then removes it, which costs a query before the
        /// delete.
        /// </summary>
        public async Task DeleteAsync(string code)
        {
            var entity = await beasContext.Operations.FirstOrDefaultAsync(x => x.Code == code);
            if (entity == null)
            {
                // Same not-found rule as update, so a repeated delete of the same code throws on
                // the second call.
                throw new KeyNotFoundException($"Operation with code '{code}' not found.");
            }

            // Remove marks the tracked entity as Deleted; the row is removed when the save below
            // runs, and a database constraint failure there propagates.
            beasContext.Operations.Remove(entity);
            await beasContext.SaveChangesAsync();
        }
    }
}
