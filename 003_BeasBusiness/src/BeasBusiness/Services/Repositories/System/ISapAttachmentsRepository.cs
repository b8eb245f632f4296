namespace BeasBusiness.Services.Repositories.System
{
    /// <summary>
    /// SAP attachment references are resolved to absolute paths.
    /// </summary>
    public interface ISapAttachmentsRepository
    {
        /// <summary>
        /// Resolves a SAP attachment reference to an absolute file path.
        /// </summary>
        Task<string> GetFilePathAsync(string absolutePath);

        /// <summary>
        /// Returns existence per reference, in input order.
        /// </summary>
        Task<IReadOnlyList<bool?>> CheckExistenceAsync(IReadOnlyList<string> references);
    }
}
