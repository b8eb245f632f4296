/*
 * Stores and reads operation records through BeasDbContext, keyed by their code. Create and update
 * first validate the DTO through its domain mapping. They then copy its fields onto an entity with
 * ApplyDtoToDb, stamp the audit fields and save. Delete refuses while any item routing uses the
 * code. Otherwise it stages the operation's tools, its attached documents and the operation
 * itself, and commits them all with one SaveChangesAsync call.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Operation;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Operation;
using BeasBusiness.Models.Operation.OperationDALROREL;
using BeasBusiness.Models.Document;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Operations
{
    public class OperationsService : IOperationsRepository
    {
        /// <summary>
        /// Returns a query that has not run yet, so callers can add filters or paging first; the
        /// mapper expression sits inside Select so EF can translate it.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Operation.OperationDto> Get() => beasContext.Operations.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Operation.OperationMapper.FromDbToDto);
        /// <summary>
        /// Type value that marks document rows belonging to an operation; DeleteAsync compares it
        /// against the trimmed Type column.
        /// </summary>
        private const string OperationDocumentType = "ag";

        private readonly BeasDbContext beasContext;

        public OperationsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }

        public async Task<OperationDto?> GetByKeyAsync(string code)
        {
            OperationDB? operationDB = await beasContext.Operations.AsNoTracking().FirstOrDefaultAsync(x => x.Code == code);

            // The same FromDbToDto expression used by Get is compiled to a delegate here, to map
            // one entity already loaded into memory.
            return operationDB == null ? null : ExpressionCompileCache.CompileCached(OperationMapper.FromDbToDto)(operationDB);
        }

        public async Task<OperationDto> CreateAsync(OperationDto dto, string currentUser)
        {
            // Validation runs before any query, so invalid input throws without touching the
            // database.
            OperationMapper.FromDtoToDomain(dto).Validate();

            // The trimmed code is both checked for duplicates and stored, so " OP1 " is saved as
            // "OP1".
            string code = dto.Code.Trim();
            bool exists = await beasContext.Operations.AnyAsync(x => x.Code == code);

            if (exists)
            {
                throw new AlreadyExistsException("OPERATION", code);
            }

            // One captured time fills both created and modified fields, so a new record shows them
            // equal.
            DateTime now = DateTime.Now;
            OperationDB dbEntity = new OperationDB
            {
                Code = code,
                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };

            // Copies the remaining DTO fields onto the new entity after its key and audit fields
            // are set.
            OperationMapper.ApplyDtoToDb(dto, dbEntity);
            beasContext.Operations.Add(dbEntity);

            await beasContext.SaveChangesAsync();

            return ExpressionCompileCache.CompileCached(OperationMapper.FromDbToDto)(dbEntity);
        }

        public async Task<OperationDto?> UpdateAsync(string code, OperationDto dto, string currentUser)
        {
            OperationMapper.FromDtoToDomain(dto).Validate();

            // Loaded with tracking, so SaveChangesAsync detects the changes ApplyDtoToDb makes
            // below.
            OperationDB? dbEntity = await beasContext.Operations.FirstOrDefaultAsync(x => x.Code == code);

            if (dbEntity == null)
            {
                throw new EntityNotFoundException("OPERATION", code);
            }

            OperationMapper.ApplyDtoToDb(dto, dbEntity);
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            await beasContext.SaveChangesAsync();

            return ExpressionCompileCache.CompileCached(OperationMapper.FromDbToDto)(dbEntity);
        }

        public async Task DeleteAsync(string code)
        {
            OperationDB? dbEntity = await beasContext.Operations.FirstOrDefaultAsync(x => x.Code == code);
            if (dbEntity == null)
            {
                throw new EntityNotFoundException("OPERATION", code);
            }

            // Checked before anything is staged for removal, so an operation still in use leaves
            // the context unchanged.
            bool isUsed = await beasContext.ItemRoutings.AnyAsync(r => r.OperationCode == code);
            if (isUsed)
            {
                throw new EntityInUseException("OPERATION", new object[] { code }, new[] { "ITEM_ROUTING_LINE" });
            }

            // Tools and documents are only marked for removal here; they go together with the
            // operation in the final SaveChangesAsync.
            List<OperationTUPADB> tools = await beasContext.OperationTools
                .Where(t => t.OperationCode == code)
                .ToListAsync();
            beasContext.OperationTools.RemoveRange(tools);

            // Both sides are trimmed so padded column values still match the constants.
            List<DocumentDB> documents = await beasContext.Documents
                .Where(d => d.Type.Trim() == OperationDocumentType && d.Identifier.Trim() == code)
                .ToListAsync();
            beasContext.Documents.RemoveRange(documents);

            beasContext.Operations.Remove(dbEntity);

            await beasContext.SaveChangesAsync();
        }
    }
}
