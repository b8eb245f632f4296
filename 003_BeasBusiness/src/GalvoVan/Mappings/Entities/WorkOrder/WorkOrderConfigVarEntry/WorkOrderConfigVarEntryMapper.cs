/*
 * Maps config variable entries across three forms: a query projection from row to DTO, then DTO to
 * domain, then domain back to row.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;
using System;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderConfigVarEntry
{
    internal static class WorkOrderConfigVarEntryMapper
    {
        /// <summary>
        /// Only this projection trims VariableId; the other two mappings copy it unchanged, so
        /// untrimmed ids reach the row only if the domain object holds them.
        /// </summary>
        public static readonly Expression<Func<WorkOrderConfigVarEntryDB,WorkOrderConfigVarEntryDto>> FromDbToDto = db => new WorkOrderConfigVarEntryDto
        {
            DocEntry = db.DocEntry,
            LineNumber = db.LineNumber,
            VariableId = db.VariableId != null ? db.VariableId.Trim() : null,
            Entry = db.Entry
        };

        /// <summary>
        /// Copies fields one to one; a null dto throws NullReferenceException.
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
        /// Builds a new row object from the domain fields; a null domain throws.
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
