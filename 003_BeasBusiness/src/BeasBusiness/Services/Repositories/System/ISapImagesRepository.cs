namespace BeasBusiness.Services.Repositories.System
{
    public interface ISapImagesRepository
    {
        /// <summary>
        /// Resolves a SAP image file name to an absolute file path.
        /// </summary>
        Task<string> GetFilePathAsync(string fileName);
    }
}
