/*
 * Exposes the precalculation structure as a queryable, so callers can compose their own filtering.
 */
using BeasBusiness.Models.Precalculation;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPrecalculationStructuresRepository
{
    /// <summary>Liefert die Kalkulationsstruktur.</summary>
    IQueryable<PrecalculationStructureDto> Get();
}
