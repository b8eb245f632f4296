/*
 * Declares create, read, update and delete access to post-calculations keyed by an integer id.
 * GetByKeyAsync may return null, and create and update take the acting user.
 */
using BeasBusiness.Models.PostCalculation;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPostCalculationsRepository
{
    IQueryable<PostCalculationDto> Get();
    Task<PostCalculationDto?> GetByKeyAsync(int id);
    Task<PostCalculationDto> CreateAsync(PostCalculationDto dto, string currentUser);
    Task<PostCalculationDto> UpdateAsync(int id, PostCalculationDto dto, string currentUser);
    Task DeleteAsync(int id);
}
