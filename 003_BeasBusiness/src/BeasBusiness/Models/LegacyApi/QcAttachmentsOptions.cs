/*
 * Holds one optional root path, which stays null unless it is set.
 */
namespace BeasBusiness.Models.LegacyApi;

public class QcAttachmentsOptions
{
    public string? RootPath { get; set; }
}
