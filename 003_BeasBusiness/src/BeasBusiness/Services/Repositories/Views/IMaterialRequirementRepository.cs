/*
 * Declares a single asynchronous load that turns a MaterialRequirementRequest into a
 * MaterialRequirementResult. Its cancellation token is optional.
 */
using BeasBusiness.Models.MaterialRequirement;

namespace BeasBusiness.Services.Repositories.Views;

public interface IMaterialRequirementRepository
{
    Task<MaterialRequirementResult> LoadMaterialRequirementsAsync(
        MaterialRequirementRequest request,
        CancellationToken cancellationToken = default);
}
