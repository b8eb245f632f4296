/*
 * Checks Info and NotificationInfo against a 255-character cap, collects every failure and throws
 * one ValidationException that joins them with a space. Null values pass, because a null length
 * never compares greater than 255.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Precalculation
{
    internal class PrecalculationDomain
    {
        public string? Info { get; set; }

        public string? NotificationInfo { get; set; }

        public void Validate()
        {
            List<string> errors = [];

            if (Info?.Length > 255)
                errors.Add("Info must not exceed 255 characters.");

            if (NotificationInfo?.Length > 255)
                errors.Add("Notification info must not exceed 255 characters.");

            if (errors.Count > 0)
                throw new ValidationException(string.Join(" ", errors));
        }
    }
}
