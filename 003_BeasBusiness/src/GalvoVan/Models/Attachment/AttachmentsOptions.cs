/*
 * Holds an optional RootPath; nothing here checks that it is set.
 */
namespace BeasBusiness.Models.Attachment
{
    public class AttachmentsOptions
    {
        public string? RootPath { get; set; }
    }
}
