/*
 * Creates, reads, updates and deletes production time records keyed by the integer booking number
 * BuchNrId. Reads go through the Get() query, which yields DTOs directly. Create and update copy
 * the DTO field by field onto a database entity, fill the audit columns and save, then read the
 * record back through GetByKeyAsync so callers receive the same shape a plain read returns. Update
 * and delete load the tracked entity first and throw KeyNotFoundException when no row has the
 * number.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.ProductionTime;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.ProductionTimes
{
    /// <summary>
    /// Provides operations for managing production time records.
    /// </summary>
    public partial class ProductionTimesService : IProductionTimesRepository
    {
        /// <summary>
        /// The single context shared by all methods of this instance, including the Get() query
        /// used for reads.
        /// </summary>
        private readonly BeasDbContext beasContext;

        public ProductionTimesService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        /// <summary>
        /// Filters the DTO query from Get() by booking number and returns null when no row matches.
        /// </summary>
        public async Task<ProductionTimeDto?> GetByKeyAsync(int buchNrId)
        {
            return await Get().FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);
        }

        public async Task<ProductionTimeDto> CreateAsync(
            ProductionTimeDto dto,
            string currentUser)
        {
            // One captured time gives the created and modified stamps of a new row the same value.
            var now = DateTime.Now;

            // BuchNrId is copied from the DTO like every other column. Cancel is stored as an
            // integer: only a DTO value of true gives 1, while false and null both give 0.
            var dbEntity = new ProductionTimeDB
            {
                BuchNrId = dto.BuchNrId,
                BelnrId = dto.BelnrId,
                BelposId = dto.BelposId,
                PosId = dto.PosId,
                Typ = dto.Typ,
                Auftrag = dto.Auftrag,
                PersId = dto.PersId,
                AnfZeit = dto.AnfZeit,
                EndZeit = dto.EndZeit,
                Zeit = dto.Zeit,
                APlatzId = dto.APlatzId,
                KststId = dto.KststId,
                KostenGk = dto.KostenGk,
                KostenVk = dto.KostenVk,
                RuestGk = dto.RuestGk,
                RuestVk = dto.RuestVk,
                MengeGut = dto.MengeGut,
                MengeSchlecht = dto.MengeSchlecht,
                Grund = dto.Grund,
                Auswaertsbearbeitung = dto.Auswaertsbearbeitung,
                ResourcenposId = dto.ResourcenposId,
                MengeGutRm = dto.MengeGutRm,
                MengeSchlechtRm = dto.MengeSchlechtRm,
                RmMe = dto.RmMe,
                RmFaktor = dto.RmFaktor,
                BatchNum = dto.BatchNum,
                UDF1 = dto.UDF1,
                UDF2 = dto.UDF2,
                UDF3 = dto.UDF3,
                UDF4 = dto.UDF4,
                TimeTypeId = dto.TimeTypeId,
                JournalEntry = dto.JournalEntry,
                DocDate = dto.DocDate,
                AdditionalPcGk = dto.AdditionalPcGk,
                AdditionalPcVk = dto.AdditionalPcVk,
                AdditionalCostGk = dto.AdditionalCostGk,
                AdditionalCostVk = dto.AdditionalCostVk,
                Project = dto.Project,
                PTimeTypeId = dto.PTimeTypeId,
                PCostGk = dto.PCostGk,
                PCostVk = dto.PCostVk,
                ExternalCost = dto.ExternalCost,
                AdditionalPCostGk = dto.AdditionalPCostGk,
                AdditionalPCostVk = dto.AdditionalPCostVk,
                Cancel = dto.Cancel == true ? 1 : 0,
                ProcessId = dto.ProcessId,
                TimeFactor = dto.TimeFactor,
                WkzId = dto.WkzId,
                PrjUid = dto.PrjUid,
                DisplayName = dto.DisplayName,
                PostInDocEntry = dto.PostInDocEntry,
                PostOutDocEntry = dto.PostOutDocEntry,
                StationName = dto.StationName,
                SlaveFromMaster = dto.SlaveFromMaster,
                BplId = dto.BplId,
                BplName = dto.BplName,
                LogInfo = dto.LogInfo,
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
                PostInBomDocEntry = dto.PostInBomDocEntry,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            // The new entity is tracked first and written to the database by the save on the next
            // line.
            beasContext.ProductionTimes.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            // The row is read back by dbEntity.BuchNrId after the save, and the null-forgiving
            // operator assumes that Get() finds the row just written.
            return (await GetByKeyAsync(dbEntity.BuchNrId))!;
        }

        /// <summary>
        /// The booking number comes from the parameter, not from dto.BuchNrId, so the key of a
        /// record is never changed here.
        /// </summary>
        public async Task<ProductionTimeDto> UpdateAsync(
            int buchNrId,
            ProductionTimeDto dto,
            string currentUser)
        {
            // Tracked query, so the property assignments below are detected and written by
            // SaveChangesAsync.
            var dbEntity = await beasContext.ProductionTimes
                .FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);

            // A missing booking number ends the update before any field is touched.
            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Production Time with booking number '{buchNrId}' not found.");
            }

            // Every column except BuchNrId and the created audit fields is overwritten, so a null
            // in the DTO replaces a stored value rather than keeping it.
            dbEntity.BelnrId = dto.BelnrId;
            dbEntity.BelposId = dto.BelposId;
            dbEntity.PosId = dto.PosId;
            dbEntity.Typ = dto.Typ;
            dbEntity.Auftrag = dto.Auftrag;
            dbEntity.PersId = dto.PersId;
            dbEntity.AnfZeit = dto.AnfZeit;
            dbEntity.EndZeit = dto.EndZeit;
            dbEntity.Zeit = dto.Zeit;
            dbEntity.APlatzId = dto.APlatzId;
            dbEntity.KststId = dto.KststId;
            dbEntity.KostenGk = dto.KostenGk;
            dbEntity.KostenVk = dto.KostenVk;
            dbEntity.RuestGk = dto.RuestGk;
            dbEntity.RuestVk = dto.RuestVk;
            dbEntity.MengeGut = dto.MengeGut;
            dbEntity.MengeSchlecht = dto.MengeSchlecht;
            dbEntity.Grund = dto.Grund;
            dbEntity.Auswaertsbearbeitung = dto.Auswaertsbearbeitung;
            dbEntity.ResourcenposId = dto.ResourcenposId;
            dbEntity.MengeGutRm = dto.MengeGutRm;
            dbEntity.MengeSchlechtRm = dto.MengeSchlechtRm;
            dbEntity.RmMe = dto.RmMe;
            dbEntity.RmFaktor = dto.RmFaktor;
            dbEntity.BatchNum = dto.BatchNum;
            dbEntity.UDF1 = dto.UDF1;
            dbEntity.UDF2 = dto.UDF2;
            dbEntity.UDF3 = dto.UDF3;
            dbEntity.UDF4 = dto.UDF4;
            dbEntity.TimeTypeId = dto.TimeTypeId;
            dbEntity.JournalEntry = dto.JournalEntry;
            dbEntity.DocDate = dto.DocDate;
            dbEntity.AdditionalPcGk = dto.AdditionalPcGk;
            dbEntity.AdditionalPcVk = dto.AdditionalPcVk;
            dbEntity.AdditionalCostGk = dto.AdditionalCostGk;
            dbEntity.AdditionalCostVk = dto.AdditionalCostVk;
            dbEntity.Project = dto.Project;
            dbEntity.PTimeTypeId = dto.PTimeTypeId;
            dbEntity.PCostGk = dto.PCostGk;
            dbEntity.PCostVk = dto.PCostVk;
            dbEntity.ExternalCost = dto.ExternalCost;
            dbEntity.AdditionalPCostGk = dto.AdditionalPCostGk;
            dbEntity.AdditionalPCostVk = dto.AdditionalPCostVk;
            // Same mapping as in create: a DTO Cancel of null becomes 0, the same as false.
            dbEntity.Cancel = dto.Cancel == true ? 1 : 0;
            dbEntity.ProcessId = dto.ProcessId;
            dbEntity.TimeFactor = dto.TimeFactor;
            dbEntity.WkzId = dto.WkzId;
            dbEntity.PrjUid = dto.PrjUid;
            dbEntity.DisplayName = dto.DisplayName;
            dbEntity.PostInDocEntry = dto.PostInDocEntry;
            dbEntity.PostOutDocEntry = dto.PostOutDocEntry;
            dbEntity.StationName = dto.StationName;
            dbEntity.SlaveFromMaster = dto.SlaveFromMaster;
            dbEntity.BplId = dto.BplId;
            dbEntity.BplName = dto.BplName;
            dbEntity.LogInfo = dto.LogInfo;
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
            dbEntity.PostInBomDocEntry = dto.PostInBomDocEntry;

            // Only the modification stamp changes, and CreatedTimestamp and CreatedUser keep their
            // original values.
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            // All the assignments above are written together in this one save.
            await beasContext.SaveChangesAsync();

            // Returns the record as read back through Get() after the save, not the tracked
            // entity, so the result matches GetByKeyAsync.
            return (await GetByKeyAsync(buchNrId))!;
        }

        public async Task DeleteAsync(int buchNrId)
        {
            // The entity must be loaded and tracked before Remove can mark it for deletion.
            var dbEntity = await beasContext.ProductionTimes
                .FirstOrDefaultAsync(x => x.BuchNrId == buchNrId);

            // An unknown booking number throws rather than being ignored, so the caller can tell a
            // missing record from a successful deletion.
            if (dbEntity == null)
            {
                throw new KeyNotFoundException($"Production Time with booking number '{buchNrId}' not found.");
            }

            // The row is deleted from the database only when SaveChangesAsync runs.
            beasContext.ProductionTimes.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }
    }
}
