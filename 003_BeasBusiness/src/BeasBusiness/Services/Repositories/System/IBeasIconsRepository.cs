/*
 * Lists all icons as DTOs and maps a file name to a path.
 */
using BeasBusiness.Models.CustomIcon;

namespace BeasBusiness.Services.Repositories.System
{
    public interface IBeasIconsRepository
    {
        Task<CustomIconDto[]> GetAllAsync();
        Task<string> GetFilePathAsync(string fileName);
    }
}
