/*
 * Exposes calculation price schemas as an untracked query projected to DTOs by the mapper's
 * expression. Callers can compose filters that still run in the database.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BatchCalculation;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.BatchCalculation;
public class CalculationPriceSchemasService : ICalculationPriceSchemasRepository
{
    /// <summary>
    /// No tracking is used because the projected DTOs are only read.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.BatchCalculation.CalculationPriceSchemaDto> Get() => beasContext.CalculationPriceSchemas.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.BatchCalculation.CalculationPriceSchemaMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;
    public CalculationPriceSchemasService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
