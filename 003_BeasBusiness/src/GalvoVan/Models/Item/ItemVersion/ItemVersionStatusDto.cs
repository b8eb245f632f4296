namespace BeasBusiness.Models.Item.ItemVersion
{
    /// <summary>
    /// Only Status and Description reach clients. None of the per-status flag columns are exposed.
    /// </summary>
    public class ItemVersionStatusDto
    {
        /// <summary>
        /// Status code (max length 20).
        /// </summary>
        public required string Status { get; set; }

        /// <summary>
        /// Description (max length 255).
        /// </summary>
        public string? Description { get; set; }
    }
}
