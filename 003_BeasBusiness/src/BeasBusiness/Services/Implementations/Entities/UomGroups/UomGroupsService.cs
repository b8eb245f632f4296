/*
 * Exposes unit-of-measure groups as an untracked query of DTOs, each carrying its lines.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.UomGroups
{
    public class UomGroupsService : IUomGroupsRepository
    {
        /// <summary>
        /// The projection trims the group code but not the name, and it orders lines by LineNumber;
        /// the whole shape stays an expression, so it is translated into the database query.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupDto> Get() => beasContext.UomGroups.AsNoTracking().Select(g => new global::BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupDto { UgpEntry = g.UgpEntry, UgpCode = g.UgpCode.Trim(), UgpName = g.UgpName, Lines = g.Lines.OrderBy(l => l.LineNumber).Select(l => new global::BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine.UomGroupLineDto { UgpEntry = l.UgpEntry, LineNumber = l.LineNumber, UomEntry = l.UomEntry, UnitQuantity = l.UnitQuantity, BaseQuantity = l.BaseQuantity }).ToList() });
        private readonly BeasDbContext beasContext;

        public UomGroupsService(BeasDbContext beasContext)
        {
            this.beasContext = beasContext;
        }
    }
}
