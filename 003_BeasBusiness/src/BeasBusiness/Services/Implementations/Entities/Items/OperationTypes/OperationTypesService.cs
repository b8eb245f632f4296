/*
 * Reads and maintains operation types whose flags are stored as integer columns. The DTO's
 * nullable booleans are converted on the way in, and entities are mapped back through a cached
 * compiled mapper on the way out. Create and update stamp the current user and local time, and
 * each write is saved with one SaveChanges call. Deletion first confirms the record exists. It is
 * then refused while operations, item routings, open work order routings or precalculation
 * structures still name the code, and the error lists every kind that does.
 */
using BeasBusiness.Mappings.Entities.Item.OperationType;
using BeasBusiness.Data;
using BeasBusiness.Models.Item.OperationType;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Items.OperationTypes
{
    public class OperationTypesService(BeasDbContext beasContext) : IOperationTypesRepository
    {
        public IQueryable<OperationTypeDto> Get() => beasContext.OperationTypes.AsNoTracking().Select(OperationTypeMapper.FromDbToDto);

        private readonly BeasDbContext beasContext = beasContext;

        /// <summary>
        /// Maps null to null, true to 1 and false to 0, so a flag left unset in the DTO is stored
        /// as null.
        /// </summary>
        private static int? BoolToInt(bool? value) => value.HasValue ? (value.Value ? 1 : 0) : null;

        /// <summary>
        /// Matches the code exactly as given, without trimming, and returns null rather than
        /// throwing when nothing matches.
        /// </summary>
        public async Task<OperationTypeDto> GetByKeyAsync(string code)
        {
            var entity = await beasContext.OperationTypes
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Code == code);

            // Get uses the same mapper as a query projection; compiling it through the cache lets
            // that mapping run on an entity already loaded into memory.
            return entity is null
                ? null
                : ExpressionCompileCache.CompileCached(OperationTypeMapper.FromDbToDto).Invoke(entity);
        }

        public async Task<OperationTypeDto> CreateAsync(OperationTypeDto dto, string currentUser)
        {
            // The trimmed code is what gets checked for duplicates and stored, so " OP1 " collides
            // with an existing "OP1".
            var code = dto.Code.Trim();

            if (await beasContext.OperationTypes.AnyAsync(x => x.Code == code))
            {
                throw new AlreadyExistsException(RecordType.OPERATION_TYPE, code);
            }

            // One timestamp fills both the created and modified fields, so a new record starts
            // with them equal.
            var now = DateTime.Now;
            var dbEntity = new OperationTypeDB
            {
                Code = code,
                InternalId = dto.InternalId,
                Description = dto.Description,
                BitmapId = dto.BitmapId,
                ColorId = dto.ColorId,
                ExternalId = dto.ExternalId,
                CreateServiceOrder = BoolToInt(dto.CreateServiceOrder),
                CreatePurchaseOrder = BoolToInt(dto.CreatePurchaseOrder),
                CreateTime = BoolToInt(dto.CreateTime),
                CreateCosts = BoolToInt(dto.CreateCosts),
                CreateStep = BoolToInt(dto.CreateStep),
                WithoutTime = BoolToInt(dto.WithoutTime),
                Milestone = BoolToInt(dto.Milestone),
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            beasContext.OperationTypes.Add(dbEntity);
            await beasContext.SaveChangesAsync();

            return ExpressionCompileCache.CompileCached(OperationTypeMapper.FromDbToDto).Invoke(dbEntity);
        }

        public async Task<OperationTypeDto> UpdateAsync(string code, OperationTypeDto dto, string currentUser)
        {
            // Loaded with tracking so SaveChangesAsync detects and writes the assignments below;
            // the code is matched untrimmed and is itself never changed.
            var dbEntity = await beasContext.OperationTypes.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity is null)
            {
                throw new EntityNotFoundException(RecordType.OPERATION_TYPE, code);
            }

            // Every field is overwritten from the DTO, nulls included, so a DTO that leaves a
            // value out clears it.
            dbEntity.InternalId = dto.InternalId;
            dbEntity.Description = dto.Description;
            dbEntity.BitmapId = dto.BitmapId;
            dbEntity.ColorId = dto.ColorId;
            dbEntity.ExternalId = dto.ExternalId;
            dbEntity.CreateServiceOrder = BoolToInt(dto.CreateServiceOrder);
            dbEntity.CreatePurchaseOrder = BoolToInt(dto.CreatePurchaseOrder);
            dbEntity.CreateTime = BoolToInt(dto.CreateTime);
            dbEntity.CreateCosts = BoolToInt(dto.CreateCosts);
            dbEntity.CreateStep = BoolToInt(dto.CreateStep);
            dbEntity.WithoutTime = BoolToInt(dto.WithoutTime);
            dbEntity.Milestone = BoolToInt(dto.Milestone);
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();
            return ExpressionCompileCache.CompileCached(OperationTypeMapper.FromDbToDto).Invoke(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            var dbEntity = await beasContext.OperationTypes.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity is null)
            {
                throw new EntityNotFoundException(RecordType.OPERATION_TYPE, code);
            }

            // Runs after the existence check, so a missing code reports not found rather than in
            // use.
            await EnsureNotReferencedAsync(code);

            beasContext.OperationTypes.Remove(dbEntity);
            await beasContext.SaveChangesAsync();
        }

        /// <summary>
        /// Queries each referencing table in turn and collects every match before throwing, so one
        /// error names all record types that block deletion, not just the first.
        /// </summary>
        private async Task EnsureNotReferencedAsync(string code)
        {
            var usedBy = new List<string>();

            if (await beasContext.Operations.AsNoTracking().AnyAsync(x => x.OperationType == code))
            {
                usedBy.Add(RecordType.OPERATION);
            }

            if (await beasContext.ItemRoutings.AsNoTracking().AnyAsync(x => x.OperationType == code))
            {
                usedBy.Add(RecordType.ITEM_ROUTING);
            }

            // Only routings whose position exists and is not closed count; closed positions and
            // rows without a position do not block deletion.
            if (await beasContext.WorkOrderRoutings.AsNoTracking()
                .AnyAsync(x => x.OperationType == code && x.Position != null && !x.Position.Closed))
            {
                usedBy.Add(RecordType.WORK_ORDER_OPERATION);
            }

            if (await beasContext.PrecalculationStructures.AsNoTracking().AnyAsync(x => x.OperationType == code))
            {
                usedBy.Add(RecordType.PRECALCULATION);
            }

            if (usedBy.Count > 0)
            {
                throw new EntityInUseException(RecordType.OPERATION_TYPE, [code], [.. usedBy]);
            }
        }
    }
}
