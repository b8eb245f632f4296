/*
 * Creates, reads, updates and deletes operation catalog rows in the Operations set, keyed by Code,
 * and returns them as OperationCatalogDto. Each method that returns a DTO compiles the
 * OperationCatalogMapper.FromDbToDto expression on the call and applies it to the loaded or saved
 * entity in memory. Create and update copy the DTO field by field and stamp user and local time.
 * Delete refuses while routing positions use the code; otherwise it removes dependent tool rows
 * and "ag" document rows together with the operation in one save.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.OperationCatalog;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Operation.OperationDocument;
using BeasBusiness.Models.Operation.OperationDALROREL;
using BeasBusiness.Models.OperationCatalog;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.OperationCatalogs
{
    public class OperationCatalogsService : IOperationCatalogsRepository
    {
        private readonly BeasDbContext beasContext;

        public OperationCatalogsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Read-only, untracked lookup that returns null for an unknown code, whereas UpdateAsync
        /// and DeleteAsync throw KeyNotFoundException.
        /// </summary>
        public async Task<OperationCatalogDto> GetByKeyAsync(string code)
        {
            var dbEntity = await beasContext.Operations
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                return null;

            // FromDbToDto is an expression, compiled into a delegate on each call and run on the
            // already loaded entity.
            return OperationCatalogMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<OperationCatalogDto> CreateAsync(OperationCatalogDto dto, string currentUser)
        {
            // One timestamp is taken, so the created and modified values of a new row are
            // identical.
            var now = DateTime.Now;
            // dto and dto.Code must be non-null because Code is trimmed; other strings are stored
            // as given. No check for an existing code is made before adding.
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

            beasContext.Operations.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // Maps the entity instance that was just saved, not a fresh read.
            return OperationCatalogMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task<OperationCatalogDto> UpdateAsync(string code, OperationCatalogDto dto, string currentUser)
        {
            // Loaded with tracking, since the property changes below are saved through the change
            // tracker.
            var dbEntity = await beasContext.Operations
                .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                throw new KeyNotFoundException($"Operation catalog with code '{code}' not found.");

            // Code and the Created* fields are not assigned, so the key from the code argument and
            // the original creation stamp are kept.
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
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            // The code lookup is not trimmed, unlike the trimmed Code stored by CreateAsync.
            await beasContext.SaveChangesAsync();

            return OperationCatalogMapper.FromDbToDto.Compile().Invoke(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            var dbEntity = await beasContext.Operations
                .FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
                throw new KeyNotFoundException($"Operation catalog with code '{code}' not found.");

            // Any routing position using the code blocks the delete before anything is marked for
            // removal; the message includes the count.
            var routingCount = await beasContext.ItemRoutings.CountAsync(io => io.OperationCode == code);
            if (routingCount > 0)
                throw new InvalidOperationException($"Operation catalog '{code}' cannot be deleted because it is used in {routingCount} routing position(s).");

            // Tool rows for the operation are loaded so they can be removed in the same save as
            // the operation.
            var dalrorelRows = await beasContext.OperationTools
                .Where(t => t.OperationCode == code)
                .ToListAsync();

            if (dalrorelRows.Count > 0)
                beasContext.OperationTools.RemoveRange(dalrorelRows);

            // Only documents of type "ag" whose Identifier equals the code are removed.
            var docRows = await beasContext.OperationDocuments
                .Where(d => d.Type == "ag" && d.Identifier == code)
                .ToListAsync();

            if (docRows.Count > 0)
                beasContext.OperationDocuments.RemoveRange(docRows);

            beasContext.Operations.Remove(dbEntity);
            // The removal of tools, documents and the operation is sent in this single
            // SaveChangesAsync call.
            await beasContext.SaveChangesAsync();
        }
    }
}
