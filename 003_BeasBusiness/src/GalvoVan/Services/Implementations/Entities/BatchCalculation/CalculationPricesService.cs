/*
 * Exposes calculation prices as an untracked query projected to DTOs by the mapper's expression.
 * Callers can compose filters that still run in the database.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BatchCalculation;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.BatchCalculation;
public class CalculationPricesService : ICalculationPricesRepository
{
    /// <summary>
    /// No tracking is used because the projected DTOs are only read.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.BatchCalculation.CalculationPriceDto> Get() => beasContext.CalculationPrices.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.BatchCalculation.CalculationPriceMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;
    public CalculationPricesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
