/*
 * Exposes numbering series only as a composable query; no write operations are declared.
 */
using BeasBusiness.Models.NumberingSeries;

namespace BeasBusiness.Services.Repositories.Entities;

public interface INumberingSeriesRepository
{
    IQueryable<NumberingSeriesDto> Get();
}
