/*
 * Moves work order configuration variable entries between three shapes: an expression projects
 * database rows to DTOs, and two methods carry DTOs to domain objects and domain objects back to
 * rows.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderConfigVarEntry
{
    internal static class WorkOrderConfigVarEntryMapper
    {
        /// <summary>
        /// Leading and trailing spaces are trimmed from VariableId, so ' A1 ' becomes 'A1'.
        /// </summary>
        public static readonly Expression<Func<WorkOrderConfigVarEntryDB, WorkOrderConfigVarEntryDto>> FromDbToDto =
            db => new WorkOrderConfigVarEntryDto
            {
                DocEntry = db.DocEntry,
                LineNumber = db.LineNumber,
                VariableId = db.VariableId.Trim(),
                Entry = db.Entry
            };
        /// <summary>
        /// Copies all four fields as they are; no trimming or checks happen here.
        /// </summary>
        public static WorkOrderConfigVarEntryDomain FromDtoToDomain(WorkOrderConfigVarEntryDto dto)
        {
            return new WorkOrderConfigVarEntryDomain
            {
                DocEntry = dto.DocEntry,
                LineNumber = dto.LineNumber,
                VariableId = dto.VariableId,
                Entry = dto.Entry
            };
        }

        /// <summary>
        /// Copies all four fields unchanged into a new row object.
        /// </summary>
        public static WorkOrderConfigVarEntryDB FromDomainToDb(WorkOrderConfigVarEntryDomain domain)
        {
            return new WorkOrderConfigVarEntryDB
            {
                DocEntry = domain.DocEntry,
                LineNumber = domain.LineNumber,
                VariableId = domain.VariableId,
                Entry = domain.Entry
            };
        }
    }

}
