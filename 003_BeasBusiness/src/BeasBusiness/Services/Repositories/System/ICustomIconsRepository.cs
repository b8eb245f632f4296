/*
 * Manages custom icons: list, upload from a stream, delete, existence check and file-name-to-path
 * lookup, with the upload rules read as a FileStoreRulesDto.
 */
using BeasBusiness.Models.CustomIcon;
using BeasBusiness.Models.FileStore;

namespace BeasBusiness.Services.Repositories.System
{
    public interface ICustomIconsRepository
    {
        Task<CustomIconDto[]> GetAllAsync();
        Task<CustomIconDto> UploadAsync(string originalFileName, Stream stream);
        Task<FileStoreRulesDto> GetRulesAsync();
        Task DeleteAsync(string fileName);
        Task<string> GetFilePathAsync(string fileName);
        Task<bool> ExistsAsync(string fileName);
    }
}
