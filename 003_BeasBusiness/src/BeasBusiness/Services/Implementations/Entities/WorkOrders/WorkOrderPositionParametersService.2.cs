/*
 * Creates, updates and deletes work order position parameter rows through the injected database
 * context, and each call saves at once. A row is found by the combination of DocEntry, LineNumber
 * and Parameter. Create and update stamp the acting user and local time, then return the saved
 * entity, mapped to a DTO by compiling the mapper expression in memory.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public class WorkOrderPositionParametersService : IWorkOrderPositionParametersRepository
{
    private readonly BeasDbContext beasContext;

    public WorkOrderPositionParametersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public async Task<WorkOrderPositionParameterDto> CreateAsync(WorkOrderPositionParameterDto dto, string currentUser)
    {
        // Null or whitespace parameters are rejected, and the stored name is trimmed, so " Speed "
        // becomes "Speed"; later updates and deletes must pass the trimmed name to match.
        if (string.IsNullOrWhiteSpace(dto.Parameter))
        {
            throw new ArgumentException("Parameter is required.", nameof(dto));
        }

        // One timestamp feeds both audit pairs, so a new row's created and modified times are
        // equal.
        var now = DateTime.Now;
        var dbEntity = new WorkOrderPositionParameterDB()
        {
            DocEntry = dto.DocEntry,
            LineNumber = dto.LineNumber,
            Parameter = dto.Parameter.Trim(),
            Contents = dto.Contents,
            SortId = dto.SortId,

            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        beasContext.WorkOrderPositionParameters.Add(dbEntity);
        await beasContext.SaveChangesAsync();

        // The expression is compiled on every call and applied to the tracked entity after saving.
        return WorkOrderPositionParameterMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task<WorkOrderPositionParameterDto> UpdateAsync(int docEntry, int lineNumber, string parameter, WorkOrderPositionParameterDto dto, string currentUser)
    {
        var dbEntity = await beasContext.WorkOrderPositionParameters
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.Parameter == parameter);

        // A missing row raises KeyNotFoundException instead of returning null; DeleteAsync behaves
        // the same way.
        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"Work order position parameter '{parameter}' not found for DocEntry '{docEntry}', LineNumber '{lineNumber}'.");
        }

        // Only Contents and SortId are copied from the DTO, so its key fields and created audit
        // fields are ignored.
        dbEntity.Contents = dto.Contents;
        dbEntity.SortId = dto.SortId;

        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;

        await beasContext.SaveChangesAsync();

        return WorkOrderPositionParameterMapper.FromDbToDto.Compile()(dbEntity);
    }

    public async Task DeleteAsync(int docEntry, int lineNumber, string parameter)
    {
        var dbEntity = await beasContext.WorkOrderPositionParameters
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber && x.Parameter == parameter);

        if (dbEntity == null)
        {
            throw new KeyNotFoundException($"Work order position parameter '{parameter}' not found for DocEntry '{docEntry}', LineNumber '{lineNumber}'.");
        }

        // Remove only marks the entity as deleted; the row is removed when SaveChangesAsync runs.
        beasContext.WorkOrderPositionParameters.Remove(dbEntity);
        await beasContext.SaveChangesAsync();
    }
}
