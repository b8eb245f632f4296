using BeasBusiness.Models.BatchTracing;

namespace BeasBusiness.Services.Repositories.Views
{
    public interface IBatchTracingRepository
    {
        /// <summary>
        /// Start candidates (item no. + batch/serial number) for a trace.
        /// </summary>
        Task<IReadOnlyList<BatchTraceStartDto>> FindStartCandidatesAsync(string itemCode, string distNumber, CancellationToken ct = default);

        /// <summary>
        /// Traces a batch/serial number through the related documents.
        /// </summary>
        Task<BatchTraceResultDto> TraceAsync(BatchTraceRequestDto request, CancellationToken ct = default);

        /// <summary>
        /// Documents of one batch/serial number.
        /// </summary>
        Task<IReadOnlyList<BatchTraceDocumentDto>> GetDocumentsAsync(string itemCode, int? sysNumber, string distNumber, bool isSerial, CancellationToken ct = default);
    }
}
