/*
 * Reads, creates, updates and deletes work order position parameters, each keyed by document
 * entry, line number and parameter name. The create and update methods stamp audit users and
 * timestamps, save right away and return the entity mapped through the same mapper expression that
 * the query uses. Update and delete first load the tracked row by its three-part key and throw
 * EntityNotFoundException when no row matches.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public class WorkOrderPositionParametersService(BeasDbContext beasContext) : IWorkOrderPositionParametersRepository
{
    /// <summary>
    /// Untracked projection for reads only; entities loaded here cannot be changed and saved
    /// through this context.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter.WorkOrderPositionParameterDto> Get() => beasContext.WorkOrderPositionParameters.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPositionParameter.WorkOrderPositionParameterMapper.FromDbToDto);
    public async Task<WorkOrderPositionParameterDto> CreateAsync(
        WorkOrderPositionParameterDto dto,
        string currentUser)
    {
        // Null, empty or whitespace-only names are rejected before the value is trimmed.
        if (string.IsNullOrWhiteSpace(dto.Parameter))
            throw FieldValidationException.Required(nameof(dto.Parameter));

        // A single timestamp makes created and modified equal on insert, in local server time.
        var now = DateTime.Now;

        var dbEntity = new WorkOrderPositionParameterDB
        {
            DocEntry = dto.DocEntry,
            LineNumber = dto.LineNumber,
            Parameter = dto.Parameter.Trim(),
            Contents = dto.Contents,
            SortId = dto.SortId,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser,
        };

        beasContext.WorkOrderPositionParameters.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // The mapper expression is compiled and run against the in-memory entity, so no second
        // query is needed after the save.
        return ExpressionCompileCache.CompileCached<Func<WorkOrderPositionParameterDB, WorkOrderPositionParameterDto>>(
            WorkOrderPositionParameterMapper.FromDbToDto)(dbEntity);
    }

    public async Task<WorkOrderPositionParameterDto> UpdateAsync(
        int docEntry,
        int lineNumber,
        string parameter,
        WorkOrderPositionParameterDto dto,
        string currentUser)
    {
        // The row is loaded with tracking, so the property changes below are written by
        // SaveChangesAsync; the key must match the stored, already trimmed name.
        var dbEntity = await beasContext.WorkOrderPositionParameters
            .FirstOrDefaultAsync(x =>
                x.DocEntry == docEntry &&
                x.LineNumber == lineNumber &&
                x.Parameter == parameter);

        if (dbEntity == null)
            throw new EntityNotFoundException(
                "WORK_ORDER_POSITION_PARAMETER",
                [docEntry, lineNumber, parameter]);

        // Only the contents, sort order and modified stamp change; the key and created fields stay
        // as stored.
        dbEntity.Contents = dto.Contents;
        dbEntity.SortId = dto.SortId;
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return ExpressionCompileCache.CompileCached<Func<WorkOrderPositionParameterDB, WorkOrderPositionParameterDto>>(
            WorkOrderPositionParameterMapper.FromDbToDto)(dbEntity);
    }

    public async Task DeleteAsync(int docEntry, int lineNumber, string parameter)
    {
        var dbEntity = await beasContext.WorkOrderPositionParameters
            .FirstOrDefaultAsync(x =>
                x.DocEntry == docEntry &&
                x.LineNumber == lineNumber &&
                x.Parameter == parameter);

        if (dbEntity == null)
            throw new EntityNotFoundException(
                "WORK_ORDER_POSITION_PARAMETER",
                [docEntry, lineNumber, parameter]);

        // Remove marks the tracked row, and SaveChangesAsync then issues the delete.
        beasContext.WorkOrderPositionParameters.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
