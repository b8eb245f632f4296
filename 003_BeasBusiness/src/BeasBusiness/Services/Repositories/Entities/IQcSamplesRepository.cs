/*
 * Contract for QC samples: a composable query, plus release, status change and delete. Each change
 * names one sample by charge ID, document number and node ID together.
 */
using BeasBusiness.Models.QcSample;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IQcSamplesRepository
{
    IQueryable<QcSampleDto> Get();

    /// <summary>Releases a sample: manual status, date and time are set.</summary>
    Task<QcSampleDto> ReleaseAsync(string chargeId, int documentNumber, string nodeId, string currentUser);
    /// <summary>
    /// The changes to apply arrive in their own status DTO, not as a full sample.
    /// </summary>
    Task<QcSampleDto> UpdateStatusAsync(string chargeId, int documentNumber, string nodeId, QcSampleStatusDto changes, string currentUser);
    Task DeleteAsync(string chargeId, int documentNumber, string nodeId, string currentUser);
}
