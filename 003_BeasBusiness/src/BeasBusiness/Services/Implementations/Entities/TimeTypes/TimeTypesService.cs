/*
 * Exposes the time type table as a read-only, untracked query projected to DTOs, which callers can
 * filter further before it runs; the database context comes in through the constructor.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.TimeType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Sap.Data.Hana;

namespace BeasBusiness.Services.Implementations.Entities.TimeTypes;

public class TimeTypesService: ITimeTypesRepository
{
    public IQueryable<global::BeasBusiness.Models.TimeType.TimeTypeDto> Get() => beasContext.TimeTypes.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.TimeType.TimeTypeMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public TimeTypesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

}
